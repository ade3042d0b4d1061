using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

namespace Magic.Packages.MagicLoading.Runtime.Data
{
    /// <summary>
    /// A room of the level database: its name, which is its scene's name, and its descriptors.
    /// </summary>
    [Serializable]
    public class Room : LevelDatabase.Entry
    {
        public List<Object> descriptors = new List<Object>();

        public T GetDescriptor<T>() where T : Object
        {
            return descriptors.OfType<T>().FirstOrDefault();
        }
    }
}
