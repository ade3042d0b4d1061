/*
 * Asset grouping gameplay pattern assets, with a rule for how placed patterns may overlap and a
 * per-bloc cap on nearby patterns, stored in Odin's binary format.
 */
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GameplayPatternListPreset : SerializedScriptableObject, IOverridesSerializationFormat
{
    public List<GameplayPatternEditor> allPattern = new List<GameplayPatternEditor>();

    public enum OverlapType { None, All , NotSamePattern}
    public OverlapType overlapType = OverlapType.NotSamePattern;

    public int maxNearPatternPerBloc = 30;

    DataFormat IOverridesSerializationFormat.GetFormatToSerializeAs(bool isPlayer)
    {
        return DataFormat.Binary;
    }
}
