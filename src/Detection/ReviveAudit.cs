using Photon.Pun;
using Photon.Realtime;
using PeakSentinel.Compat;
using PeakSentinel.Game;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;
using Zorro.Core;

namespace PeakSentinel.Detection
{
    /// Someone calling a player back to life out of nowhere. A revive sent by anyone
    /// other than the host has to be tied to a source near the spot it names: a scout
    /// effigy or a Book of Bones in the reviver's hands, or the target's own skeleton.
    /// A player reviving themselves only passes right after a spawn or when something
    /// else already accounts for it.
    public sealed class ReviveAudit : IRpcAudit
    {
        /// How long after a spawn a self-revive still counts as part of it.
        private const float FreshSpawnSeconds = 20f;
        /// <summary>
        /// Compared against the squared distance, so a reach of 12 allows a squared distance of up
        /// to 144.
        /// </summary>
        private const float ReviveReach = 12f;
        private const string BookTag = "BookOfBones";
        /// <summary>
        /// Radius of the sphere searched around the revive spot for the target's skeleton.
        /// </summary>
        private const float SkeletonReach = 3f;
        private const string Tag = "revives without a source";

        private readonly VictimGuard _guard;
        private readonly DetectionSettings _detection;
        private readonly SpawnClock _spawns;
        private readonly TrueAscentState _ascent;
        private readonly CheatKills _kills;

        public ReviveAudit(VictimGuard guard, DetectionSettings detection,
            SpawnClock spawns, TrueAscentState ascent, CheatKills kills)
        {
            _guard = guard;
            _kills = kills;
            _ascent = ascent;
            _spawns = spawns;
            _detection = detection;
        }

        public bool Watches(string method) => method == "RPCA_ReviveAtPosition";

        public bool Inspect(RpcCall call)
        {
            // Returning true lets the call go on. Calls from the host, from us, or with no known
            // sender are never checked.
            if (call.Sender == null || call.FromHost || call.FromLocal) return true;
            var target = call.Component<Character>();
            // A revive of us is always checked. A revive of anyone else is checked only when
            // host-only events are watched. HasSource comes last so its physics query runs only
            // when needed.
            if (target == null || (!target.IsLocal && !_detection.HostOnlyEvents.Value)
                               || HasSource(call, target)) return true;

            // FromOwner means the sender owns the revived character, so this is a self-revive.
            var action = call.FromOwner
                ? "revived themselves with no source"
                : "revived " + PlayerNames.Name(call.Owner)
                  + " with no source (no statue, effigy, Book of Bones or skeleton)";
            // Which block setting applies depends on whose revive it is.
            var block = target.IsLocal ? _detection.BlockRevivesOfMe.Value
                                      : _detection.BlockHostOnlyEvents.Value;
            return _guard.Refuse(call.Sender, target, FindingCategory.Cheats, Tag, action, block);
        }

        /// True when a revive would have come from somewhere legitimate, so it is
        /// let through rather than refused.
        private bool HasSource(RpcCall call, Character target)
        {
            // In the void segment every revive passes.
            if (InVoid()) return true;
            // A self-revive is never excused by a held item or a skeleton, only by a recent spawn,
            // an undone cheat kill or an ascent landing.
            if (call.FromOwner)
            {
                return _spawns.SpawnedWithin(target, FreshSpawnSeconds)
                    || _kills.Undoes(target)
                    || _ascent.LandingCause(target) != null;
            }

            var rescuer = PlayerHandler.GetPlayerCharacter(call.Sender);
            if (rescuer == null) return false;
            // A missing argument or one that is not a Vector3 leaves this null and fails the
            // check.
            var place = call.Argument(0) as Vector3?;
            // The reach check comes before the skeleton check, so a skeleton near the spot does
            // not excuse a reviver who is far from it.
            if (!place.HasValue || (rescuer.Center - place.Value).sqrMagnitude
                                > ReviveReach * ReviveReach) return false;
            if (SkeletonOf(target, place.Value)) return true; // the skelly's rising

            var held = rescuer.data.currentItem;
            return held != null && (held.TryGetComponent<ScoutEffigy>(out _)
                                    || held.gameObject.CompareTag(BookTag));
        }

        private bool InVoid()
        {
            var map = Singleton<MapHandler>.Instance;
            // With no map handler the segment is taken as not the void.
            return map != null && map.GetCurrentSegment() == Segment.TheVoid;
        }

        /// Whether the target's own skeleton lies close to the spot of the revive.
        private bool SkeletonOf(Character target, Vector3 place)
        {
            // Colliders may sit below the skeleton's root, hence the parent lookup. Skeletons of
            // other players are ignored.
            foreach (var hit in Physics.OverlapSphere(place, SkeletonReach))
            {
                var skeleton = hit.GetComponentInParent<Skelleton>();
                if (skeleton != null && GameInternals.OwnerOf(skeleton) == target) return true;
            }
            return false;
        }
    }
}
