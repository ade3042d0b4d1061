/*
 * Asset describing one gameplay pattern: a grid of flag-based tile requirements, a distance
 * override, the micro behaviors allowed there, and per-flag data carrying a weight. It is stored
 * in Odin's binary format, as GetFormatToSerializeAs returns Binary for both player and editor.
 */
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using Magic.NanoSystem;
using System;

public class GameplayPatternEditor : SerializedScriptableObject, IOverridesSerializationFormat
{
    /// <summary>
    /// Each cell is a NanoPatternTile flag set, and FormerlySerializedAs keeps data that was saved
    /// under the old field name.
    /// </summary>
    [FormerlySerializedAs("newGroundTile")]public Array2D<NanoPatternTile> groundTile = new Array2D<NanoPatternTile>(new Vector2Int(1, 1));

    public float overrideMaxDistanceFromPlayer = -1;

    [Space]
    public MicroBehaviorList possibleBehaviorThere = new MicroBehaviorList();
    public GameplayPatternFlagToData allData = new GameplayPatternFlagToData();


    DataFormat IOverridesSerializationFormat.GetFormatToSerializeAs(bool isPlayer)
    {
        return DataFormat.Binary;
    }

    /// <summary>
    /// Bit flags, so one cell can combine kinds; for example Ground | OneWay is 4 + 8 = 12.
    /// NO_SELECT is the empty set.
    /// </summary>
    [System.Flags] public enum NanoPatternTile
    {
        NO_SELECT = 0,
        None = 1, Any = 2, Ground = 4, OneWay = 8, Occuped = 16, DamageTrigger = 32, Door = 64
    }

    [System.Serializable]
    public class GameplayPatternEditorData : System.ICloneable
    {
        public float weight = 1;

        /// <summary>
        /// Builds a new object holding the same weight, so an edit to the clone leaves the source
        /// unchanged.
        /// </summary>
        public object Clone()
        {
            return new GameplayPatternEditorData()
            {
                weight = this.weight
            };
        }
    }

    [System.Serializable]
    public class GameplayPatternEditorCouple : FlagDataCouple<GameplayPatternEditorData>
    {

    }

    [System.Serializable]
    public class GameplayPatternFlagToData : FlagToDataListSimpleClass<GameplayPatternEditorData, GameplayPatternEditorCouple> { }
}
