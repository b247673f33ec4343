using PeakSentinel.Network;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Re-sends the local player's own states to the others. Scheduled rather than immediate, so that
    /// repeated requests within a short time are sent once.
    /// </summary>
    public sealed class SelfResync
    {
        /// <summary>
        /// One push at a time: a request firing every frame would otherwise flood the others.
        /// </summary>
        private const int CallKey = -1;

        private const float CoalesceSeconds = 0.5f;

        private readonly DelayedCalls _later;

        public SelfResync(DelayedCalls later)
        {
            _later = later;
        }

        public void Schedule()
        {
            _later.After(CallKey, CoalesceSeconds, Push);
        }

        public void Push()
        {
            Character mine = Character.localCharacter;
            // Nothing is sent without a local character or outside a room.
            if (mine == null || !PhotonNetwork.InRoom)
            {
                return;
            }

            // When dead, only the death is resent. When alive, un-fall goes out only when no fall
            // time remains and un-pass-out only when not passed out. A resync therefore never
            // clears a state the local player really has.
            if (mine.data.dead)
            {
                mine.photonView.RPC(nameof(Character.RPCA_SetDead), RpcTarget.Others);
            }
            else
            {
                if (mine.data.fallSeconds <= 0f)
                {
                    mine.photonView.RPC(nameof(Character.RPCA_UnFall), RpcTarget.Others);
                }

                if (!mine.data.passedOut)
                {
                    mine.photonView.RPC(nameof(Character.RPCA_UnPassOut), RpcTarget.Others);
                }
            }

            // Crouch and petrify are resent whether dead or alive.
            mine.photonView.RPC(nameof(Character.RPCA_SetCrouch), RpcTarget.Others, mine.data.isCrouching);
            mine.photonView.RPC(nameof(Character.RPC_SyncPetrify), RpcTarget.Others, mine.data.petrifyAmount);
            // Statuses and afflictions are pushed last, after the state calls above.
            mine.refs.afflictions.PushStatuses(null);
            mine.refs.afflictions.PushAfflictions(null, -1);
        }
    }
}
