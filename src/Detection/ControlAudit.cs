/*
 * Flags RPCs that act on a character when the sender is not the owner of that character's view,
 * not the host and not this client. It runs only while forced-action detection is on. Each watched
 * method maps to a verb phrase that completes the message "made <owner> …". The victim guard
 * decides the result, with blocking taken from the block setting. For the status-apply RPC the
 * message also lists the nonzero statuses that were sent.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Detection;

/// <summary>
/// RPCs that act on a player's own character, sent by a client that is neither
/// that character's owner nor the host.
/// </summary>
public sealed class ControlAudit : IRpcAudit
{
    /// <summary>
    /// Watches uses these keys and Inspect indexes the map with call.Method. Adding an entry
    /// therefore both watches the method and supplies its wording.
    /// </summary>
    private static readonly Dictionary<string, string> Actions = new()
    {
        { "JumpRpc", "jump" },
        { "StopClimbingRpc", "let go of the wall" },
        { "StopRopeClimbingRpc", "let go of the rope" },
        { "DropItemFromSlotRPC", "drop an item" },
        { "RPCA_PlayRemove", "emote" },
        { "CharacterDied", "look dead" },
        { "CharacterPassedOut", "look passed out" },
        { "SyncStatusesRPC", "show fake statuses" },
        { "SyncAfflictionsRPC", "show fake effects" },
        { "SyncThornsRPC_Remote", "show fake thorns" },
        { "RPC_ApplyStatusesFromFloatArray", "get statuses" },
        { "RPCA_UnPassOut", "wake up" },
        { "StopVineClimbingRpc", "let go of the vine" },
        { "RPCA_SetCrouch", "crouch" },
        { "RPCA_ClimbJump", "jump off the wall" },
        { "RPCA_Stick", "get stuck" },
        { "RPCA_ClearStickData", "come unstuck" },
        { "RPCA_ClearJoint", "come unstuck" },
        { "DestroyHeldItemRpc", "lose the item in hand" },
        { "DropItemRpc", "throw an item" },
    };

    private readonly VictimGuard _guard;
    private readonly DetectionSettings _detection;

    public ControlAudit(VictimGuard guard, DetectionSettings detection)
    {
        _guard = guard;
        _detection = detection;
    }

    public bool Watches(string method) => Actions.ContainsKey(method);

    public bool Inspect(RpcCall call)
    {
        if (!_detection.ForcedActions.Value) return true;
        // A call with no owner cannot name a victim, so it returns true without being checked.
        if (call.Sender == null || call.Owner == null || call.FromOwner || call.FromHost || call.FromLocal) return true;

        // The character component is passed to Refuse as found, which may be null.
        return _guard.Refuse(call.Sender, call.Component<Character>(), FindingCategory.Cheats,
            Tag, $"made {PlayerNames.Name(call.Owner)} {Actions[call.Method]}{StatusesOf(call)}", _detection.BlockForcedActions.Value);
    }

    private string StatusesOf(RpcCall call)
    {
        // Any other method, or a first argument that is not a float array, adds nothing to the
        // message.
        if (call.Method != "RPC_ApplyStatusesFromFloatArray" || call.Argument(0) is not float[] raw) return string.Empty;

        // Each array index is cast to the status enum. For example, [0, 0.25, 0, -0.1] yields the
        // member for 1 with "+25%" and the member for 3 with "-10%". Zero entries are dropped.
        var nonzero = raw.Select((amount, index) => (amount, index)).Where(status => status.amount != 0f)
            .Select(status => $"{(CharacterAfflictions.STATUSTYPE)status.index} {status.amount * 100f:+0;-0}%");

        // If every amount is zero the list is empty, and only the colon and the note remain.
        return $": {string.Join(", ", nonzero)} (a host-only command, the game ignores it from anyone else)";
    }

    private const string Tag = "controls other players";
}
