using UnityEngine;

namespace PeakSentinel.Ui
{
    using Photon.Realtime;
    // Reads and writes the game's per-player voice volume through AudioLevels.
    public sealed class VoiceLevels
    {
        private const string PercentFormat = "{0}%";
        /// <summary>
        /// A level of 0.5 shows as 100% and 1 as 200%.
        /// </summary>
        private const float PercentScale = 200f;

        public float LevelOf(Player player)
        {
            // Levels are keyed by the player's UserId.
            return AudioLevels.GetPlayerLevel(player.UserId);
        }

        // Shown on a 0-200 scale rather than the underlying level.
        public string PercentOf(float level)
        {
            return string.Format(PercentFormat, Mathf.RoundToInt(level * PercentScale));
        }

        public void Set(Player player, float level)
        {
            // A null player changes nothing.
            if (player == null)
            {
                return;
            }
            AudioLevels.SetPlayerLevel(player.UserId, level);
        }
    }
}
