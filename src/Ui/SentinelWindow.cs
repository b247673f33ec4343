using System;
using System.Collections.Generic;
using Photon.Pun;
using BepInEx.Logging;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using PeakSentinel.Reporting;
using PeakSentinel.Settings;
using PeakSentinel.Ui.Pages;

namespace PeakSentinel.Ui
{
    using Photon.Realtime;
    /// <summary>
    /// The Sentinel panel: an overlay drawn above the game. It opens and closes on the
    /// configured toggle key and can be dragged by its title bar.
    /// </summary>
    public sealed class SentinelWindow : MonoBehaviour
    {
        private const string CanvasName = "PeakSentinelCanvas";
        /// <summary>
        /// A high sorting order keeps the overlay above canvases that use a lower order.
        /// </summary>
        private const int SortingOrder = 260;
        private const float Width = 1100f;
        private const float Height = 900f;
        private const float TopMargin = 60f;
        private const float RefreshSeconds = 0.25f;
        private const float TitleSize = 28f;
        private const float TabSize = 21f;
        private const float LobbySize = 19f;
        private const string NoLobby = "Not in a lobby";
        private const string HostIsYou = "Lobby protected: you are the host";
        private const string HostRuns = "Lobby protected: host {0} runs Peak Sentinel";
        private const string HostLacks = "Lobby not protected: host {0} has no Peak Sentinel";
        private const string AscentFormat = "True Final Ascent: {0}";

        private static readonly string[] Tabs = { "Log", "Items", "Cheats", "Other", "Players", "Bans", "Speedrun" };

        private readonly FeedFilter _filter = new FeedFilter();
        private readonly AvatarCache _avatars = new AvatarCache();
        private readonly List<(GameObject Page, ITabPage View)> _pages = new List<(GameObject, ITabPage)>();
        private readonly List<Image> _tabImages = new List<Image>();
        private string _title;
        private SentinelSettings _settings;
        private WindowServices _services;
        private UiFactory _ui;
        private SettingsBinder _binder;
        private HotkeyButton _hotkey;
        private TextMeshProUGUI _lobby;
        private TextMeshProUGUI _mode;
        private GameObject _canvas;
        public bool IsOpen { get; private set; }
        private int _tab;
        private float _nextRefresh;

        /// <summary>Called once by the manager after it adds this component.</summary>
        public void Initialize(string title, SentinelSettings settings, WindowServices services)
        {
            _title = title;
            _settings = settings;
            _services = services;
        }

        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
                return;

            // While the hotkey button is waiting for a new key, every press goes to it. Pressing
            // the current toggle key then does not close the panel.
            if (_hotkey != null && _hotkey.Listening)
                _hotkey.Capture(keyboard);
            else if (_settings.Manager.ToggleKey.Value != 0 && keyboard[_settings.Manager.ToggleKey.Value].wasPressedThisFrame)
                SwitchVisibility();

            // Unscaled time keeps the panel updating while the game's time scale is zero.
            if (IsOpen && Time.unscaledTime >= _nextRefresh)
                Refresh();
        }

        private void OnDestroy()
        {
            // The canvas is a separate root object kept across scene loads, so it is not destroyed
            // along with this component and must be destroyed here.
            if (_canvas != null)
                Destroy(_canvas);
        }

        private void SwitchVisibility()
        {
            if (IsOpen) Close();
            else Open();
        }

        private void Open()
        {
            // The game's fonts appear once a level loads; if that happened since the last open, the
            // panel is rebuilt so it can use them too.
            TMP_FontAsset font = GameFonts.Main();
            bool rebuild = _canvas == null || _ui.Font != font;
            if (rebuild)
                Build(font);

            // Without an EventSystem the panel draws but takes no clicks.
            EnsureEventSystem();
            _canvas.SetActive(value: true);
            IsOpen = true;
            Refresh();
        }

        private void Close()
        {
            // Stops any key capture in progress, so an unfinished capture does not carry over to
            // the next open. Close runs only while open, so _hotkey has already been built.
            _hotkey.StopListening();
            _canvas.SetActive(value: false);
            IsOpen = false;
        }

        private void Build(TMP_FontAsset font)
        {
            if (_canvas != null)
                Destroy(_canvas);
            // The lists are indexed by tab number, so they must start empty before the pages are
            // added again in Tabs order.
            _pages.Clear();
            _tabImages.Clear();

            _ui = new UiFactory(font);
            _binder = new SettingsBinder(_ui);
            _canvas = _ui.Canvas(CanvasName, SortingOrder);
            // Kept across scene loads; Open rebuilds it only when the font changes.
            DontDestroyOnLoad(_canvas);

            RectTransform panel = _ui.Panel(_canvas.transform, new Vector2(Width, Height), TopMargin);
            RectTransform layout = _ui.Column(panel, 10f, new RectOffset(20, 20, 12, 20));
            _ui.Stretch(layout);

            BuildHeader(layout, panel);
            BuildTabs(layout);
            _ui.Divider(layout);

            RectTransform body = _ui.Column(layout, 0f, new RectOffset());
            _ui.Flexible(body, 1f, 1f);
            // Every page draws off the same finding log; refreshing after a control change redraws
            // whichever page is on top.
            var context = new PageContext(_ui, _binder, _filter, _services.Findings,
                                          () => Refresh(), finding => Fix(finding), () => ExportReport());
            // Pages must be added in the same order as Tabs, because Select uses one index for
            // both the page and its button.
            AddPage(body, page => new LogPage(context, page));
            AddPage(body, page => new ItemsPage(context, page, _settings.Protection));
            AddPage(body, page => new CheatsPage(context, page, _settings.Detection));
            AddPage(body, page => new OtherPage(context, page, _settings.Other));
            AddPage(body, page => new PlayersPage(context, page, _services, _avatars));
            AddPage(body, page => new BansPage(_ui, page, _services.Bans, _services.Report));
            AddPage(body, page => new SpeedrunPage(context, page, _services, _settings.Speedrun));

            // Reopens the tab that was showing before a rebuild, and refreshes it.
            Select(_tab);
        }

        private void BuildHeader(RectTransform layout, RectTransform panel)
        {
            RectTransform row = _ui.Row(layout, 10f);
            TextMeshProUGUI title = _ui.Label(row, _title, TitleSize, UiPalette.Text, false);
            title.alignment = TextAlignmentOptions.MidlineLeft;
            title.raycastTarget = true; // the one place on the panel that takes a drag instead of passing it through
            title.gameObject.AddComponent<DragHandle>().Initialize(panel, _canvas.GetComponent<Canvas>());
            _ui.Flexible(title, 1f, 0f);
            _mode = _ui.Label(row, string.Empty, LobbySize, UiPalette.Text, false);
            _mode.alignment = TextAlignmentOptions.MidlineRight;
            _lobby = _ui.Label(row, string.Empty, LobbySize, UiPalette.Notice, false);
            _lobby.alignment = TextAlignmentOptions.MidlineRight;
            _hotkey = new HotkeyButton(_ui, row, _settings.Manager.ToggleKey);
        }

        private void BuildTabs(RectTransform layout)
        {
            RectTransform row = _ui.Row(layout, 8f);
            for (int index = 0; index < Tabs.Length; index++)
            {
                int tab = index; // each button's callback keeps its own copy of the index
                _tabImages.Add(_ui.Button(row, Tabs[tab], 0f, TabSize, () => Select(tab)).button.image);
            }
        }

        /// <summary>Adds the next tab's page inside the shared body. Created once and then shown or
        /// hidden as tabs are selected, so switching is instant.</summary>
        private void AddPage(RectTransform body, Func<Transform, ITabPage> create)
        {
            RectTransform page = _ui.Column(body, 8f, new RectOffset());
            _ui.Flexible(page, 1f, 1f);
            _pages.Add((page.gameObject, create(page)));
        }

        private void Select(int index)
        {
            _tab = index;
            for (int page = 0; page < _pages.Count; page++)
            {
                if (page == index) _pages[page].Page.SetActive(true);
                else _pages[page].Page.SetActive(false);
                _tabImages[page].sprite = page == index ? _ui.Sprites.ButtonSelected : _ui.Sprites.ButtonIdle;
            }
            Refresh();
        }

        private void Refresh()
        {
            // Every refresh, including one triggered by a click, pushes the next timed refresh a
            // quarter second further out.
            _nextRefresh = Time.unscaledTime + RefreshSeconds;
            ShowLobby();
            _binder.Refresh();
            // Only the page on top is redrawn; hidden pages catch up when they are selected.
            _pages[_tab].View.Refresh();
        }

        private void ShowLobby()
        {
            // Outside a room there is no host, and the header says so.
            Player host = PhotonNetwork.InRoom ? PhotonNetwork.MasterClient : null;

            // The True Final Ascent setting that would be in force — shown even before a
            // lobby exists, so the game being played is never a mystery.
            string ascent = _services.Ascent.ModeName;
            // A null mode name leaves the line blank instead of showing the format with nothing in
            // it.
            _mode.text = ascent == null ? string.Empty : string.Format(AscentFormat, ascent);

            if (host == null)
            {
                _lobby.text = NoLobby;
                _lobby.color = UiPalette.Notice;
                return;
            }

            bool runs = _services.Presence.Runs(host);
            _lobby.text = host.IsLocal ? HostIsYou : string.Format(runs ? HostRuns : HostLacks, PlayerNames.Name(host));
            _lobby.color = runs ? UiPalette.Clean : UiPalette.Suspicious;
        }

        /// <summary>Saves the full report and returns what the export says about where it went.</summary>
        private string ExportReport()
        {
            // Outside a room the export is filed under "none".
            string room = PhotonNetwork.CurrentRoom == null ? "none" : PhotonNetwork.CurrentRoom.Name;
            return _services.Export.Save(room);
        }

        /// <summary>Hands a finding to the report to be fixed, then redraws the panel.</summary>
        private void Fix(FindingLog.Finding finding)
        {
            _services.Report.Fix(finding);
            Refresh();
        }

        private void EnsureEventSystem()
        {
            if (EventSystem.current != null)
                return;

            // The input module matches the Input System used for the keys. Parenting it to the
            // canvas keeps it across scene loads and removes it whenever the canvas is rebuilt;
            // the next Open then creates it again if none exists.
            var system = new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            system.transform.SetParent(_canvas.transform, false);
        }
    }
}
