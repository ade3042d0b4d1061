// Stand-in for Odin Inspector and Odin Serializer: the serialized base classes are plain
// subclasses, and nothing here serializes Unity objects, so the serializer calls do nothing.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
	public class SerializedMonoBehaviour : MonoBehaviour { }
	public class SerializedScriptableObject : ScriptableObject { }
}

namespace Sirenix.Serialization
{
	public enum DataFormat { Binary, JSON, Nodes }

	public interface IOverridesSerializationFormat
	{
		DataFormat GetFormatToSerializeAs( bool isPlayer );
	}

	[AttributeUsage( AttributeTargets.Field | AttributeTargets.Property )]
	public sealed class OdinSerializeAttribute : Attribute { }

	[Serializable]
	public struct SerializationData { }

	public static class UnitySerializationUtility
	{
		public static void SerializeUnityObject( UnityEngine.Object unityObject, ref SerializationData data ) { }
		public static void DeserializeUnityObject( UnityEngine.Object unityObject, ref SerializationData data ) { }
	}
}
