using System;
using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Reference to a prefab that is loaded through the resource loader and spawned through the
    /// pool manager.
    /// </summary>
    [Serializable]
    public class MagicAsset
    {
        public GameObject prefab;
    }
}
