/*
 * On Start, asks the level manager singleton to load an extra level generation descriptor and
 * generate it at an offset.
 */
using Magic.Generator;
using UnityEngine;
using UnityEngine.Serialization;

public class LoadAdditionnalLevelGen : MonoBehaviour
{
    public Vector2           position = new Vector2(-2500, -2500);
    public  AssetReferenceLevelGenDescriptor toLoad;
    public bool localPosition = false;

    public void Start()
    {
        // With localPosition set, an object at (10, 0) and the default position gives an offset of
        // (-2490, -2500).
        var pos = localPosition ? ((Vector2)transform.position + position) : position;
        DefaultNamespace.General.LevelManager.singleton.LoadAdditionnalGraphAndGenerateWithOffset(toLoad, pos);
    }
}
