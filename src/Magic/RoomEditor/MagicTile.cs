/*
 * Tilemap tile that supplies its sprite and carries a TileType. It routes serialization through
 * Odin so fields Unity cannot serialize are stored in serializationData. Subclasses add a door
 * direction, a prefab, or multi-tile settings.
 */
using Magic.Generator;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Tilemaps;


namespace Magic.RoomEditor
{
	public class MagicTile : TileBase, ISerializationCallbackReceiver
	{
		public Sprite   sprite;
		public TileType type;

		[SerializeField, HideInInspector]
		private SerializationData serializationData;

		public override void GetTileData( Vector3Int position, ITilemap tilemap, ref UnityEngine.Tilemaps.TileData tileData )
		{
			// Only the sprite varies; position and tilemap are not consulted.
			tileData.sprite = this.sprite;
			base.GetTileData( position, tilemap, ref tileData );
		}


		/// <summary>
		/// Unity calls these around its own serialization. Odin reads and writes the remaining
		/// fields through serializationData, which must stay serialized even though it is hidden.
		/// </summary>
		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			UnitySerializationUtility.DeserializeUnityObject( this, ref this.serializationData );
		}


		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
			UnitySerializationUtility.SerializeUnityObject( this, ref this.serializationData );
		}
	}


	public class MagicTileDoor : MagicTile
	{
		public DoorData.DoorInOut inOrOut;
	}

	
	public class MagicTileGpe : MagicTile
	{
		public GameObject prefab;
	}


	public class MagicTileGround : MagicTile
	{
	}



	public class MagicTileMultiGpe : MagicTile
	{
		public enum SubType
		{
			DamageTrigger, Hook
		}

		public SubType subType;
		public GameObject artAsset;
		public bool generateCollider = true;
	}
}
