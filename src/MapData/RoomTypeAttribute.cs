using System;

namespace MapData
{
    /// <summary>
    /// Marks an int field as a room category for the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RoomTypeAttribute : Attribute
    {
    }
}
