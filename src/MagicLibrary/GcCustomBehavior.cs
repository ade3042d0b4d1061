using System;
using UnityEngine.Scripting;

namespace MagicLibrary
{
    public static class GcCustomBehavior
    {
        /// <summary>
        /// Collects now, so the first room starts from a clean heap, then turns the collector off.
        /// </summary>
        public static void ForceGcNowThenDisable()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GarbageCollector.GCMode = GarbageCollector.Mode.Disabled;
        }
    }
}
