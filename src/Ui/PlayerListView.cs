/*
 * Builds the room's player list: one clickable row per player with avatar, name, standing face,
 * problems, platform, ping, life state and moderation buttons. Above the list sits a Resync all
 * button, and a profile view replaces the list when a row is clicked. Refresh rebuilds the rows
 * only when ListSignature changes and otherwise just rewrites the texts held in PlayerRow. Because
 * of that, everything fixed at build time, from button labels to icons, has to feed the signature.
 * Actions call back into Refresh, and closing the profile forces a rebuild.
 */
using System.Collections.Generic;
using System.Text;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using Photon.Pun;
using Portningsbolaget.Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui;
using Photon.Realtime;

/// <summary>Everybody in the room and what each of them just did.</summary>
public sealed class PlayerListView
{
    private const float NameSize = 22f;
    private const float LineSize = 19f;
    private const float ButtonSize = 19f;
    private const float ButtonWidth = 160f;
    private const float AvatarSize = 56f;
    private const float FaceSize = 24f;
    private const float PingSize = 16f;
    private const int GoodPing = 150;
    private const int BadPing = 300;
    private const string NoIssues = "no issues";
    private const string YouLabel = " (you)";
    private const string HostLabel = " [host]";
    private const string NotInRoom = "not in a room";
    private const string PingFormat = "ping {0} ms";
    private const string NoPing = "ping —";
    private const string ResyncLabel = "Resync";
    private const float ResyncWidth = 120f;
    private const string MutedNote = "   · muted";
    private const string ResyncAllLabel = "Resync all";
    private const float ResyncAllWidth = 160f;
    private const string TrustedNote = "   · trusted";

    private readonly UiFactory _ui;
    private readonly WindowServices _services;
    private readonly PlayerActions _actions;
    private readonly PlayerLooks _looks;
    private readonly PlayerProfileView _profile;
    private readonly GameObject _list;
    private readonly RectTransform _rows;
    /// <summary>
    /// Signature of the rows as currently built. Setting it to null forces the next RefreshList to
    /// rebuild.
    /// </summary>
    private string _shownSignature;
    /// <summary>
    /// Reused on each refresh, so no new builder is needed.
    /// </summary>
    private readonly StringBuilder _signature = new();
    /// <summary>
    /// Per-actor text and face elements that ShowRows rewrites in place. They are cleared on every
    /// rebuild.
    /// </summary>
    private readonly Dictionary<int, PlayerRow> _rowViews = new();

    public PlayerListView(UiFactory ui, Transform parent, FeedFilter filter, WindowServices services,
        AvatarCache avatars, System.Action<FindingLog.Finding> fix)
    {
        _ui = ui;
        _services = services;
        // Refresh is passed as the changed callback, so every button press redraws the list or the
        // open profile.
        _actions = new PlayerActions(services.Report, services.Mutes, services.BanGuard, services.Kicker,
            services.Report.Trust, services.Teleporter, Refresh);
        _looks = new PlayerLooks(avatars);

        RectTransform action = ui.Row(parent, 8);
        ui.Spacer(action);
        ui.Button(action, ResyncAllLabel, ResyncAllWidth, ButtonSize, () => services.Desync.ResyncAll());

        (ScrollRect scroll, RectTransform content) = ui.Scroll(parent, 8);
        _list = scroll.gameObject;
        _rows = content;

        _profile = new PlayerProfileView(ui, parent, services.Findings, filter, _actions, _looks,
            new VoiceLevels(), fix, CloseProfile);
    }

    public void Refresh()
    {
        // Actor 0 stands for no profile open. While a profile is open the list isn't updated,
        // which is why CloseProfile forces a rebuild.
        if (_profile.Actor != 0)
        {
            _profile.Refresh();
        }
        else
        {
            RefreshList();
        }
    }

    private void RefreshList()
    {
        string signature = ListSignature();
        // The layout is the same as last time, so only the texts need updating.
        if (signature == _shownSignature)
        {
            ShowRows();
            return;
        }
        _shownSignature = signature;
        _rowViews.Clear();
        for (int i = _rows.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(_rows.GetChild(i).gameObject);
        }

        if (!PhotonNetwork.InRoom)
        {
            // _rowViews is empty at this point, so nothing else is shown until the signature
            // changes.
            _ui.Label(_rows, NotInRoom, LineSize, UiPalette.Text);
            return;
        }

        foreach (Player player in PhotonNetwork.PlayerList)
        {
            AddRow(player);
        }
        ShowRows();
    }

    private void AddRow(Player player)
    {
        int actor = player.ActorNumber;
        // Captures the actor number rather than the player, and OpenProfile looks the player up
        // again because they may have left.
        Button open = _ui.RowButton(_rows, () => OpenProfile(actor));
        RectTransform column = _ui.Column(open.transform, 6f, new RectOffset());
        _ui.Flexible(column);

        RectTransform top = _ui.Row(column, 8f);
        // The avatar is set only once, when the row is built. A new avatar bumps _looks.Version,
        // which changes the signature and triggers a rebuild.
        _looks.ShowAvatar(_ui.Icon(top, _ui.Sprites.Box, AvatarSize), player);

        RectTransform info = _ui.Column(top, 2f, new RectOffset());
        _ui.Flexible(info);
        TextMeshProUGUI name = _ui.Label(info, string.Empty, NameSize, UiPalette.Text);
        RectTransform status = _ui.Row(info, 8f);
        Image face = _ui.Icon(status, _ui.Faces.Clean, FaceSize);
        TextMeshProUGUI problems = _ui.Label(status, string.Empty, LineSize, UiPalette.Notice);
        problems.textWrappingMode = TextWrappingModes.NoWrap;
        if (_services.Presence.Runs(player))
        {
            _ui.Icon(status, _ui.Shield, FaceSize);
        }
        AddPlatform(status, PlayerPlatforms.FamilyOf(player));
        TextMeshProUGUI ping = _ui.Label(top, string.Empty, PingSize, UiPalette.Notice, true);
        ping.alignment = TextAlignmentOptions.TopRight;
        ping.textWrappingMode = TextWrappingModes.NoWrap;

        RectTransform buttons = _ui.Row(column, 8f);
        _ui.Spacer(buttons);
        AddButtons(buttons, player);

        TextMeshProUGUI life = _ui.Label(column, string.Empty, LineSize, UiPalette.Clean, true);
        // Only these elements are updated later; everything else stays as built.
        _rowViews[actor] = new PlayerRow(name, face, life, problems, ping);
    }

    private void ShowRows()
    {
        FindingLog log = _services.Findings;
        foreach (KeyValuePair<int, PlayerRow> pair in _rowViews)
        {
            Player player = _actions.Find(pair.Key);
            // Skips players who have left. Their departure also changes PlayerList, so the next
            // refresh rebuilds without them.
            if (player == null) continue;
            PlayerRow row = pair.Value;
            PlayerStanding standing = log.StandingOf(pair.Key);
            row.Name.text = $"{PlayerNames.Name(player)}{(player.IsLocal ? YouLabel : string.Empty)}" +
                $"{(player.IsMasterClient ? HostLabel : string.Empty)}   #{pair.Key}";
            row.Face.sprite = _ui.Faces.Of(standing);
            (string life, Color lifeColor) = _looks.LifeOf(player);
            row.Life.text = life;
            row.Life.color = lifeColor;
            row.Problems.text = (log.ProblemsOf(pair.Key) ?? NoIssues)
                + (_actions.IsMuted(player) ? RichText.Warning(MutedNote) : string.Empty)
                + (_actions.IsTrusted(player) ? RichText.Warning(TrustedNote) : string.Empty);
            row.Problems.color = _looks.ColorOf(standing);
            // Your own ping comes straight from Photon. Other players' pings come from the latency
            // tracker and show as "ping —" when it has none.
            int? ping = player.IsLocal ? PhotonNetwork.GetPing() : _services.Latency.PingOf(pair.Key);
            row.Ping.text = ping.HasValue
                ? RichText.Paint(string.Format(PingFormat, ping.Value), PingColor(ping.Value))
                : NoPing;
        }
    }

    private void AddPlatform(Transform status, PlatformUtility.PlatformFamily family)
    {
        // With no platform known, neither the icon nor the name is added.
        if (family == PlatformUtility.PlatformFamily.None) return;
        Color color = _ui.Platforms.TintOf(family);
        _ui.Icon(status, _ui.Platforms.Of(family), FaceSize).color = color;
        _ui.Label(status, PlayerPlatforms.NameOf(family), LineSize, color).textWrappingMode = TextWrappingModes.NoWrap;
    }

    private void AddButtons(RectTransform buttons, Player player)
    {
        int actor = player.ActorNumber;
        // Your own row only gets Resync for yourself. The host's row stops after Resync, and
        // Bring, Kick and Ban only appear when you are the host.
        if (player.IsLocal)
        {
            _ui.Button(buttons, ResyncLabel, ResyncWidth, ButtonSize, () => _services.Desync.ResyncMe());
            return;
        }
        _ui.Button(buttons, ResyncLabel, ResyncWidth, ButtonSize, () => _services.Desync.Resync(player));
        if (player.IsMasterClient) return;
        _ui.Button(buttons, _actions.MuteLabelOf(player), ButtonWidth, ButtonSize, () => _actions.SwitchMute(player));
        if (!PhotonNetwork.IsMasterClient) return;
        _ui.Button(buttons, _actions.BringLabelOf(actor), ButtonWidth, ButtonSize, () => _actions.Bring(player));
        _ui.Button(buttons, _actions.KickLabelOf(actor), ButtonWidth, ButtonSize, () => _actions.Kick(player));
        _ui.Button(buttons, _actions.BanLabelOf(actor), ButtonWidth, ButtonSize, () => _actions.Ban(player));
    }

    /// <summary>
    /// 150 ms or less is Clean, over 300 ms is Cheat, and anything between is Suspicious, so 200 ms
    /// gives Suspicious.
    /// </summary>
    private Color PingColor(int ping)
        => ping <= GoodPing ? UiPalette.Clean : ping > BadPing ? UiPalette.Cheat : UiPalette.Suspicious;

    private string ListSignature()
    {
        _signature.Clear();
        _signature.Append(PhotonNetwork.InRoom).Append(PhotonNetwork.IsMasterClient)
            .Append('|').Append(_actions.State).Append('|').Append(_looks.Version);
        // Outside a room the player list doesn't matter.
        if (!PhotonNetwork.InRoom) return _signature.ToString();
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            // Adds the parts of each row that ShowRows never updates: actor, host flag,
            // Presence.Runs and platform.
            _signature.Append('|').Append(player.ActorNumber).Append(player.IsMasterClient)
                .Append(_services.Presence.Runs(player)).Append(PlayerPlatforms.FamilyOf(player));
        }
        return _signature.ToString();
    }

    private void OpenProfile(int actor)
    {
        _list.SetActive(false);
        _profile.Open(actor, PlayerNames.Name(_actions.Find(actor)));
    }

    private void CloseProfile()
    {
        _profile.Close();
        // Rows may be stale after the profile was open, so the signature is reset to force a full
        // rebuild.
        _shownSignature = null;
        _list.SetActive(true);
        RefreshList();
    }
}
