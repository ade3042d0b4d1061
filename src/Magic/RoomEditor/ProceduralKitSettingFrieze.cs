/*
 * Asset holding the look of one frieze: material, HDR color and vertical gradient, texture, type,
 * width, UV scale, profile curve, subdivision count and Z and polyline offsets.
 */
using Magic.Visual;
using UnityEngine;
namespace Magic.RoomEditor
{
    public class ProceduralKitSettingFrieze : ScriptableObject
    {
        public Material friezeMaterial;
        [ColorUsage(true, true)] public Color friezeColor = Color.white;
        [GradientUsage(true)] public Gradient friezeVerticalColor = new Gradient();
        public Texture texture;
        public FriezeMeshBuilder.sFriezeType FriezeType;
        public float friezeWidth = 0.02f;
        public float friezeUVScale = 0.1f;

        public float adjustZ;

        public AnimationCurve friezeProfil;
        public int subdvisionFrieze = 3;
        public float polylineOffset;
    }
}
