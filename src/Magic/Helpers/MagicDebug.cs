/*
 * Thin wrappers that send error messages and exceptions to Unity's error log through
 * Debug.LogError.
 */
using System;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicDebug
    {
        public static void DebugLogError(string message)
        {
            Debug.LogError(message);
        }

        public static void DebugLogException(Exception e)
        {
            Debug.LogError(e);
        }
    }
}
