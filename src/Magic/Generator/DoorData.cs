using System;
using UnityEngine;

namespace Magic.Generator
{
    /// <summary>
    /// A door of a room: it covers size cells from localPosition, along x for Up and Down doors
    /// and along y for Left and Right ones.
    /// </summary>
    [Serializable]
    public class DoorData
    {
        public enum DoorInOut
        {
            In,
            Out
        }

        public Vector2 localPosition;
        public int size = 1;
        public Door.Orientation orientation;

        public Vector2 GetOrientationVector()
        {
            switch (orientation)
            {
                case Door.Orientation.Up:
                    return Vector2.up;
                case Door.Orientation.Down:
                    return Vector2.down;
                case Door.Orientation.Left:
                    return Vector2.left;
                default:
                    return Vector2.right;
            }
        }

        /// <summary>
        /// Two door data are the same door when they share position, orientation and size.
        /// </summary>
        public bool IsSame(DoorData other)
        {
            return other != null && localPosition == other.localPosition && orientation == other.orientation && size == other.size;
        }
    }
}
