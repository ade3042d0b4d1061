/*
 * On Start, loads an extra level layout at the position field, or at that offset from this object
 * when localPosition is set.
 */
using DefaultNamespace.General;
using UnityEngine;

public class LoadAdditionnalLevelLayout : MonoBehaviour
{
    public Vector2           position = new Vector2(-2500, -2500);
    public  LevelLayout toLoad;
    public bool localPosition = false;

    public void Start()
    {
        var pos = localPosition ? ((Vector2)transform.position + position) : position;
        LevelManager.LoadAdditionnalLevelLayout(toLoad, pos);
    }
}
