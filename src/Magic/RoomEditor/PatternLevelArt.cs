/*
 * Edit-mode Odin component that forces binary serialization for player and editor builds alike.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Magic.RoomEditor
{
    [ExecuteInEditMode]
    public class PatternLevelArt : SerializedMonoBehaviour, IOverridesSerializationFormat
    {
        public DataFormat GetFormatToSerializeAs( bool isPlayer )
        {
            return DataFormat.Binary;
        }
    }
}
