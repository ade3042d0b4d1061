using System;
using System.Collections;
using System.Collections.Generic;

namespace Magic.Helpers
{
    public static class MagicUtility
    {
        /// <summary>
        /// Removes null entries, destroyed Unity objects included, and returns the same list.
        /// </summary>
        public static List<T> RemoveNull<T>(this List<T> list)
        {
            list.RemoveAll(item => item is UnityEngine.Object o ? !o : item == null);
            return list;
        }

        public static void AddUniqueList<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        public static void AddRangeUniqueList<T>(this List<T> list, List<T> items)
        {
            foreach (var item in items)
            {
                list.AddUniqueList(item);
            }
        }

        /// <summary>
        /// Compares references only, without the Equals of the element type.
        /// </summary>
        public static bool ContainsCustom<T>(this List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Coroutine that waits, a frame at a time, until condition is true, then runs action.
        /// </summary>
        public static IEnumerator RunWhenTrue(Action action, Func<bool> condition)
        {
            while (!condition())
            {
                yield return null;
            }

            action();
        }
    }
}
