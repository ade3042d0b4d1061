namespace Magic.RoomEditor
{
    /// <summary>
    /// The icon component of the map icon prefabs.
    /// </summary>
    public class BasicMapIcon : MapIcon
    {
    }
}
