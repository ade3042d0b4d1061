/*
 * Asset storing the pattern instances found in a room, both grouped into lists and as one flat
 * list, and saved in Odin's binary format. Init walks both collections and initialises every
 * instance: it calls DefaultDataChanged on the instance's per-flag data, then initialises its
 * micro behavior list. Grouped lists can then recompute their current data from a set of flags and
 * sum the weights of chosen entries.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using System.Collections.Generic;
using Magic.RoomEditor;
using Magic.NanoSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class PatternRoomData : SerializedScriptableObject, IOverridesSerializationFormat
{
    public List<PatternInstanceList> allFoundPatterns = new List<PatternInstanceList>();
    public List<PatternInstance> allPatternsFlat = new List<PatternInstance>();


    public void Init()
    {
        for (int i = 0; i < allFoundPatterns.Count; i++)
        {
            allFoundPatterns[i].Init();
        }

        for (int i = 0; i < allPatternsFlat.Count; i++)
        {
            allPatternsFlat[i].Init();

        }
    }

    DataFormat IOverridesSerializationFormat.GetFormatToSerializeAs(bool isPlayer)
    {
        return DataFormat.Binary;
    }

    [System.Serializable]
    public class PatternInstanceList
    {
        public List<PatternInstance> list = new List<PatternInstance>();

        /// <summary>
        /// Sums the current weights of the entries at the given indexes whose name matches an
        /// instance in shouldBeIn. For example, indexes [0, 2] with weights 1 and 3, where only
        /// entry 2 is listed, give 3. Every index must be within list.
        /// </summary>
        public float ComputeTotalWeight(List<int> indexesToTest, List<PatternInstance> shouldBeIn)
        {
            var toRet = 0f;
            for (int i = 0; i < indexesToTest.Count; i++)
            {
                if (Contains(shouldBeIn, list[indexesToTest[i]]))
                {
                    toRet += list[indexesToTest[i]].allData.CurrentData.weight;
                }
            }

            return toRet;
        }

        /// <summary>
        /// Matches by name rather than by reference, so two instances with the same name count as
        /// the same pattern. An empty list gives false.
        /// </summary>
        public static bool Contains(List<PatternInstance> toCheck, PatternInstance instance)
        {
            for (int i = 0; i < toCheck.Count; i++)
            {
                if (toCheck[i].name == instance.name)
                    return true;
            }

            return false;
        }
    
    
        /// <summary>
        /// Has each instance's per-flag data recompute its current data from the given flags.
        /// </summary>
        public void RefreshFlags(List<Flag> flags)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i].allData.RefreshCurrentDataFromFlags(flags);
                
            }
        }
        
        public void Init()
        {
            for (int i = 0; i < list.Count; i++)
            {
               list[i].Init();
            }
        }
    }

    [System.Serializable]
    public class PatternInstance
    {
        public string name;

        public Vector2Int basePosition;
        public Vector2Int size;
        public MicroBehaviorList microBehaviorList;

        /// <summary>
        /// microBehaviorList has no initialiser here, so it must be set before Init runs.
        /// </summary>
        public void Init()
        {
            allData.DefaultDataChanged();
            microBehaviorList.Init();
        }

        public GameplayPatternEditor.GameplayPatternFlagToData allData = new GameplayPatternEditor.GameplayPatternFlagToData();
        public bool patternCheckOccupation = true;
        public bool patternCheckOccupedTiles = true;
        public bool patternCheckTemporaryGroundAndNanosAndAttractors = true;
        

    }
}
