/*
 * Watches three RPC methods. Consume and SendFeedDataRPC record the latest meal per actor number.
 * SyncAfflictionsRPC sent by a remote owner for one of four watched effects starts a check.
 * Shellshocked is settled at once on the shield alone. Cold is settled at once by a nearby lit
 * campfire or a recent spawn, and otherwise goes on like the rest. The rest look for an item in
 * hand or nearby, or else wait two seconds in a pending list. Update then settles each pending
 * effect: a refused self-give within a minute is flagged, and otherwise sources are tried in turn.
 * Initialize must run before any RPC arrives.
 */
using System;
using System.Collections.Generic;
using Peak;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using PeakSentinel.Compat;
using PeakSentinel.Game;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using UnityEngine;

namespace PeakSentinel.Detection;

/// <summary>
/// Effects a remote player's own client syncs for them are checked for a source:
/// something eaten or fed, an item in hand or nearby, an area effect, a lit
/// campfire, a golden Bing Bong in hand, a fresh join or the ascent. Effects
/// without one are reported.
/// </summary>
public sealed class EffectAudit : MonoBehaviour, IRpcAudit
{
    /// <summary>
    /// The window applies on both sides of the meal, because ConsumedSource compares absolute
    /// differences.
    /// </summary>
    const float ConsumeSeconds = 5f;
    /// <summary>
    /// Pending effects wait at least this long, so a meal or feed RPC that arrives just after the
    /// effect sync can still be matched.
    /// </summary>
    const float GraceSeconds = 2f;
    const string Tag = "fakes protection or stamina effects";
    const string UnknownItem = "unknown item";

    const string ShieldSource = "golden Bing Bong in hand";
    const string CampfireSource = "lit campfire nearby";

    /// <summary>
    /// For example, a campfire with a morale radius of 10 reaches 15 units, which is 225 in squared
    /// form.
    /// </summary>
    const float CampfireReachScale = 1.5f;

    const float GivenItemSeconds = 60f;

    const float ItemReach = 4f;

    /// <summary>
    /// Passed to the ascent check only as a yes-or-no answer about whether the character spawned
    /// this recently.
    /// </summary>
    const float LateJoinSeconds = 60f;

    const float JoinSyncSeconds = 30f;

    const string JoinSource = "just joined, body still syncing on your side";

    /// <summary>
    /// Effect types outside this set are never checked.
    /// </summary>
    private static readonly HashSet<Affliction.AfflictionType> Watched = new()
    {
        Affliction.AfflictionType.InfiniteStamina,
        Affliction.AfflictionType.Shellshocked,
        Affliction.AfflictionType.InfectionRecovery,
        Affliction.AfflictionType.Cold,
    };

    private SuspicionReport _report;
    private DebugTrace _trace;
    private DetectionSettings _detection;
    private ItemRpcAudit _items;
    private AreaEffects _areas;
    private ItemLocator _locator;
    private TrueAscentState _ascent;
    private SpawnClock _spawns;

    public void Initialize(SuspicionReport report, DebugTrace trace, DetectionSettings detection,
        ItemRpcAudit items, AreaEffects areas, ItemLocator locator, TrueAscentState ascent, SpawnClock spawns)
    {
        _ascent = ascent;
        _spawns = spawns;
        _locator = locator;
        _areas = areas;
        _items = items;
        _report = report;
        _trace = trace;
        _detection = detection;
    }

    /// <summary>
    /// At is the time of the meal. For a feed it is shifted by the feed's life value.
    /// </summary>
    private readonly Dictionary<int, (float At, string Description)> _consumed = new();
    private readonly List<(Photon.Realtime.Player Player, Affliction.AfflictionType Effect, float At)> _pending = new();

    private void Update()
    {
        // Iterating backwards keeps RemoveAt from skipping the entry that follows.
        for (var i = _pending.Count - 1; i >= 0; i--)
        {
            var (sender, effect, at) = _pending[i];
            if (Time.time - at < GraceSeconds) continue;

            _pending.RemoveAt(i);

            // Sources are tried in order: meal, item, area, then ascent. The first non-null result
            // is used. The meal check is measured from the time the effect was queued, not the
            // time it is settled.
            if (_items.RefusedGiveWithin(sender, GivenItemSeconds)) SettleGiven(sender, effect);
            else Settle(sender, effect, ConsumedSource(sender, at) ?? ItemSource(sender, effect) ?? _areas.SourceNear(PlayerHandler.GetPlayerCharacter(sender)) ?? AscentSource(sender, effect));
        }
    }

    public bool Watches(string method) => method == "Consume" || method == "SendFeedDataRPC" || method == "SyncAfflictionsRPC";

    public bool Inspect(RpcCall call)
    {
        // Meals and feeds are recorded even when sourceless-effect detection is off.
        if (call.Method == "Consume") NoteConsume(call);
        else if (call.Method == "SendFeedDataRPC") NoteFeed(call);
        else if (_detection.SourcelessEffects.Value && call.FromOwner && !call.FromLocal && call.Argument(1) is int raw && Watched.Contains((Affliction.AfflictionType)raw))
            Check(call, (Affliction.AfflictionType)raw);

        // Every call returns true.
        return true;
    }

    private void NoteConsume(RpcCall call)
    {
        var consumerView = call.ViewAt(0);
        if (consumerView == null || consumerView.Owner == null) return;

        var item = call.Component<Item>();
        // The eater is taken to be the owner of the consumer's view, keyed by actor number. A
        // later meal replaces the earlier one.
        _consumed[consumerView.Owner.ActorNumber] = (Time.time, $"ate '{(item == null ? UnknownItem : item.GetItemName())}'");
    }

    private void NoteFeed(RpcCall call)
    {
        if (call.Argument(1) is not int receiverViewId || call.Argument(2) is not int itemId) return;

        var receiverView = PhotonView.Find(receiverViewId);
        if (receiverView == null || receiverView.Owner == null) return;

        // A missing or non-float fourth argument counts as 0. For example, a feed at 100 s with 2
        // stores 102, and an effect at 106 s is then 4 s away, inside the window.
        var lifeMod = call.Argument(3) is float life ? life : 0f;
        // The item ID is cast to ushort for the lookup. An unknown ID gives the placeholder name.
        var name = ItemDatabase.Instance.itemLookup.TryGetValue((ushort)itemId, out var item) ? item.GetItemName() : UnknownItem;
        _consumed[receiverView.Owner.ActorNumber] = (Time.time + lifeMod, $"was fed '{name}' by {PlayerNames.Name(call.Sender)}");
    }

    private void Check(RpcCall call, Affliction.AfflictionType effect)
    {
        // Shellshocked never reaches the item check or the pending list: the shield in hand is its
        // only accepted source.
        if (effect == Affliction.AfflictionType.Shellshocked)
        {
            var character = call.Component<Character>();
            Settle(call.Sender, effect, character != null && HoldsShieldItem(character) ? ShieldSource : null);
            return;
        }

        if (effect == Affliction.AfflictionType.Cold)
        {
            var character = call.Component<Character>();
            if (character != null && NearLitCampfire(character))
            {
                Settle(call.Sender, effect, CampfireSource);
                return;
            }

            // A cold effect with neither campfire nor recent spawn falls through to the item
            // check.
            if (character != null && _spawns.SpawnedWithin(character, JoinSyncSeconds))
            {
                Settle(call.Sender, effect, JoinSource);
                return;
            }
        }

        // A found item settles the effect at once. Otherwise it waits in the pending list for
        // later RPCs to supply a source.
        var item = ItemSource(call.Sender, effect);
        if (item != null) Settle(call.Sender, effect, item);
        else _pending.Add((call.Sender, effect, Time.time));
    }

    private string ItemSource(Photon.Realtime.Player player, Affliction.AfflictionType effect)
    {
        var character = PlayerHandler.GetPlayerCharacter(player);
        if (character == null) return null;

        var held = character.data.currentItem;
        if (held != null && Gives(held, effect)) return $"used '{held.GetItemName()}' in hand";

        // The locator returns the first item within 4 units that passes Gives, or null.
        var nearby = _locator.ItemNear(character.Center, ItemReach, candidate => Gives(candidate, effect));
        if (nearby != null) return $"used '{nearby.GetItemName()}' and put it down";

        return null;
    }

    private bool Gives(Item item, Affliction.AfflictionType effect)
    {
        // Healing gems and infinite-stamina actions count only for their own effect. Otherwise the
        // primary and extra afflictions of each apply-affliction action are compared with the
        // effect.
        if (effect == Affliction.AfflictionType.InfectionRecovery && item.TryGetComponent<Action_HealingGem>(out _)) return true;
        if (effect == Affliction.AfflictionType.InfiniteStamina && item.TryGetComponent<Action_ApplyInfiniteStamina>(out _)) return true;

        foreach (var action in item.GetComponents<Action_ApplyAffliction>())
        {
            if (action.affliction != null && action.affliction.GetAfflictionType() == effect) return true;
            if (action.extraAfflictions != null && Array.Exists(action.extraAfflictions, extra => extra != null && extra.GetAfflictionType() == effect)) return true;
        }

        return false;
    }

    private string AscentSource(Photon.Realtime.Player player, Affliction.AfflictionType effect)
    {
        var character = PlayerHandler.GetPlayerCharacter(player);
        return character == null ? null : _ascent.EffectCause(character, effect, _spawns.SpawnedWithin(character, LateJoinSeconds));
    }

    private void Settle(Photon.Realtime.Player player, Affliction.AfflictionType effect, string source)
    {
        _trace.Effect(player, $"got {effect}, source: {source ?? "none"}");
        // An effect with a source is only traced. Reporting happens only when no source is found.
        if (source != null) return;

        _report.Tag(player, Tag);
        _report.Suspect(player, FindingCategory.Cheats, $"got {effect} with no source (nothing eaten, no campfire, amulet or area item nearby, no golden Bing Bong in hand)", false);
    }

    private void SettleGiven(Photon.Realtime.Player player, Affliction.AfflictionType effect)
    {
        _trace.Effect(player, $"got {effect} right after giving themselves items");
        _report.Tag(player, Tag);
        _report.Flag(player, FindingCategory.Cheats, $"got {effect} from an item they gave themselves (the host refused it, but it still works on their own side)", false);
    }

    private string ConsumedSource(Photon.Realtime.Player player, float effectTime)
    {
        // For example, a meal at 100 s matches an effect at 104.2 s ("ate 'X' 4.2 s before"), but
        // an effect at 106 s is 6 s away and returns null.
        if (!_consumed.TryGetValue(player.ActorNumber, out var eaten) || Mathf.Abs(effectTime - eaten.At) > ConsumeSeconds) return null;

        return $"{eaten.Description} {Mathf.Abs(effectTime - eaten.At):F1} s before";
    }

    private bool NearLitCampfire(Character character)
    {
        foreach (var campfire in GameInternals.Campfires())
        {
            // Unlit or destroyed campfires are skipped.
            if (campfire == null || !campfire.Lit) continue;

            var reach = campfire.moraleBoostRadius * CampfireReachScale;
            if ((character.Center - campfire.transform.position).sqrMagnitude <= reach * reach) return true;
        }

        return false;
    }

    private bool HoldsShieldItem(Character character)
    {
        var held = character.data.currentItem;
        return held != null && held.TryGetComponent<BingBongShieldWhileHolding>(out _);
    }
}
