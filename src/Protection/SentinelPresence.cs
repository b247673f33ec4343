using ExitGames.Client.Photon;
using PeakSentinel.Reporting;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Tells whether the host runs Peak Sentinel. Each copy announces its version in the local player's
    /// custom properties.
    /// </summary>
    public sealed class SentinelPresence : MonoBehaviour
    {
        /// <summary>The player property key every Sentinel announces its version on.</summary>
        private const string MarkerKey = "peaksentinel.version";

        /// <summary>Lets the other players' properties arrive before the verdict is written.</summary>
        private const float SettleSeconds = 3f;

        /// <summary>How long a game without a log feed waits before the verdict is written anyway.</summary>
        private const float FeedWaitSeconds = 20f;

        private SuspicionReport _report;

        private string _version;

        private string _room;

        private float _joinedAt;

        private int _checkedHost;

        /// <summary>Wires the report and the version to announce.</summary>
        public void Initialize(SuspicionReport report, string version)
        {
            _report = report;
            _version = version;
        }

        private void Update()
        {
            // Clearing the room means rejoining a room of the same name announces and checks
            // again.
            if (!PhotonNetwork.InRoom)
            {
                _room = null;
                return;
            }

            if (PhotonNetwork.CurrentRoom.Name != _room)
            {
                _room = PhotonNetwork.CurrentRoom.Name;
                _joinedAt = Time.unscaledTime;
                // Zero matches no Photon actor, so the host is judged afresh in each room.
                _checkedHost = 0;
                // This is announced once per room through the local player's properties, where the
                // others read it.
                PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { [MarkerKey] = _version });
            }

            Photon.Realtime.Player host = PhotonNetwork.MasterClient;
            float elapsed = Time.unscaledTime - _joinedAt;
            // One verdict per host: a new master client gets its own. The verdict waits at least 3
            // s. Without a log feed it waits until 20 s, so with a feed it comes at 3 s and
            // without one at 20 s.
            if (host == null || host.ActorNumber == _checkedHost || elapsed < SettleSeconds
                || _report.Feed == null && elapsed < FeedWaitSeconds)
            {
                return;
            }

            _checkedHost = host.ActorNumber;
            _report.Announce(host, FindingCategory.Other, Describe(host), Runs(host) ? FeedTone.Good : FeedTone.Notice);
        }

        public bool Runs(Photon.Realtime.Player player)
        {
            // The local player always counts as running it, without reading its own property.
            return player != null && (player.IsLocal || player.CustomProperties.ContainsKey(MarkerKey));
        }

        private string Describe(Photon.Realtime.Player host)
        {
            if (host.IsLocal)
            {
                return "you are the host: the lobby is protected by your Peak Sentinel";
            }

            return host.CustomProperties.TryGetValue(MarkerKey, out object version)
                ? $"the host runs Peak Sentinel {version}: the lobby is protected"
                : "the host has no Peak Sentinel: the lobby is not protected";
        }

    }
}
