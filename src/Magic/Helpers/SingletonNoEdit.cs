using MagicLibrary;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Singleton for scene components that are not edited through the singleton itself.
    /// </summary>
    public abstract class SingletonNoEdit<T> : SingletonMagic<T> where T : MonoBehaviour
    {
    }
}
