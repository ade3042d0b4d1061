/*
 * Singleton asset holding named bias patterns, each a weighted 2D grid of tile kinds with
 * mirroring, strictness and ground-replacement switches.
 */
using System;
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Tilemaps;
using CYVATRAMultiplatform.Scripts.SaveSystem;

[CreateAssetMenu(menuName = "Magic/Art/Procedural/Bias Patterns", order = 1000)]
public class BiasPatterns : SingletonSerializedScriptableObject<BiasPatterns>
{
    /// <summary>
    /// NonSerialized keeps Unity's own serializer off this field, and OdinSerialize has Odin store
    /// it instead.
    /// </summary>
    [OdinSerialize, NonSerialized] public BiasPattern[] biasPatterns;


    [System.Serializable]
    public class BiasPattern
    {
        public string    name;
        public float     bias;
        public bool      isMirroredPatternX;
        public bool      strict;
        public Array2D<PatternTiles> pattern;
        public bool      isGroundCanBeReplaceByBiasTarget = true;

        /// <summary>
        /// A new pattern starts with a bias of 1 and a 2 by 2 grid.
        /// </summary>
        public BiasPattern()
        {
            bias   = 1;
            pattern = new Array2D<PatternTiles>(new Vector2Int(2, 2));
        }
    }
}
