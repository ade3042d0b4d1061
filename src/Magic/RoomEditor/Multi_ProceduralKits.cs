/*
 * Asset bundling the procedural kit settings with shared prefabs: exit wall, global links, and
 * exit plugs chosen by surface (ground, wall, roof) and connection. It also holds a custom art
 * folder path and per-art-ID probabilities. It contains data only.
 */
using UnityEngine;

namespace Magic.RoomEditor
{
	public class Multi_ProceduralKits : ScriptableObject
	{
		public ProceduralKitSetting[] ProceduralKitSettings;
		public GameObject exitWall;
		public GameObject globalLinksPrefabs;
		public string     customLevelArtFolder;
		public float[]    artIDProbability;

		public bool UseMultiPrefabForOrientation;
		public GameObject exitPlugGroundNoConnection;
		public GameObject exitPlugGroundWithConnection;
		public GameObject exitPlugWallNoConnection;
		public GameObject exitPlugWallGroundConnection;
		public GameObject exitPlugWallRoofConnection;
		public GameObject exitPlugRoofNoConnection;
		public GameObject exitPlugRoofWithConnection;
		public GameObject exitPlugBothWallConnection;
		public GameObject exitPlugBothRoofConnection;
		public GameObject exitPlugBothGroundConnection;
	}
}
