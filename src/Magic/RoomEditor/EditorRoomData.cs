/*
 * Declares an empty EditorRoomData and an abstract serializable tile-data base with three kinds:
 * basic, a single prefab, and a multi-tile entry. The multi-tile entry holds a subtype, an art
 * asset, and a collider flag that defaults to true.
 */
using System;
using UnityEngine;


namespace Magic.RoomEditor
{
	public class EditorRoomData
	{

	}


	[Serializable]
	public abstract class EditorTileData
	{
		
	}


	[Serializable]
	public class BasicEditorTileData : EditorTileData
	{
	}


	[Serializable]
	public class GpeEditorTileData : EditorTileData
	{
		public GameObject prefab;
	}


	[Serializable]
	public class MultiGpeEditorTileData : EditorTileData
	{
		public enum SubType
		{
			DamageTrigger,
		}

		public SubType subType;
		public GameObject artAsset;
		public bool generateCollider = true;
	}
}
