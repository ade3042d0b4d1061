using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
    /// <summary>
    /// One room of a level layout: its descriptor, its position in the layout and its connections.
    /// </summary>
    [Serializable]
    public class RoomNode
    {
        /// <summary>
        /// A door of this node joined to a door of another node; otherRoomDoorIndex is the index of
        /// the matching connection in the other node's list.
        /// </summary>
        [Serializable]
        public class RoomConnection
        {
            public DoorData connectingDoor;
            public int myNodeGraphIndex;
            public int otherNodeGraphIndex;
            public int otherRoomDoorIndex;
        }

        public RoomDescriptor roomDesc;
        public Vector2 position;
        public int graphIndex;
        public List<RoomConnection> connections = new List<RoomConnection>();
        public int roomCategory;
        public bool isSecret;
        public bool isStartRoom;
        public bool isFinishRoom;
        public int distanceToFinishRoom;
    }
}
