using System;

namespace MagicLibrary
{
    public static class GcCustomBehavior
    {
        /// <summary>
        /// Collects now, so the first room starts from a clean heap.
        /// </summary>
        public static void ForceGcNowThenDisable()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
