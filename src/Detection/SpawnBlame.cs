/*
 * Keeps, per actor number, the game time a player was last noted, and blames them until twenty
 * seconds have passed; null players are never noted or blamed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeakSentinel.Detection
{
    using Photon.Realtime;
    /// Remembers which players were flagged, and for a short while blames them.
    public sealed class SpawnBlame
    {
        private const float BlameSeconds = 20f;

        private readonly Dictionary<int, float> _flaggedAt = new Dictionary<int, float>();

        public void Note(Player player)
        {
            // Noting again overwrites the time and restarts the window.
            if (player != null) _flaggedAt[player.ActorNumber] = Time.time;
        }

        public bool Blames(Player player)
            => player != null && _flaggedAt.TryGetValue(player.ActorNumber, out var at)
               && Time.time - at < BlameSeconds;
    }
}
