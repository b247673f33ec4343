/*
 * Watches dart impacts from other players and refuses those fired from an item that has gone past
 * its use count. Each remote impact is counted in the shared ledger before the decision. When the
 * dart hit a character, the refusal carries a recovery that guards that victim's status for 20 s.
 * VictimGuard files the finding and blocks according to the BlockHarmToOthers setting.
 */
using Photon.Pun;
using UnityEngine;
using PeakSentinel.Network;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Detection;
public sealed class ItemUseAudit : IRpcAudit
{
    private const string Tag = "uses items without end";
    private const float RestoreSeconds = 20f;

    private readonly VictimGuard _guard;
    private readonly DetectionSettings _detection;
    private readonly ItemUseLedger _ledger;
    private readonly StatusRestorer _restorer;

    public ItemUseAudit(VictimGuard guard, DetectionSettings detection, ItemUseLedger ledger, StatusRestorer restorer)
    {
        _restorer = restorer;
        _guard = guard;
        _detection = detection;
        _ledger = ledger;
    }

    public bool Watches(string method) => method == "RPC_DartImpact";

    public bool Inspect(RpcCall call)
    {
        // Local and senderless calls return before the ledger, so only remote impacts are counted.
        if (!_detection.HarmToOthers.Value || call.Sender == null || call.FromLocal) return true;
        Item weapon = call.Component<Item>();
        if (!_ledger.Overspent(weapon)) return true;
        PhotonView hitTarget = call.ViewAt(0);
        Character victim = hitTarget == null ? null : hitTarget.GetComponent<Character>();
        string action = $"fired '{weapon.GetItemName(null)}' more than its {weapon.totalUses} uses (endless uses cheat)";
        // A hit on no character carries no recovery.
        Recovery undo = victim == null ? null : new Recovery(
            $"undid its effect on {PlayerNames.Name(victim.photonView.Owner)} for {RestoreSeconds:F0} s",
            _ => _restorer.Guard(victim, RestoreSeconds), mirrorsOnMe: false);
        return _guard.Refuse(call.Sender, victim, FindingCategory.Cheats, Tag, action, _detection.BlockHarmToOthers.Value, undo);
    }
}
