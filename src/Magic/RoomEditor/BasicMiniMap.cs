using UnityEngine;

namespace Magic.RoomEditor
{
    /// <summary>
    /// The map of the game's scene: it follows the player and reads the "Zoom", "Horizontal" and
    /// "Vertical" input axes.
    /// </summary>
    public class BasicMiniMap : MiniMap
    {
        public Transform player;

        protected override bool GetRequiredData(out MapPlayerData data)
        {
            data = new MapPlayerData
            {
                playerPosition = player ? player.position : Vector3.zero,
                zoomInput = Input.GetAxis("Zoom"),
                moveXInput = Input.GetAxis("Horizontal"),
                moveYInput = Input.GetAxis("Vertical")
            };
            return player;
        }

        /// <summary>
        /// Moves the player to the chosen teleporter and goes back to the minimap.
        /// </summary>
        public override void SetTeleporterPlayer(MapIconOwner _icon)
        {
            player.position = _icon.transform.position;
            SetDisplayToMiniMap();
        }
    }
}
