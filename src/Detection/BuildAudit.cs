/*
 * Checks each CreatePrefabRPC from a remote, non-host sender. A build through a view owned by
 * someone else is refused at once. Any other build is added to the sender's sixty-second window
 * and refused once the count passes the configured per-minute limit. Refusals go through the
 * suspicion report, which blocks only when the block setting is on.
 */
using System.Collections.Generic;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Detection
{
    /// <summary>building flood: placing buildables faster than anyone could by hand, or
    /// building with an item that belongs to someone else.</summary>
    public sealed class BuildAudit : IRpcAudit
    {
        /// <summary>
        /// Width of the sliding window in CountRecent; a build exactly sixty seconds old still
        /// counts, because only strictly older times are dropped.
        /// </summary>
        private const float WindowSeconds = 60f;

        private const string Tag = "spams buildables";

        private readonly SuspicionReport _report;
        private readonly DetectionSettings _detection;
        private readonly FloodSettings _flood;

        /// <summary>
        /// Actor number to the times of that sender's recent builds; a list is created on the first
        /// build and is never taken out of the dictionary.
        /// </summary>
        private readonly Dictionary<int, List<float>> _builds = new Dictionary<int, List<float>>();

        public BuildAudit(SuspicionReport report, DetectionSettings detection, FloodSettings flood)
        {
            _report = report;
            _detection = detection;
            _flood = flood;
        }

        public bool Watches(string method) => method == "CreatePrefabRPC";

        public bool Inspect(RpcCall call)
        {
            // With detection off, or from the local player, the host or an unknown sender, the
            // call passes unjudged and is not counted.
            if (!_detection.BuildSpam.Value || call.Sender == null || call.FromLocal || call.FromHost)
            {
                return true;
            }

            string what = call.View == null ? "something" : call.View.name;

            // nobody honest builds with an item that belongs to someone else
            if (call.Owner != null && !call.FromOwner)
            {
                return _report.Refuse(call.Sender, FindingCategory.Cheats,
                    Tag, $"built '{what}' with an item of {PlayerNames.Name(call.Owner)}",
                    _detection.BlockBuildSpam.Value);
            }

            // Includes this build, so a sender's first build in a quiet minute gives 1.
            int builtInAMinute = CountRecent(call.Sender.ActorNumber);

            // Example: with a limit of 30, the 30th build in a minute passes and the 31st is
            // refused, as is every later one until older times age out.
            if (builtInAMinute <= _flood.MaxBuildsPerMinute.Value)
            {
                return true;
            }

            return _report.Refuse(call.Sender, FindingCategory.Cheats,
                Tag, $"built {builtInAMinute} things in a minute ('{what}'), more than {_flood.MaxBuildsPerMinute.Value}",
                _detection.BlockBuildSpam.Value);
        }

        private int CountRecent(int actor)
        {
            // Creates the sender's list on first use.
            if (!_builds.TryGetValue(actor, out var times))
            {
                times = new List<float>();
                _builds[actor] = times;
            }
            float now = Time.time;
            // Adds the new time before pruning, so the returned count always includes the current
            // build.
            times.Add(now);
            times.RemoveAll(time => now - time > WindowSeconds);
            return times.Count;
        }
    }
}
