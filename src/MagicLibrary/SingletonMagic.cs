using UnityEngine;

namespace MagicLibrary
{
    /// <summary>
    /// One instance per type, registered on Awake. singleton looks the instance up in the loaded
    /// scenes when none is registered; singletonNoGet returns the registered one as it is.
    /// </summary>
    public abstract class SingletonMagic<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T singleton => instance ? instance : (instance = FindObjectOfType<T>());

        public static T singletonNoGet => instance;

        protected virtual void Awake()
        {
            instance = this as T;
        }
    }
}
