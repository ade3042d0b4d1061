/*
 * Declares the room editor's shared types: two bit-flag enums for tile kinds, an older plain enum
 * of tile kinds, an interface for turning something off or on for a room's doors, and an enum of
 * editor tile data kinds.
 */
namespace Magic.RoomEditor
{
    /// <summary>
    /// Each member is a distinct bit, so kinds combine, e.g. Ground | Door = 0x2 | 0x8 = 0xA.
    /// </summary>
    [System.Flags]
    public enum PatternTiles
    {
        None = 0x0,
        Air = 0x1,
        Ground = 0x2,
        OneWay = 0x4,
        Door = 0x8,
        Damage = 0x10,
        Art = 0x20
    }

    /// <summary>
    /// Bit values differ from PatternTiles (Ground is 0x1 here, 0x2 there), so casting between the
    /// two enums changes meaning.
    /// </summary>
    [System.Flags]
    public enum TileType
    {
        None = 0x0,
        Ground = 0x1,
        GpeRotate = 0x2,
        Door = 0x4,
        OneWay = 0x8,
        MultiTiles_Gpe = 0x10,
        GpeNoRotate = 0x20,
        TemporaryGround = 0x40,
        Occuped = 0x80,
        DamageTrigger = 0x100,
        Art = 0x200,
        Zipline = 0x400,
        Hook = 0x800
    }

    //this not used anymore, use enum TileType instead;
    public enum OldTileType
    {
        /// <summary>
        /// Sequential values 0 to 7, not bit flags, so these members cannot be combined.
        /// </summary>
        None,
        Ground,
        GpeRotate,
        Door,
        OneWay,
        MultiTiles_Gpe,
        GpeNoRotate,
        TemporaryGround
    }

    public interface IDoorDisable
    {
        void DisableInDoor(RoomData roomData, bool isSecret = false);
        void EnableInDoor(RoomData roomData);
    }

    public enum EditorTileDataType
    {
        Basic,
        GpeRotate,
        MultiGpe,
        GpeNoRotate,
        GpePerLevelRotate,
        GpePerLevelNoRotate,
    }
}
