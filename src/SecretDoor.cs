using System;
using Magic.RoomEditor;
using UnityEngine;

/// <summary>
/// The secret door on one side of a door to or from a secret room. It knows both sides; once its
/// event is registered, opening it opens the door wall in both rooms.
/// </summary>
public class SecretDoor : MonoBehaviour, ISetRoomRefrences
{
    public RoomData room;
    public RoomData.DoorDataAndPrefab door;
    public RoomData otherRoom;
    public RoomData.DoorDataAndPrefab otherDoor;

    private Action onOpen;

    public void SetRoomDataReferences(RoomData room, RoomData.DoorDataAndPrefab door)
    {
        this.room = room;
        this.door = door;
    }

    public void SetOtherDoorReference(RoomData otherRoom, RoomData.DoorDataAndPrefab otherDoor)
    {
        this.otherRoom = otherRoom;
        this.otherDoor = otherDoor;
    }

    public void RegisterEvent()
    {
        onOpen = OpenBothWalls;
    }

    public void Open()
    {
        onOpen?.Invoke();
    }

    private void OpenBothWalls()
    {
        room.DisableDoorWall(door);
        otherRoom.DisableDoorWall(otherDoor);
    }
}
