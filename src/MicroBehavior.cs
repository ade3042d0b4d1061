/*
 * Asset describing something to spawn, either an attractor or a GPE. It also holds per-flag data
 * with a weight and with count limits per room, per level or both, tied to a tag.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using DefaultNamespace.General;
using Magic.NanoSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;

public class MicroBehavior : ScriptableObject
{
    public enum Type { attractors, GPE }
    public Type type;
    public MagicAsset toSpawn;


    [System.Serializable]
    public class MicroBehaviorData : System.ICloneable
    {
        public enum CheckType { TooMuchInRoom, TooMuchInLevel, Both }
        public bool checkIfAlreadyTooMuchInRoomOrLevel = false;
        public string tagToCheck;
        public int countLimit = 1;
        public int countLimitLevel = 1;
        public CheckType   checkType = CheckType.TooMuchInRoom;

        public float weight = 1;

        /// <summary>
        /// Copies every field into a fresh object, so a cloned entry can be edited on its own. A
        /// field added to this class must also be added here, or clones get its default value.
        /// </summary>
        public object Clone()
        {
            return new MicroBehaviorData()
            {
                checkIfAlreadyTooMuchInRoomOrLevel = this.checkIfAlreadyTooMuchInRoomOrLevel, 
                tagToCheck = this.tagToCheck,
                countLimit = this.countLimit,
                countLimitLevel = this.countLimitLevel,
                checkType = this.checkType,

                weight = this.weight,
            };
        }
    }

    [System.Serializable]
    public class MicroBehaviorCouple : FlagDataCouple<MicroBehaviorData>
    {

    }

    [System.Serializable]
    public class MicroBehaviorFlagToData : FlagToDataListSimpleClass<MicroBehaviorData, MicroBehaviorCouple>{}

    /// <summary>
    /// Per-flag data for this behavior, each entry pairing a flag with a MicroBehaviorData.
    /// </summary>
    public MicroBehaviorFlagToData allData = new MicroBehaviorFlagToData();

}
