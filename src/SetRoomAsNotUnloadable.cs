/*
 * On Start, finds the room at this object's position and, if there is one, stops it being unloaded
 * by distance.
 */
using Magic.RoomEditor;
using UnityEngine;

public class SetRoomAsNotUnloadable : MonoBehaviour
{
    public void Start()
    {
        var room = RoomHandler.GetRoomFromPosition(transform.position);
        if (room)
        {
            room.canBeUnloadedWithDistance = false;
        }
    }
}
