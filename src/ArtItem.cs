/*
 * Tags a scene object with a group name string and adds no behaviour.
 */
using Magic.NanoSystem;
using Sirenix.OdinInspector;
using UnityEngine;

public class ArtItem : MonoBehaviour
{
    public string groupName;
    
}
