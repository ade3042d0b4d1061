/*
 * Room generator subclass whose Generate override leaves the room unchanged.
 */
using UnityEngine;
using DefaultNamespace.General;
using Magic.RoomEditor;

public class DoorGenerator : RoomGenerator
{
    public override void Generate(RoomData room, EditorRoomData roomData)
    {
    }
}
