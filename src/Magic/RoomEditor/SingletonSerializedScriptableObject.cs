using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Magic.RoomEditor
{
    /// <summary>
    /// A settings asset with one instance. The last instance enabled is the one in use; without
    /// one, Instance makes one with the class defaults.
    /// </summary>
    public class SingletonSerializedScriptableObject<T> : SerializedScriptableObject where T : SingletonSerializedScriptableObject<T>
    {
        private static T instance;

        public static T Instance => instance ? instance : CreateInstance<T>();

        protected virtual void OnEnable()
        {
            instance = (T)this;
        }

        /// <summary>
        /// Settings assets are stored in Odin's binary format.
        /// </summary>
        public DataFormat GetFormatToSerializeAs(bool isPlayer)
        {
            return DataFormat.Binary;
        }
    }
}
