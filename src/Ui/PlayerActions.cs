/*
 * Carries out the mute, trust, kick, ban and bring buttons for a player by delegating to the
 * shared protection services, and logs most of these actions to the suspicion report. Kick, ban
 * and bring run only when ConfirmClicks reports a confirmed click for that action and actor. Every
 * action except a mute with a null player ends by calling the changed callback. State folds the
 * confirm, mute and trust versions into one string, so a caller can tell when the labels need
 * rebuilding.
 */
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using Photon.Pun;

namespace PeakSentinel.Ui;
using Photon.Realtime;

/// <summary>The buttons a Sentinel can press for a player, and what pressing them does.</summary>
public sealed class PlayerActions
{
    private const string KickAction = "kick";
    private const string KickLabel = "Kick";
    private const string ConfirmKickLabel = "Confirm kick?";
    private const string BanAction = "ban";
    private const string BanLabel = "Ban";
    private const string ConfirmBanLabel = "Confirm ban?";
    private const string BringAction = "bring";
    private const string BringLabel = "Bring to me";
    private const string ConfirmBringLabel = "Confirm bring?";
    private const float BringLift = 1f;
    private const string MuteLabel = "Mute";
    private const string UnmuteLabel = "Unmute";
    private const string MutedBy = "by you";

    private readonly SuspicionReport _report;
    private readonly MuteList _mutes;
    private readonly BanGuard _banGuard;
    private readonly PlayerKicker _kicker;
    private readonly TrustList _trust;
    private readonly PlayerTeleporter _teleporter;
    /// <summary>
    /// Called after each action. PlayerListView passes its Refresh here, so the list or profile
    /// redraws at once.
    /// </summary>
    private readonly System.Action _changed;
    /// <summary>
    /// Holds confirm state per action and actor, and its LabelOf is given both the plain and the
    /// confirm label to choose from.
    /// </summary>
    private readonly ConfirmClicks _confirm = new();

    public PlayerActions(SuspicionReport report, MuteList mutes, BanGuard banGuard,
        PlayerKicker kicker, TrustList trust, PlayerTeleporter teleporter, System.Action changed)
    {
        _report = report;
        _mutes = mutes;
        _banGuard = banGuard;
        _kicker = kicker;
        _trust = trust;
        _teleporter = teleporter;
        _changed = changed;
    }

    /// <summary>
    /// Changes whenever any of the three versions does. PlayerListView puts it in its list
    /// signature because button labels are fixed when a row is built.
    /// </summary>
    public string State => $"{_confirm.Version}|{_mutes.Version}|{_trust.Version}";

    public bool IsMuted(Player player) => _mutes.IsMuted(player);

    public int DroppedFrom(Player player) => _mutes.DroppedFrom(player);

    public bool IsTrusted(Player player) => _trust.Trusts(player);

    public string MuteLabelOf(Player player) => _mutes.IsMuted(player) ? UnmuteLabel : MuteLabel;

    public string KickLabelOf(int actor) => _confirm.LabelOf(KickAction, actor, KickLabel, ConfirmKickLabel);

    public string BanLabelOf(int actor) => _confirm.LabelOf(BanAction, actor, BanLabel, ConfirmBanLabel);

    public string BringLabelOf(int actor) => _confirm.LabelOf(BringAction, actor, BringLabel, ConfirmBringLabel);

    public void SwitchMute(Player player)
    {
        if (player == null) return;
        if (_mutes.IsMuted(player))
        {
            _mutes.Unmute(player);
            _report.LogAction(player, "unmuted");
        }
        else
        {
            _mutes.Mute(player, MutedBy);
            _report.LogAction(player, "muted: everything they send is ignored on your side");
        }
        _changed();
    }

    public void Trust(Player player)
    {
        _trust.Trust(player);
        _report.LogAction(player, "trusted: Sentinel does not block, undo or kick anything they do");
        _changed();
    }

    public void Distrust(Player player)
    {
        _trust.Distrust(player);
        _report.LogAction(player, "no longer trusted");
        _changed();
    }

    public void Kick(Player player)
    {
        // When Confirm returns false nothing is done, but _changed still runs, so the list
        // rebuilds and the button can show the label ConfirmClicks now reports.
        if (player != null && _confirm.Confirm(KickAction, player.ActorNumber))
        {
            _kicker.Kick(player);
            _report.LogAction(player, "kicked with the Kick button");
        }
        _changed();
    }

    public void Ban(Player player)
    {
        if (player != null && _confirm.Confirm(BanAction, player.ActorNumber))
        {
            _banGuard.Ban(player);
        }
        _changed();
    }

    public void Bring(Player player)
    {
        if (player != null && _confirm.Confirm(BringAction, player.ActorNumber))
        {
            _teleporter.BringToMe(player, BringLift);
        }
        _changed();
    }

    /// <summary>Somebody may have left between the click and the answer.</summary>
    public Player Find(int actor) => PhotonNetwork.CurrentRoom?.GetPlayer(actor);
}
