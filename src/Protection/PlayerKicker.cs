using System.Collections.Generic;
using Peak.Network.NetCode;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Kicks through the game's own calls. A kick may not take effect at once, so kicks are sent, watched,
    /// and resent until the player is really gone.
    /// </summary>
    public sealed class PlayerKicker : MonoBehaviour
    {
        private const float ScanSeconds = 1f;

        /// <summary>How long a kick is given to work before it is sent again.</summary>
        private const float RetrySeconds = 5f;

        private readonly Dictionary<int, float> _kickedAt = new Dictionary<int, float>();

        private readonly List<int> _gone = new List<int>();

        private readonly List<int> _due = new List<int>();

        private float _nextScan;

        /// <summary>
        /// Scans once a second rather than every frame.
        /// </summary>
        private void Update()
        {
            if (Time.unscaledTime < _nextScan)
            {
                return;
            }

            _nextScan = Time.unscaledTime + ScanSeconds;
            if (!PhotonNetwork.InRoom)
            {
                // Leaving the room forgets every pending kick, since actor numbers belong to one
                // room.
                _kickedAt.Clear();
                return;
            }

            // Players that are gone make nothing to watch, whoever they were.
            _gone.Clear();
            _due.Clear();
            // Ids are collected first so that _kickedAt is not modified while it is being
            // enumerated; Send writes to it.
            foreach (KeyValuePair<int, float> pending in _kickedAt)
            {
                if (PhotonNetwork.CurrentRoom.GetPlayer(pending.Key) == null)
                {
                    _gone.Add(pending.Key);
                }
                else if (Time.unscaledTime - pending.Value >= RetrySeconds)
                {
                    _due.Add(pending.Key);
                }
            }

            foreach (int actorNumber in _gone)
            {
                _kickedAt.Remove(actorNumber);
            }

            // A non-host still forgets departed players but resends nothing. Due kicks resume if
            // this client becomes host.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            foreach (int actorNumber in _due)
            {
                Send(PhotonNetwork.CurrentRoom.GetPlayer(actorNumber));
            }
        }

        public bool IsKicking(Photon.Realtime.Player player)
        {
            return _kickedAt.ContainsKey(player.ActorNumber);
        }

        public void Kick(Photon.Realtime.Player player)
        {
            if (player == null || player.IsLocal || !PhotonNetwork.IsMasterClient)
            {
                return;
            }

            Send(player);
        }

        private void Send(Photon.Realtime.Player player)
        {
            // Stamped before sending, so the five-second retry clock starts now. IsKicking stays
            // true from the first attempt until the player is gone.
            _kickedAt[player.ActorNumber] = Time.unscaledTime;
            if (PlayerHandler.TryGetPlayer(player.ActorNumber, out _))
            {
                PlayerHandler.Kick(player.ActorNumber);
                return;
            }

            // Not yet known to the game (still joining): kick through the session.
            Session.Kick(player.UserId);
        }
    }
}
