/*
 * Shows the bound console key on a button; clicking the button switches it to listening. Capture,
 * called with the keyboard while listening, stores the first key pressed that frame in the config
 * entry, except Escape, which cancels. Either way listening stops and the label goes back to
 * showing the binding.
 */
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Events;

namespace PeakSentinel.Ui;

/// <summary>The settings button that rebinds the console key: press it, then the first key pressed.</summary>
public sealed class HotkeyButton
{
    private const float Width = 330f;
    private const float TextSize = 19f;
    private const string KeyFormat = "Window key: {0}";
    private const string NoKey = "none";
    private const string Waiting = "Press a key... (Esc cancels)";

    private readonly ConfigEntry<Key> _key;
    private readonly TextMeshProUGUI _label;

    public HotkeyButton(UiFactory ui, UnityEngine.Transform parent, ConfigEntry<Key> key)
    {
        _key = key;
        _label = ui.Button(parent, string.Empty, Width, TextSize, StartListening).label;
        ShowKey();
    }

    public bool Listening { get; private set; }

    /// <summary>Reads the keyboard while listening; the first pressed key becomes the binding.</summary>
    public void Capture(Keyboard keyboard)
    {
        // Keys are checked in allKeys order, so if several go down in the same frame the first one
        // listed wins.
        foreach (var control in keyboard.allKeys)
        {
            if (control == null || !control.wasPressedThisFrame) continue;
            // Escape leaves the binding unchanged.
            if (control.keyCode != Key.Escape) _key.Value = control.keyCode;
            StopListening();
            return;
        }
    }

    public void StopListening()
    {
        Listening = false;
        ShowKey();
    }

    private void StartListening()
    {
        Listening = true;
        _label.text = Waiting;
    }

    /// <summary>
    /// Key.None is shown as "none" rather than as its enum name.
    /// </summary>
    private void ShowKey() => _label.text = string.Format(KeyFormat,
        _key.Value == Key.None ? NoKey : _key.Value.ToString());
}
