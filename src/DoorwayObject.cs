using Magic.RoomEditor;
using UnityEngine;

/// <summary>
/// An object standing in a doorway: it switches itself off while the door is in use, and back on.
/// </summary>
public class DoorwayObject : MonoBehaviour, IDoorDisable
{
    public void DisableInDoor(RoomData roomData, bool isSecret = false)
    {
        gameObject.SetActive(false);
    }

    public void EnableInDoor(RoomData roomData)
    {
        gameObject.SetActive(true);
    }
}
