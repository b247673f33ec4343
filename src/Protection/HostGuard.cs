using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Protection;

/// <summary>
/// Watches who is host. Photon lets any player make themselves host, so a master client that
/// changes while the old one is still in the room was taken. Every Sentinel client reports the
/// take; the host it was taken from takes it back and can kick the taker.
/// </summary>
public sealed class HostGuard : MonoBehaviour
{
    private const string ThiefTag = "takes the host";

    private SuspicionReport _report;
    private OtherSettings _other;
    private PlayerKicker _kicker;
    private string _room;
    // Actor numbers; 0 matches no Photon actor.
    private int _master;
    private int _takenFrom;
    private int _toKick;

    public void Initialize(SuspicionReport report, OtherSettings other, PlayerKicker kicker)
    {
        _report = report;
        _other = other;
        _kicker = kicker;
    }

    /// <summary>
    /// Every frame rather than once a second like BanGuard: the host is to be taken back at once,
    /// and the check is one comparison.
    /// </summary>
    private void Update()
    {
        if (!PhotonNetwork.InRoom)
        {
            _room = null;
            return;
        }

        // The host found on entering a room is where the watch starts, so joining reports nothing.
        if (PhotonNetwork.CurrentRoom.Name != _room)
        {
            _room = PhotonNetwork.CurrentRoom.Name;
            _master = ActorOf(PhotonNetwork.MasterClient);
            _takenFrom = 0;
            _toKick = 0;
            return;
        }

        KickThief();
        Photon.Realtime.Player master = PhotonNetwork.MasterClient;
        if (master == null || master.ActorNumber == _master)
        {
            return;
        }

        Photon.Realtime.Player previous = PhotonNetwork.CurrentRoom.GetPlayer(_master);
        _master = master.ActorNumber;
        // A host who left hands the room on as Photon does. Only a host who is still here was
        // taken from. Our own move back is no take either.
        if (previous == null || master.IsLocal)
        {
            return;
        }

        // The player it was taken from taking it back is a take back, not a new take.
        if (master.ActorNumber == _takenFrom)
        {
            _takenFrom = 0;
            return;
        }

        _takenFrom = previous.ActorNumber;
        Taken(master, previous);
    }

    private void Taken(Photon.Realtime.Player thief, Photon.Realtime.Player from)
    {
        // A trusted player's take is only reported: Sentinel undoes and kicks nothing they do.
        // KickHostThieves needs ReclaimHost, so it is read only once the host is taken back.
        if (!from.IsLocal || !_other.ReclaimHost.Value || _report.Spares(thief))
        {
            _report.Refuse(thief, FindingCategory.Other, ThiefTag, $"made themselves host, taking it from {(from.IsLocal ? "you" : PlayerNames.Name(from))}", false);
            return;
        }

        // Photon checks the current host on the server, so this asks for the host back from the
        // thief.
        if (!PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer))
        {
            _report.Refuse(thief, FindingCategory.Other, ThiefTag, "made themselves host, taking it from you (the host could not be taken back)", false);
            return;
        }

        _report.Recover(thief, FindingCategory.Other, ThiefTag, "made themselves host, taking it from you: you took the host back");
        if (_other.KickHostThieves.Value)
        {
            _toKick = thief.ActorNumber;
            KickThief();
        }
    }

    /// <summary>
    /// The kick goes out once we are host again, which may be a moment after the request. A thief
    /// who left meanwhile is not kicked.
    /// </summary>
    private void KickThief()
    {
        if (_toKick == 0 || !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        Photon.Realtime.Player thief = PhotonNetwork.CurrentRoom.GetPlayer(_toKick);
        _toKick = 0;
        // Skipped while a kick is under way, so one removal is reported and sent once.
        if (thief == null || _kicker.IsKicking(thief))
        {
            return;
        }

        _report.Kick(thief, FindingCategory.Other, ThiefTag, "made themselves host");
        _kicker.Kick(thief);
    }

    private static int ActorOf(Photon.Realtime.Player player) => player == null ? 0 : player.ActorNumber;
}
