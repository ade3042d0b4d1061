/*
 * Singleton asset of shared procedural art settings: the default kit set, the nano-grid material
 * and mesh, bias patterns, and build toggles. It also holds an object used as the art disabler.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Magic.RoomEditor
{
	[CreateAssetMenu( menuName = "Magic/Art/Procedural/Base Setting", order = 1000 )]
	public class ProceduralBaseSetting : SingletonSerializedScriptableObject<ProceduralBaseSetting>
	{
		public Multi_ProceduralKits defaultKits;
		public Material             nanoGridMaterial;
		public Mesh                 nanoGridMesh;
		public BiasPatterns         biasPatterns;
		public bool keepVisualBuilder;
		public bool rebuildPrefabs;
		public bool optimize;

		public GameObject ArtObjectsDisabler;
	}
}
