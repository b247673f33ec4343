using System.Collections.Generic;
using PeakSentinel.Network;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

namespace PeakSentinel.Protection;

/// <summary>
/// Puts other players right on this client. A remote body that goes its own way here (a known PEAK
/// desync after joining) is snapped back to where its owner's own sync data says it is, locally.
/// The Resync buttons replay a player's last state from the ledger, or send our own state again.
/// </summary>
public sealed class DesyncFixer : MonoBehaviour
{
    /// <summary>
    /// Farther than this from where its owner puts it, a body is not lagging behind but has gone
    /// its own way here. HorizontalSpeed takes the same 20 m step for a teleport.
    /// </summary>
    private const float DesyncReach = 20f;

    private const string Everyone = "everyone";

    private readonly HashSet<int> _snapped = new HashSet<int>();
    private readonly Dictionary<int, CharacterSyncData> _judged = new Dictionary<int, CharacterSyncData>();
    private SuspicionReport _report;
    private OtherSettings _other;
    private StateLedger _ledger;
    private CarryReset _carries;
    private SelfResync _selfResync;

    public void Initialize(SuspicionReport report, OtherSettings other, StateLedger ledger, CarryReset carries, SelfResync selfResync)
    {
        _report = report;
        _other = other;
        _ledger = ledger;
        _carries = carries;
        _selfResync = selfResync;
    }

    /// <summary>Our own row's Resync: our states go out to everyone again, at once.</summary>
    public void ResyncMe()
    {
        // SelfResync sends nothing without a local character or outside a room, so nothing is
        // logged then either.
        if (Character.localCharacter == null || !PhotonNetwork.InRoom)
        {
            return;
        }

        _selfResync.Push();
        _report.LogAction(PhotonNetwork.LocalPlayer, "resynced you for everyone: your own state was sent to the others again");
    }

    /// <summary>Another row's Resync: that player's last state is applied here again.</summary>
    public void Resync(Photon.Realtime.Player player)
    {
        // The player may have left between the click and now.
        if (player == null || !PhotonNetwork.InRoom)
        {
            return;
        }

        int replayed = _ledger.Reapply(player);
        string snapped = SnapBack(PlayerHandler.GetPlayerCharacter(player));
        _report.LogAction(player, $"resynced on your side: {replayed} state RPCs replayed" + (snapped == null ? string.Empty : ", " + snapped));
    }

    /// <summary>Resync all: every other player's Resync, logged as one action.</summary>
    public void ResyncAll()
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }

        int players = 0;
        int replayed = 0;
        int snapped = 0;
        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
        {
            if (player.IsLocal)
            {
                continue;
            }

            players++;
            replayed += _ledger.Reapply(player);
            if (SnapBack(PlayerHandler.GetPlayerCharacter(player)) != null)
            {
                snapped++;
            }
        }

        _report.LogAction(Everyone, $"resynced {players} players on your side: {replayed} state RPCs replayed, {snapped} bodies snapped back to where they really are");
    }

    /// <summary>
    /// FixDesyncedPlayers. Every frame, so a body that flies around is back before it knocks anyone
    /// away. Every snap is done; only the first of a stretch is reported. A body is judged only when
    /// its owner's sync data is new: a warp that ran here (a bring, a flight snap-back) moves it
    /// before their own client has answered it.
    /// </summary>
    private void Update()
    {
        if (!PhotonNetwork.InRoom)
        {
            // Actor numbers belong to one room.
            _snapped.Clear();
            _judged.Clear();
            return;
        }

        if (!_other.FixDesyncedPlayers.Value)
        {
            return;
        }

        foreach (Character character in Character.AllCharacters)
        {
            if (character == null || character.IsLocal || character.isBot || character.photonView.Owner == null)
            {
                continue;
            }

            Photon.Realtime.Player owner = character.photonView.Owner;
            if (!character.TryGetComponent(out CharacterSyncer syncer) || !syncer.RemoteValue.IsSome
                || _judged.TryGetValue(owner.ActorNumber, out CharacterSyncData judged) && judged.Equals(syncer.RemoteValue.Value))
            {
                continue;
            }

            _judged[owner.ActorNumber] = syncer.RemoteValue.Value;
            string snapped = SnapBack(character);
            if (snapped == null)
            {
                _snapped.Remove(owner.ActorNumber);
            }
            else if (_snapped.Add(owner.ActorNumber))
            {
                _report.Announce(owner, FindingCategory.Other, "body went crazy on your side only (desync): " + snapped + ", on your side", FeedTone.Good);
            }
        }
    }

    /// <summary>
    /// Moves a remote body that is far from where its player really is back there, through the
    /// game's own warp called here only, and drops a carry that no longer holds. Returns what was
    /// done, or null when the body is where it belongs or where that is is not known.
    /// </summary>
    private string SnapBack(Character character)
    {
        // A dead player is somewhere else as a ghost, so their body has no place to go back to.
        if (character == null || character.IsLocal || character.data.dead || !ReallyAt(character, out Vector3 real))
        {
            return null;
        }

        float off = (character.Center - real).magnitude;
        if (off <= DesyncReach)
        {
            return null;
        }

        // The same warp FlightAudit's snap-back sends, but a direct call: nothing is sent.
        character.WarpPlayerRPC(real, true);
        Character carrier = character.data.carrier;
        bool dropped = carrier != null && ReallyAt(carrier, out Vector3 carrierAt) && _carries.Release(character, real, carrierAt);
        return $"snapped back {off:F0} m to where they really are" + (dropped ? $", off the back of {PlayerNames.Name(carrier.photonView.Owner)}" : string.Empty);
    }

    /// <summary>
    /// Where a player really is: our own body for us, and for anyone else the hip position of the
    /// last sync data their own client sent (what CharacterSyncer reads, see NetworkPatches).
    /// </summary>
    private static bool ReallyAt(Character character, out Vector3 position)
    {
        position = character.Center;
        if (character.IsLocal)
        {
            return true;
        }

        if (!character.TryGetComponent(out CharacterSyncer syncer) || !syncer.RemoteValue.IsSome)
        {
            return false;
        }

        CharacterSyncData data = syncer.RemoteValue.Value;
        position = new Vector3(data.hipLocation.x, data.hipLocation.y, data.hipLocation.z);
        return true;
    }
}
