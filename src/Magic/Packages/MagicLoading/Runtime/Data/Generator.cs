using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Magic.Packages.MagicLoading.Runtime.Data
{
    /// <summary>
    /// A generator entry of the level database; its asset is a LevelGenerationDescriptor.
    /// </summary>
    [Serializable]
    public class Generator : LevelDatabase.AssetEntry
    {
        /// <summary>
        /// Coroutine that hands the descriptor to onLoaded, after a frame when async.
        /// </summary>
        public IEnumerator LoadReferenceAsync(Action<Object, LevelDatabase.AssetEntry> onLoaded, bool async)
        {
            if (async)
            {
                yield return null;
            }

            onLoaded(asset, this);
        }

        public IEnumerator LoadReferenceAsync(Action<Object, LevelDatabase.AssetEntry, Vector2> onLoaded, bool async, Vector3 offset)
        {
            return LoadReferenceAsync((loaded, entry) => onLoaded(loaded, entry, offset), async);
        }
    }
}
