/*
 * Global registry of rooms and a point-to-room lookup. RoomData adds itself to roomList on Awake
 * and removes itself on destroy; lookups skip rooms whose InitPos has not run yet.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Magic.RoomEditor
{
    public static class RoomHandler
    {
        public static List<RoomData> roomList = new List<RoomData>();
        
        /// <summary>
        /// Tries the lastRoom hint first, then scans the list in order and returns the first match,
        /// or null when no room holds the point.
        /// </summary>
        public static RoomData GetRoomFromPosition(Vector2 position, RoomData lastRoom=null)
        {
            if (lastRoom != null && IsInThisRoom(position, lastRoom))
                return lastRoom;
            
            for (int i = 0; i < roomList.Count; i++)
            {
                if (IsInThisRoom(position, roomList[i]))
                    return roomList[i];
            }
        
            return null;
        }

        public static bool IsInThisRoom(Vector2 position, RoomData toCheck)
        {
            if (!toCheck.isInit)
                return false;
            
            // Both edges are inclusive, so a point on an edge shared by two rooms matches
            // whichever is checked first.
            if (position.x >= toCheck.CachedPos.x && position.x <= toCheck.CachedPos.x + (toCheck.mapSize.x*toCheck.tileSize) &&
                position.y >= toCheck.CachedPos.y && position.y <= toCheck.CachedPos.y + (toCheck.mapSize.y*toCheck.tileSize))
            {
                return true;
            }

            return false;
        }
    }
}
