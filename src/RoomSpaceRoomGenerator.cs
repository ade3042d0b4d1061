/*
 * Room generator subclass whose Generate leaves the room unchanged. It declares room data and tile
 * fields and an eight-way Direction enum.
 */
using Magic.RoomEditor;
using UnityEngine;

public class RoomSpaceRoomGenerator : RoomGenerator
{
    
    private RoomData data;
    private MagicTile[] tiles;

    public override void Generate(RoomData roomData, EditorRoomData editorRoomData)
    {
    }
    
    enum Direction
    {
        up, down, left, right,  UpLeft, UpRight, DownLeft, DownRight
    }
}
