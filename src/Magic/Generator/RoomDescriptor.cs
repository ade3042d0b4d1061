using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
    /// <summary>
    /// A baked room as the generator sees it: its size in cells and its doors.
    /// </summary>
    public class RoomDescriptor : ScriptableObject
    {
        public Vector2Int roomSize;
        public List<DoorData> doors = new List<DoorData>();
    }
}
