/*
 * Holds named groups of materials, set in the inspector, and has no behaviour of its own.
 */
using Magic.NanoSystem;
using UnityEngine.Tilemaps;
using UnityEngine;

public class AnimatedMaterialList : MonoBehaviour
{
    [System.Serializable]
    public class AnimatedMaterials
    {
        public string name;
        public Material[] materials;
    }

    public AnimatedMaterials[] animatedMaterials;
}
