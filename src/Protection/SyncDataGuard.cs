/*
 * Checks the payloads of the eight sync calls that Watches names, acting as an RPC audit. Inspect
 * skips local or senderless calls, then BrokenPart finds the payload's argument through
 * DataIndexOf, deserializes it with the game's own serializer, and lets Fits check its shape. A
 * mismatch, a missing payload or a throw becomes the label PartOf gives the method. That label
 * goes into the report line, and Inspect returns whatever the report's Block returns.
 */
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using UnityEngine;

namespace PeakSentinel.Protection
{
    /// <summary>
    /// Rejects sync payloads that do not deserialize into what the game expects (missing lists, or a status or
    /// inventory array shorter than the character's): the game would throw errors on them. Applied to every
    /// sender except the local player, the host included.
    /// </summary>
    public sealed class SyncDataGuard : IRpcAudit
    {
        /// <summary>
        /// The tag the report attaches to the sender whenever one of these payloads is blocked.
        /// </summary>
        private const string Tag = "sends broken data (crash attempt)";

        // What the broken part is called in the report line.
        private const string Thorns = "thorn";

        private const string Statuses = "status";

        private const string Afflictions = "effect";

        private const string Inventory = "inventory";

        private const string RunSettings = "run settings";

        private const string FakeItems = "map item";

        /// <summary>Where the begin-island-load call carries its settings payload.</summary>
        private const int IslandSettingsIndex = 2;

        /// <summary>Where the island-load-master call carries its settings payload.</summary>
        private const int AskedSettingsIndex = 1;

        private readonly SuspicionReport _report;

        public SyncDataGuard(SuspicionReport report)
        {
            _report = report;
        }

        /// <summary>
        /// Any name added here also needs a case in Fits, PartOf and DataIndexOf, because each of
        /// them falls back to the inventory handling for unknown names.
        /// </summary>
        public bool Watches(string method)
        {
            return method == nameof(Character.SyncThornsRPC_Remote)
                   || method == nameof(Character.SyncStatusesRPC)
                   || method == nameof(Character.SyncAfflictionsRPC)
                   || method == nameof(Character.SyncInventoryRPC)
                   || method == nameof(Character.RPC_SyncRunSettings)
                   || method == nameof(SpawnableVillageSettings.BeginIslandLoadRPC)
                   || method == nameof(SpawnableVillageSettings.LoadIslandMaster)
                   || method == nameof(FakeItemManager.RPC_SyncFakeItems);
        }

        public bool Inspect(RpcCall call)
        {
            // Calls from the local player, or with no known sender, are never inspected.
            if (call.Sender == null || call.FromLocal)
            {
                return true;
            }

            string part = BrokenPart(call);
            // Null means the payload deserialized and matched what the game expects.
            if (part == null)
            {
                return true;
            }

            // Run settings and map items belong to no single player.
            string who = part is RunSettings or FakeItems ? string.Empty : " for " + PlayerNames.Name(call.Owner);
            // Run settings and map items get an empty owner phrase, so their line ends right after
            // "data".
            return _report.Block(call.Sender, FindingCategory.Cheats, Tag,
                "sent broken " + part + " data" + who + " (it would throw errors or crash the game), always blocked");
        }

        /// <summary>The part a payload broke, or null when everything fits.</summary>
        private string BrokenPart(RpcCall call)
        {
            // The label is looked up first so that both failure paths below can return it.
            string part = PartOf(call.Method);
            // A payload argument that is absent or is not a byte array counts as broken, without
            // any attempt to deserialize it.
            if (!(call.Argument(DataIndexOf(call.Method)) is byte[] data))
            {
                return part;
            }

            // Any exception thrown while deserializing counts as broken rather than escaping to
            // the caller.
            try
            {
                return Fits(call, data) ? null : part;
            }
            catch (System.Exception)
            {
                // The game would throw while deserializing too.
                return part;
            }
        }

        private bool Fits(RpcCall call, byte[] data)
        {
            switch (call.Method)
            {
                case nameof(Character.SyncThornsRPC_Remote):
                {
                    return Zorro.Core.Serizalization.IBinarySerializable.GetFromManagedArray<ThornSyncData>(data)
                               .stuckThornIndices != null;
                }
                case nameof(Character.SyncStatusesRPC):
                {
                    Character victim = call.Component<Character>();
                    // The status count must match exactly: if the character holds 10 statuses, a
                    // payload with 9 or 11 is reported. Without a Character component on the
                    // target, the call passes.
                    return victim == null || Zorro.Core.Serizalization.IBinarySerializable.GetFromManagedArray<StatusSyncData>(data)
                        .statusList.Count == victim.refs.afflictions.currentStatuses.Length;
                }
                case nameof(Character.SyncAfflictionsRPC):
                {
                    return Zorro.Core.Serizalization.IBinarySerializable.GetFromManagedArray<AfflictionSyncData>(data)
                               .afflictions != null;
                }
                case nameof(SpawnableVillageSettings.BeginIslandLoadRPC):
                case nameof(Character.RPC_SyncRunSettings):
                case nameof(SpawnableVillageSettings.LoadIslandMaster):
                {
                    // The three run-settings calls share this payload type and differ only in
                    // which argument carries it.
                    return Zorro.Core.Serizalization.IBinarySerializable.GetFromManagedArray<RunSettingSyncData>(data).settingValues != null;
                }
                case nameof(FakeItemManager.RPC_SyncFakeItems):
                {
                    // Only the list of hidden items is checked; the rest of the payload is not
                    // inspected.
                    return Zorro.Core.Serizalization.IBinarySerializable.GetFromManagedArray<FakeItemManager.FakeItemData>(data).hiddenItems != null;
                }
                default:
                {
                    // The game sizes its inventory array with the player's own slot count.
                    Player victim = call.Component<Player>();
                    // A longer slot array passes; only a shorter one is reported. With 3 item
                    // slots, a payload of 2 slots fails and one of 4 passes. Without a Player
                    // component, the call passes.
                    return victim == null || Zorro.Core.Serizalization.IBinarySerializable.GetFromManagedArray<InventorySyncData>(data)
                               .slots.Length >= victim.itemSlots.Length;
                }
            }
        }

        /// <summary>The argument index the payload travels at.</summary>
        private int DataIndexOf(string method)
        {
            // BeginIslandLoadRPC reads its payload from argument 2, LoadIslandMaster from argument
            // 1, and every other method from argument 0.
            return method switch
            {
                nameof(SpawnableVillageSettings.BeginIslandLoadRPC) => IslandSettingsIndex,
                nameof(SpawnableVillageSettings.LoadIslandMaster) => AskedSettingsIndex,
                _ => 0,
            };
        }

        private string PartOf(string method)
        {
            // Given the names Watches accepts, only SyncInventoryRPC reaches the default arm.
            return method switch
            {
                nameof(Character.SyncThornsRPC_Remote) => Thorns,
                nameof(Character.SyncStatusesRPC) => Statuses,
                nameof(Character.SyncAfflictionsRPC) => Afflictions,
                nameof(SpawnableVillageSettings.BeginIslandLoadRPC)
                    or nameof(Character.RPC_SyncRunSettings)
                    or nameof(SpawnableVillageSettings.LoadIslandMaster) => RunSettings,
                nameof(FakeItemManager.RPC_SyncFakeItems) => FakeItems,
                _ => Inventory,
            };
        }
    }
}
