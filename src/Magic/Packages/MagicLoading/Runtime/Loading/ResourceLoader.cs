using System;
using System.Collections;
using Magic.Helpers;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Loads assets, then runs the callback: at once, or on the next frame when async. Assets are
    /// in memory here already, so loading one only waits as asked.
    /// </summary>
    public class ResourceLoader : SingletonNoEdit<ResourceLoader>
    {
        public void LoadSingle(MagicAsset asset, bool async, Action onLoaded = null)
        {
            if (async)
            {
                StartCoroutine(LoadNextFrame(asset, onLoaded));
                return;
            }

            onLoaded?.Invoke();
        }

        private IEnumerator LoadNextFrame(MagicAsset asset, Action onLoaded)
        {
            yield return null;
            LoadSingle(asset, false, onLoaded);
        }
    }
}
