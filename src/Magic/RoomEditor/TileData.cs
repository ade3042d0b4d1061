/*
 * Per-cell tile holder; a reference type, so grid slots may be null.
 */
using System;

namespace Magic.RoomEditor
{
    [Serializable]
    public class TileData
    {
        public TileType type;
    }
}
