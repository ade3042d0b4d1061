using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Marks an instance handed out by the pool manager, and the asset whose pool it returns to.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        public MagicAsset asset;
    }
}
