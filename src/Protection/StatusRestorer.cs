using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Guards a character's statuses for a while: whatever rises above the snapshot taken when the guard began
    /// is put back through the game's own synchronization, per status. Host only.
    /// </summary>
    public sealed class StatusRestorer : MonoBehaviour
    {
        private const float CheckSeconds = 1f;

        /// <summary>Waiting after a restore before looking again, so the restore can take effect.</summary>
        private const float SettleSeconds = 3f;

        /// <summary>Rises at or below this are treated as rounding noise.</summary>
        private const float Tolerance = 0.025f;

        private readonly Dictionary<int, (float[] Before, float GuardedUntil, float CheckAt)> _guards =
            new Dictionary<int, (float[], float, float)>();

        private readonly List<int> _viewIds = new List<int>();

        private void Update()
        {
            if (_guards.Count == 0)
            {
                return;
            }

            _viewIds.Clear();
            // Keys are copied first because entries are removed or replaced inside the loop.
            _viewIds.AddRange(_guards.Keys);
            foreach (int viewId in _viewIds)
            {
                PhotonView view = PhotonView.Find(viewId);
                (float[] before, float guardedUntil, float checkAt) = _guards[viewId];
                // A guard ends when the view is gone, this client stops being host, or its time
                // runs out.
                if (view == null || !PhotonNetwork.IsMasterClient || Time.unscaledTime > guardedUntil)
                {
                    _guards.Remove(viewId);
                }
                else if (Time.unscaledTime >= checkAt)
                {
                    bool restored = Restore(view.GetComponent<Character>(), before);
                    // The snapshot never moves, so the check waits 3 s after a restore to let the
                    // correction land. Otherwise a rise still in flight would be undone twice.
                    _guards[viewId] = (before, guardedUntil, Time.unscaledTime + (restored ? SettleSeconds : CheckSeconds));
                }
            }
        }

        public void Guard(Character victim, float seconds)
        {
            int viewId = victim.photonView.ViewID;
            float until = Time.unscaledTime + seconds;
            if (_guards.TryGetValue(viewId, out (float[] Before, float GuardedUntil, float CheckAt) guard))
            {
                // Extending keeps the first snapshot and check time; only the end moves. A
                // repeated Guard cannot raise the baseline to include later rises.
                _guards[viewId] = (guard.Before, until, guard.CheckAt);
                return;
            }

            // The snapshot is a copy of the live array, so later status changes don't alter it.
            _guards[viewId] = (victim.refs.afflictions.currentStatuses.Clone() as float[], until, Time.unscaledTime + CheckSeconds);
        }

        /// <summary>Puts the difference back: a status rising past the guard's own snapshot, falling is left.</summary>
        private bool Restore(Character victim, float[] before)
        {
            float[] current = victim.refs.afflictions.currentStatuses;
            float[] changes = new float[current.Length];
            bool any = false;
            // The loop stops at the shorter of the two arrays.
            for (int status = 0; status < current.Length && status < before.Length; status++)
            {
                float rise = current[status] - before[status];
                if (rise > Tolerance)
                {
                    // A status at 0.10 in the snapshot and 0.40 now rises 0.30, so -0.30 is sent,
                    // bringing it back to 0.10. A rise of 0.02 is ignored, and falls stay at 0.
                    changes[status] = -rise;
                    any = true;
                }
            }

            if (any)
            {
                // Sent to all, so every copy applies the same negative change.
                victim.photonView.RPC(nameof(Character.RPC_ApplyStatusesFromFloatArray), RpcTarget.All, changes);
            }

            return any;
        }
    }
}
