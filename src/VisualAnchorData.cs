/*
 * Asset holding an anchor size, limited to 0–10 in the inspector, and a depth range.
 */
using Magic.RoomEditor;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class VisualAnchorData : ScriptableObject
{
    [Range(0, 10f)]public float size = 1;
    public Vector2              depthRange = new Vector2(1, 3);
}
