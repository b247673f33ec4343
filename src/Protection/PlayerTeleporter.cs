using PeakSentinel.Reporting;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Teleports by the game's own warp call, synced for everyone, rather than by moving a transform here.
    /// </summary>
    public sealed class PlayerTeleporter
    {
        private readonly SuspicionReport _report;

        public PlayerTeleporter(SuspicionReport report)
        {
            _report = report;
        }

        /// <summary>
        /// Brings a player to the host's position, lifted by the given height. Host only; the warp is sent to
        /// all players.
        /// </summary>
        public void BringToMe(Photon.Realtime.Player player, float lift)
        {
            Character victim = PlayerHandler.GetPlayerCharacter(player);
            Character host = Character.localCharacter;
            if (victim == null || host == null || !PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // The target is the host's centre raised by lift in world units. RpcTarget.All
            // includes the host, so every copy of the victim moves.
            victim.photonView.RPC(nameof(Character.WarpPlayerRPC), RpcTarget.All, host.Center + Vector3.up * lift, true);
            // This is logged only once the warp is sent. The early return above logs nothing.
            _report.LogAction(player, "brought to you with Bring to me (rescue from lag or from falling through the map)");
        }
    }
}
