using System.Collections.Generic;
using Magic.Generator;
using UnityEngine;

namespace DefaultNamespace.General
{
    /// <summary>
    /// A level as a graph of room nodes placed relative to position. The id lists filter what the
    /// rooms' spawners may spawn.
    /// </summary>
    public class LevelLayout : ScriptableObject
    {
        public List<RoomNode> rooms = new List<RoomNode>();
        public Vector2 position;
        public List<int> toSpawnIDs = new List<int>();
        public List<int> doNotSpawnIDs = new List<int>();
        public List<int> inSecretDoorsIDs = new List<int>();
        public RoomNode finishNode { get; set; }
        public int startToEndCount { get; set; }
    }
}
