using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
    /// <summary>
    /// What a generated level is made of: the rooms it may use, how many, and the spawn amounts
    /// per room category.
    /// </summary>
    public class LevelGenerationDescriptor : ScriptableObject
    {
        [Serializable]
        public class SpawnCategoryAmount
        {
            public bool noLimit;
        }

        public List<RoomDescriptor> rooms = new List<RoomDescriptor>();
        public int roomCount = 3;
        public List<SpawnCategoryAmount> spawnCategoryAmounts = new List<SpawnCategoryAmount>();
    }
}
