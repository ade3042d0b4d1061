/*
 * Abstract component that stores an icon's owning MapIconOwner, its load info and a 2D position.
 */
using DefaultNamespace.General;
using UnityEngine;
namespace Magic.RoomEditor
{
    public abstract class MapIcon : MonoBehaviour
    {
        public MapIconOwner AssociatedObject { get; set; }
        public LevelManager.LoadInfo loadInfo { get; set; }
        public Vector2 Position { get; set; }
    }
}
