/*
 * Odin-serialized room component whose GetFormatToSerializeAs forces binary format for both player
 * and editor builds. It declares the tile layer enum and a link record pairing sender and receiver
 * world and grid positions.
 */
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Tilemaps;


namespace Magic.RoomEditor
{
	public class EditorRoom : SerializedMonoBehaviour, IOverridesSerializationFormat
	{
		#region Classes

		/// <summary>
		/// Explicit values keep stored layer numbers stable if members are reordered.
		/// </summary>
		public enum TileLayers
		{
			Ground     = 0,
			Gpe        = 1,
			Doors      = 2,
			ArtBackground = 3,
			ArtForeground = 4,
		}


		[Serializable]
		public class EditorLink
		{
			public Vector3    senderWorldPos;
			public Vector3Int senderGridPos;
			public Vector3    receiverWorldPos;
			public Vector3Int ReceiverGridPos;
		}


		#endregion


		public DataFormat GetFormatToSerializeAs( bool isPlayer )
		{
			return DataFormat.Binary;
		}
	}
}
