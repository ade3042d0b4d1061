using Magic.Generator;
using UnityEngine;

namespace DefaultNamespace.General
{
    /// <summary>
    /// The level manager of the game's scene: the player's Transform gives the position, and the
    /// level seed is the generator's.
    /// </summary>
    public class BasicLevelManager : LevelManager
    {
        public Transform player;

        public override void UpdateUI()
        {
            Debug.Log("Level loaded: " + (currentLevelLayout ? currentLevelLayout.name : "none"));
        }

        public override bool GetFirstPlayerPosition(out Vector3 pos)
        {
            pos = player ? player.position : Vector3.zero;
            return player;
        }

        public override int GetCurrentLevelSeed()
        {
            return LevelGenerator.Instance.GetSettings.seed;
        }
    }
}
