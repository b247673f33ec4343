/*
 * Builds a player's detail page once, hidden, then shows it for one actor at a time. Open stores
 * the actor number and display name, shows the root and calls Refresh. Refresh looks the player up
 * again through PlayerActions and redraws the name, standing, life line, action buttons, trust
 * toggle, voice slider and finding feed. The button, toggle and slider callbacks read Actor when
 * they fire, so they always act on whoever is open. Close sets Actor to 0 and hides the page but
 * keeps every control for the next Open.
 */
using System;
using BepInEx.Logging;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using PeakSentinel.Reporting;
using PeakSentinel.Ui;

namespace PeakSentinel.Ui
{
    using Photon.Realtime;
    /// <summary>
    /// The drill-down behind a row in the Players tab: a player's whole life — name, look,
    /// mute and voice, cosmetics — together with every issue found about them. Built up front and
    /// hidden until asked for, so opening it costs nothing.
    /// </summary>
    public sealed class PlayerProfileView
    {
        private const float NameSize = 22f;
        private const float LineSize = 19f;
        private const float ButtonSize = 19f;

        /// <summary>Every button of the header shares this width, so the columns line up.</summary>
        private const float ButtonWidth = 160f;

        private const float AvatarSize = 44f;
        private const float FaceSize = 24f;
        private const string BackLabel = "< Back";
        private const string LeftRoom = "left the room";
        private const string NoIssues = "no issues";
        /// <summary>
        /// Filled with PlayerActions.DroppedFrom, so a count of 12 reads "   · muted, 12 packets
        /// ignored" after the problem text.
        /// </summary>
        private const string DroppedFormat = "   · muted, {0} packets ignored";
        private const string VoiceLabel = "Voice volume";
        private const float VolumeWidth = 360f;
        private const string TrustLabel = "Trust this player: nothing they do is blocked, undone or kicked by Sentinel (findings become notices; until you leave the game)";

        private readonly UiFactory _ui;
        private readonly FindingLog _findings;
        private readonly FeedFilter _filter;
        private readonly PlayerActions _actions;
        private readonly PlayerLooks _looks;
        private readonly VoiceLevels _voiceLevels;
        private readonly GameObject _root;
        private readonly Image _avatar;
        private readonly TextMeshProUGUI _name;
        private readonly Image _face;
        private readonly TextMeshProUGUI _life;
        private readonly TextMeshProUGUI _problems;
        private readonly (Button Button, TextMeshProUGUI Label) _mute;
        private readonly (Button Button, TextMeshProUGUI Label) _bring;
        private readonly (Button Button, TextMeshProUGUI Label) _kick;
        private readonly (Button Button, TextMeshProUGUI Label) _ban;
        private readonly RectTransform _voice;
        private readonly Slider _volume;
        private readonly TextMeshProUGUI _percent;
        private readonly Toggle _trust;
        private readonly FindingFeed _feed;
        /// <summary>
        /// The name passed to Open, used for the header only once the player can no longer be found
        /// in the room.
        /// </summary>
        private string _title;

        public PlayerProfileView(UiFactory ui, Transform parent, FindingLog findings,
                                 FeedFilter filter, PlayerActions actions, PlayerLooks looks,
                                 VoiceLevels voice, Action<FindingLog.Finding> fix, Action back)
        {
            _ui = ui;
            _findings = findings;
            _filter = filter;
            _actions = actions;
            _looks = looks;
            _voiceLevels = voice;

            // The column stretches to fill its parent, and its GameObject is the root that Open
            // and Close show and hide.
            RectTransform layout = ui.Column(parent, 8f, new RectOffset());
            ui.Flexible(layout, 1f, 1f);
            _root = layout.gameObject;

            RectTransform top = ui.Row(layout, 10f);
            ui.Button(top, BackLabel, ButtonWidth, ButtonSize, () => back());
            _avatar = ui.Icon(top, ui.Sprites.Box, AvatarSize);
            _name = ui.Label(top, string.Empty, NameSize, UiPalette.Text, false);
            ui.Flexible(_name, 1f, 0f);
            // Each lambda calls actions.Find(Actor) at click time, not at construction, so one set
            // of buttons serves every profile.
            _mute = ui.Button(top, string.Empty, ButtonWidth, ButtonSize,
                                    () => actions.SwitchMute(actions.Find(Actor)));
            _bring = ui.Button(top, string.Empty, ButtonWidth, ButtonSize,
                                     () => actions.Bring(actions.Find(Actor)));
            _kick = ui.Button(top, string.Empty, ButtonWidth, ButtonSize,
                                    () => actions.Kick(actions.Find(Actor)));
            _ban = ui.Button(top, string.Empty, ButtonWidth, ButtonSize,
                                   () => actions.Ban(actions.Find(Actor)));

            _voice = ui.Row(layout, 10f);
            ui.Label(_voice, VoiceLabel, ButtonSize, UiPalette.Text, false);
            // Refresh loads the stored level with SetValueWithoutNotify, so only a user's drag
            // reaches OnVolumeChanged.
            _volume = ui.Slider(_voice, VolumeWidth, value => OnVolumeChanged(value));
            _percent = ui.Label(_voice, string.Empty, LineSize, UiPalette.Notice, false);

            _trust = ui.Toggle(layout, TrustLabel, ButtonSize, false, value => OnTrustChanged(value));

            RectTransform look = ui.Row(layout, 8f);
            _face = ui.Icon(look, ui.Faces.Clean, FaceSize);
            _life = ui.Label(look, string.Empty, LineSize, UiPalette.Notice, false);

            // This label shares the row with the life line, and rich text is on because Refresh
            // may append a colour-tagged muted line.
            _problems = ui.Label(look, string.Empty, LineSize, UiPalette.Clean, false);
            _problems.richText = true;
            ui.Flexible(_problems, 1f, 0f);

            // Open sets the feed's Actor to the player being shown, and Refresh redraws the feed
            // from the shared log and filter.
            _feed = new FindingFeed(ui, layout, null, false, fix);
            _root.SetActive(false);
        }

        /// <summary>The actor number this view is showing, or 0 when closed.</summary>
        public int Actor { get; private set; }

        public void Open(int actor, string name)
        {
            Actor = actor;
            _title = name;
            // Keeps the feed on the same actor number as the header and buttons.
            _feed.Actor = actor;
            // Starts from the placeholder, so the last profile's picture never shows for this one.
            _avatar.sprite = _ui.Sprites.Box;
            // The scale is reset together with the sprite, so nothing from the previous avatar
            // carries over.
            _avatar.rectTransform.localScale = Vector3.one;
            _root.SetActive(true);
            // Fills every field before the page is first drawn.
            Refresh();
        }

        public void Close()
        {
            Actor = 0;
            _root.SetActive(false);
        }

        public void Refresh()
        {
            // Find returns null once the actor has left the room, and most of the lines below
            // branch on that.
            Player player = _actions.Find(Actor);
            bool muted = _actions.IsMuted(player);
            PlayerStanding standing = _findings.StandingOf(Actor);

            // For example, title "Rook" and actor 5 with the player gone gives "Rook   #5 — left
            // the room".
            _name.text = player == null
                ? _title + "   #" + Actor + " — " + LeftRoom
                : PlayerNames.Name(player) + "   #" + Actor;
            // A null from ProblemsOf means nothing was found, so "no issues" is shown instead.
            _problems.text = (_findings.ProblemsOf(Actor) ?? NoIssues)
                + (muted ? RichText.Warning(string.Format(DroppedFormat, _actions.DroppedFrom(player))) : string.Empty);
            _problems.color = _looks.ColorOf(standing);
            _face.sprite = _ui.Faces.Of(standing);

            (string life, Color colour) = player == null ? (string.Empty, UiPalette.Notice) : _looks.LifeOf(player);
            _life.text = life;
            _life.color = colour;

            _mute.Label.text = _actions.MuteLabelOf(player);
            _bring.Label.text = _actions.BringLabelOf(Actor);
            _kick.Label.text = _actions.KickLabelOf(Actor);
            _ban.Label.text = _actions.BanLabelOf(Actor);
            // Mute is hidden for yourself and for the host.
            _mute.Button.gameObject.SetActive(player != null && !player.IsLocal && !player.IsMasterClient);
            // Bring, kick and ban need you to be the master client and the target to be someone
            // else.
            bool canAct = player != null && PhotonNetwork.IsMasterClient && !player.IsLocal;
            _bring.Button.gameObject.SetActive(canAct);
            _kick.Button.gameObject.SetActive(canAct);
            _ban.Button.gameObject.SetActive(canAct);
            _trust.gameObject.SetActive(player != null && !player.IsLocal);
            // SetIsOnWithoutNotify keeps this sync from firing OnTrustChanged and calling Trust or
            // Distrust again.
            if (player != null && !player.IsLocal)
                _trust.SetIsOnWithoutNotify(_actions.IsTrusted(player));
            _voice.gameObject.SetActive(player != null && !player.IsLocal);
            if (player != null && !player.IsLocal)
            {
                _volume.SetValueWithoutNotify(_voiceLevels.LevelOf(player));
                // The percent is read back from the slider after the value is set, so it matches
                // what the slider shows.
                _percent.text = _voiceLevels.PercentOf(_volume.value);
            }

            // Without a player, the avatar keeps whatever sprite it already has, usually the
            // placeholder set by Open.
            if (player != null)
                _looks.ShowAvatar(_avatar, player);

            // The feed is redrawn on every refresh, so new findings about this actor appear while
            // the page is open.
            _feed.Show(_findings, _filter);
        }

        private void OnTrustChanged(bool trusted)
        {
            // The player is looked up again when the toggle changes, and the result decides
            // between Trust and Distrust.
            Player player = _actions.Find(Actor);
            if (trusted) _actions.Trust(player);
            else _actions.Distrust(player);
        }

        private void OnVolumeChanged(float level)
        {
            _voiceLevels.Set(_actions.Find(Actor), level);
            // The label is updated right away, without waiting for the next Refresh.
            _percent.text = _voiceLevels.PercentOf(level);
        }
    }
}
