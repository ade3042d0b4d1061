/*
 * Asset holding a set of link settings matching most VisualLink fields, with inspector ranges for
 * angles, sizes, occupancy shares and length, but no logic.
 */
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class VisualLinkData : ScriptableObject
{
    [Range(0, 360)]
    public float orientation;
    [Range(0, 10)]
    public float startSize;
    [Range(0, 1)]
    public float startOccupencie;
    [Range(0, 10)]
    public float endSize;
    [Range(0, 1)]
    public float endOccupencie;
    public float minAirRatio;
    public float minDistanceRange = 3;
    public float maxDistanceRange = 10;
    [Range(0, 360)]
    public float angleRange = 50;
    [Range(1, 65)]
    public float length = 2;
}
