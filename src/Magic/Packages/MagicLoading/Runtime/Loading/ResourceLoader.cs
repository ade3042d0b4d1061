using System;
using Magic.Helpers;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Loads assets, then runs the callback. Assets are in memory here already, so loading one,
    /// async or not, is done at once.
    /// </summary>
    public class ResourceLoader : SingletonNoEdit<ResourceLoader>
    {
        public void LoadSingle(MagicAsset asset, bool async, Action onLoaded = null)
        {
            onLoaded?.Invoke();
        }
    }
}
