/*
 * Singleton Odin scriptable asset created from the asset menu. It declares LinkTypeDescriptor,
 * which pairs a link name with the prefab used to build that link.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;


namespace Magic.RoomEditor
{
	[CreateAssetMenu( menuName = "Magic/Room Editor/Create Global Room Editor Settings", order = 1000 )]
	public class GlobalRoomEditorSettings : SingletonSerializedScriptableObject<GlobalRoomEditorSettings>, IOverridesSerializationFormat
	{
		public struct LinkTypeDescriptor
		{
			public string     name;
			public GameObject linkerPrefab;
		}
	}
}
