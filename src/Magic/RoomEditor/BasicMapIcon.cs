namespace Magic.RoomEditor
{
    /// <summary>
    /// The icon component of the map icon prefabs.
    /// </summary>
    public class BasicMapIcon : MapIcon
    {
        /// <summary>
        /// The teleport map's choice of this icon: the player goes to its owner.
        /// </summary>
        public void TeleportPlayerToOwner()
        {
            MiniMap.singleton.SetTeleporterPlayer(AssociatedObject);
        }
    }
}
