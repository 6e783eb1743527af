using UnityEngine;
using UnityEngine.SceneManagement;
using IAmYourBeastArchipelago.Core;

namespace IAmYourBeastArchipelago.Helpers
{
    public static class PlayerHelper
    {
        /// <summary>
        /// True only when a live player exists and the level state is ACTIVE. A missing
        /// GameManager, player, health manager or level controller returns false.
        /// </summary>
        public static bool IsPlayerActivelyInLevel()
        {
            // Player exists and is assigned
            Player player = GameManager.instance?.player;
            if (player == null)
                return false;

            // Player is not dead
            if (player.GetHealthManager() == null)
                return false;
            if (player.GetHealthManager().IsDead())
                return false;

            // Level must be actively running (not in a cutscene or mid-transition)
            LevelController lc = GameManager.instance?.levelController;
            if (lc == null)
                return false;
            if (lc.GetLevelState() != LevelController.LevelState.ACTIVE)
                return false;

            return true;
        }
    }
}
