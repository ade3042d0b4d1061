/*
 * Contract for objects given a room and door, then another room and door.
 */
using Magic.RoomEditor;

public interface ISetRoomRefrences
{
    void RegisterEvent();
    void SetRoomDataReferences(RoomData room, RoomData.DoorDataAndPrefab door);
    void SetOtherDoorReference(RoomData otherRoom, RoomData.DoorDataAndPrefab otherDoor);
}
