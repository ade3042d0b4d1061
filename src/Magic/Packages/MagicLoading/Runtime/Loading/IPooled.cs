using System.Collections;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// A component of a pooled prefab, told when its pool is made and when an instance is handed
    /// out or released.
    /// </summary>
    public interface IPooled
    {
        IEnumerator OnPrePool();
        void OnInstantiate();
        void OnRelease();
    }
}
