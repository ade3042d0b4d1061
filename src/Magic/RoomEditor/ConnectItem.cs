/*
 * Scene component carrying serialized settings for a connection: anchor tile type, connection
 * count, angle and distance ranges, extra objects, curve gravity and a frieze or tube type. Reset
 * renames the object.
 */
using UnityEngine;


namespace Magic.RoomEditor
{
	public class ConnectItem : MonoBehaviour
	{
		public Data data;

		public void Reset()
		{
			name = "Light";
		}


		[System.Serializable]
		public class Data
		{
			public Vector3 position;

			public int connectionsCount;
			public TileType anchorType;
			public float angleRange;
			public Vector2 distanceMinMax;
			public float zRangeAnchor;
			
			public GameObject[] additionnalObjects;
			
			public float gravityCurvature; // gravity on curve
			public eConnectType connectType;
			
			public enum eConnectType
			{
				Frieze, Tube
			}
		}
	}
}
