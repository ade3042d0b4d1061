using System;
using UnityEngine;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Tells listeners when a full unload starts and ends, and when the last one ended.
    /// </summary>
    public static class LoadSchedulerNotifier
    {
        public static Action OnUnloadStart;
        public static Action OnUnloadEnd;

        public static bool isUnloading;

        private static float lastUnloadTime = float.NegativeInfinity;

        /// <summary>
        /// True for a time earlier than the end of the last full unload.
        /// </summary>
        public static bool WasBeforeLastUnload(float unscaledTime)
        {
            return unscaledTime < lastUnloadTime;
        }

        public static void NotifyUnloadStart()
        {
            isUnloading = true;
            OnUnloadStart?.Invoke();
        }

        public static void NotifyUnloadEnd()
        {
            isUnloading = false;
            lastUnloadTime = Time.unscaledTime;
            OnUnloadEnd?.Invoke();
        }
    }
}
