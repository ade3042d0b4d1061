using System.Linq;
using DefaultNamespace.General;

namespace Magic.Packages.Magicloading.Runtime.Debug
{
    public static class DebugCommands
    {
        /// <summary>
        /// Unloads every scene the scheduler loaded, then loads each again where it was.
        /// </summary>
        public static void ReloadAllScenes()
        {
            var loaded = LoadScheduler.singleton.loadedScenes.ToList();
            LoadScheduler.UnloadAll(() =>
            {
                foreach (var scene in loaded)
                {
                    LoadScheduler.LoadScene(scene, null);
                }
            });
        }
    }
}
