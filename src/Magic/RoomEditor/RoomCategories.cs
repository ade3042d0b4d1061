using System.Collections.Generic;
using UnityEngine;

namespace Magic.RoomEditor
{
    /// <summary>
    /// The map colour of each room category; the defaults serve when no asset sets them.
    /// </summary>
    public class RoomCategories : SingletonSerializedScriptableObject<RoomCategories>
    {
        public List<Color> categoryColors = new List<Color>
        {
            new Color(0.35f, 0.45f, 0.6f),
            new Color(0.3f, 0.7f, 0.35f),
            new Color(0.8f, 0.3f, 0.25f),
            new Color(0.85f, 0.75f, 0.3f)
        };

        public Color GetRoomCategoryColor(int roomCategory)
        {
            return categoryColors[roomCategory];
        }
    }
}
