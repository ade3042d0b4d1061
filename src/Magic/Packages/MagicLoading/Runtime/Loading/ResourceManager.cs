using System.Collections.Generic;
using Magic.Generator;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Keeps which levels are loaded; the load scheduler adds and removes them.
    /// </summary>
    public class ResourceManager
    {
        public static readonly ResourceManager singleton = new ResourceManager();

        public List<LevelDescriptor> currentlyLoadedLevels = new List<LevelDescriptor>();
    }
}
