using System.Collections.Generic;

namespace MagicLibrary.Toolbox
{
    /// <summary>
    /// Pool of reusable instances; it makes a new one when none is free.
    /// </summary>
    public class ClassPool<T> where T : class, new()
    {
        private readonly Stack<T> available;

        public ClassPool(int initialCount, bool fillNow)
        {
            available = new Stack<T>(initialCount);
            for (int i = 0; fillNow && i < initialCount; i++)
            {
                available.Push(new T());
            }
        }

        public T GetNextAvailable()
        {
            return available.Count > 0 ? available.Pop() : new T();
        }

        public void PutBackAvailable(T item)
        {
            available.Push(item);
        }
    }
}
