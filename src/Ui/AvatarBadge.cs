using DG.Tweening;
using PeakSentinel.Protection;
using PeakSentinel.Reporting;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui;
using Photon.Realtime;

// Stamps a flagged player's lobby portrait with a standing glyph, so the crew list
// carries the same judgement as the window roster: a pulsing coal "!" over a cheater,
// a steady amber "?" over a suspect, nothing over anyone else. And if the writer mutes
// a player, their portrait is crossed out with a X.
public sealed class AvatarBadge : MonoBehaviour
{
    static readonly UnityEngine.Color MutedTint = new(0.4f, 0.4f, 0.4f, 1f);
    static readonly UnityEngine.Color CrossColor = new(0.12f, 0.1f, 0.08f, 0.9f);
    const float MarkSize = 40f, FontSize = 38f, PulseScale = 1.3f, PulseSeconds = 0.45f, CrossSize = 80f, CrossLift = 8f;
    const string SuspectMark = "?", CheaterMark = "!", MutedMark = "X";

    RectTransform _avatar, _frame;
    Image _avatarImage;
    TextMeshProUGUI _mark, _cross;
    MuteList _mutes;
    Player _player;
    bool _shownMuted;
    Tween _pulse;

    FindingLog _findings;
    int _actor;
    PlayerStanding _shown;

    /// <summary>
    /// This may be called again on the same badge. The frame and glyphs are built only on the first
    /// call, and both marks are redrawn at once for the new player.
    /// </summary>
    public void Initialize(Image avatar, Player player, FindingLog findings, MuteList mutes)
    {
        _player = player;
        _actor = player.ActorNumber;
        _findings = findings;
        _mutes = mutes;
        if (_mark == null) Build(avatar);
        Show(_findings.StandingOf(_actor));
        ShowMuted(_mutes.IsMuted(_player));
    }

    // The frame copies the portrait's mirror each frame, and the standing and mute
    // marks are refreshed whenever they change.
    void Update()
    {
        // Nothing is built until Initialize has run, so until then there is nothing to update.
        if (_findings == null) return;
        // Mathf.Sign gives 1 for zero, so a zero scale counts as unmirrored. Only the y flip is
        // copied, and x stays 1.
        var mirror = Mathf.Sign(_avatar.localScale.y);
        if (!Mathf.Approximately(_frame.localScale.y, mirror)) _frame.localScale = new Vector3(1f, mirror, 1f);
        var standing = _findings.StandingOf(_actor);
        if (standing != _shown) Show(standing);
        var muted = _mutes.IsMuted(_player);
        if (muted != _shownMuted) ShowMuted(muted);
    }

    /// <summary>
    /// The pulse loops forever, so it is killed with the badge, or it would keep running against a
    /// destroyed transform.
    /// </summary>
    void OnDestroy() => _pulse?.Kill();

    // The badges ride a child frame of the avatar that fills its rect and copies its
    // mirror, so a mirrored portrait does not draw the glyph the wrong way up. The glyph
    // sits on that frame's top-right corner.
    void Build(Image avatar)
    {
        _avatarImage = avatar;
        _avatar = avatar.rectTransform;
        _frame = new GameObject("AvatarBadge", typeof(RectTransform)).GetComponent<RectTransform>();
        _frame.SetParent(_avatar, false);
        _frame.anchorMin = Vector2.zero;
        _frame.anchorMax = Vector2.one;
        _frame.pivot = new Vector2(0.5f, 0.5f);
        _frame.offsetMin = Vector2.zero;
        _frame.offsetMax = Vector2.zero;
        var block = new GameObject("AvatarBadge", typeof(RectTransform)).GetComponent<RectTransform>();
        block.SetParent(_frame, false);
        // Anchored to the frame's top-right with a centred pivot, the 40 by 40 block is centred on
        // that corner, with half of it past the portrait's edge.
        block.anchorMin = Vector2.one;
        block.anchorMax = Vector2.one;
        block.pivot = new Vector2(0.5f, 0.5f);
        block.sizeDelta = new Vector2(MarkSize, MarkSize);
        block.anchoredPosition = Vector2.zero;
        _mark = Glyph(block);
        _cross = Glyph(_frame);
        _cross.fontSize = CrossSize;
        _cross.color = CrossColor;
        _cross.text = MutedMark;
        // Equal min and max offsets move the cross up 8 units without resizing it.
        _cross.rectTransform.offsetMin = new Vector2(0f, CrossLift);
        _cross.rectTransform.offsetMax = new Vector2(0f, CrossLift);
        // As the frame's first child, the cross draws beneath the mark's block.
        _cross.transform.SetAsFirstSibling();
    }

    void ShowMuted(bool muted)
    {
        _shownMuted = muted;
        // Unmuting sets the portrait back to plain white, replacing any tint it had.
        _avatarImage.color = muted ? MutedTint : Color.white;
        _cross.gameObject.SetActive(muted);
    }

    TextMeshProUGUI Glyph(RectTransform holder)
    {
        var text = new GameObject(nameof(TextMeshProUGUI), typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var rect = text.rectTransform;
        rect.SetParent(holder, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        // The UI's font, so a glyph cannot render as a tofu box.
        text.font = GameFonts.Main();
        text.fontSize = FontSize;
        text.alignment = TextAlignmentOptions.Center;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        // Pointer events pass through the glyphs to whatever lies beneath them.
        text.raycastTarget = false;
        return text;
    }

    void Show(PlayerStanding standing)
    {
        _shown = standing;
        // The old pulse is killed and the scale reset first, since a killed tween leaves the block
        // at whatever size it had reached.
        _pulse?.Kill();
        var block = (RectTransform)_mark.rectTransform.parent;
        block.localScale = Vector3.one;
        switch (standing)
        {
            case PlayerStanding.Suspect:
                _mark.text = SuspectMark;
                _mark.color = UiPalette.SuspiciousBright;
                break;
            case PlayerStanding.Cheater:
                _mark.text = CheaterMark;
                _mark.color = UiPalette.CheatBright;
                // This grows 1 to 1.3 and back every 0.45 s, forever. It runs on unscaled time, so
                // it keeps pulsing when the time scale is 0.
                _pulse = block.DOScale(PulseScale, PulseSeconds).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
                break;
            default:
                // Any other standing clears the mark.
                _mark.text = string.Empty;
                break;
        }
    }
}
