/*
 * Supplies a player's row visuals: their avatar from the AvatarCache, a colour for their standing,
 * and a life label with its colour read from their character data.
 */
using PeakSentinel.Reporting;
using UnityEngine;
using UnityEngine.UI;

namespace PeakSentinel.Ui;
using Photon.Realtime;

/// <summary>How a player looks and what they are doing, at a glance.</summary>
public sealed class PlayerLooks
{
    private const string NoBody = "no body yet";
    private const string Dead = "dead";
    private const string KnockedOut = "knocked out";
    private const string Alive = "alive";

    private readonly AvatarCache _avatars;

    public PlayerLooks(AvatarCache avatars) => _avatars = avatars;

    /// <summary>
    /// Passes through the avatar cache version, so list signatures change whenever avatars do.
    /// </summary>
    public int Version => _avatars.Version;

    /// <summary>Shows the player's avatar, flipped the right way up.</summary>
    public void ShowAvatar(Image image, Player player)
    {
        Sprite avatar = _avatars.Of(player);
        // Leaves the image alone when no avatar is cached yet or when it already shows this one.
        if (avatar == null || image.sprite == avatar) return;
        image.sprite = avatar;
        image.rectTransform.localScale = new Vector3(1f, -1f, 1f);
    }

    public Color ColorOf(PlayerStanding standing)
        => standing switch
        {
            PlayerStanding.Cheater => UiPalette.Cheat,
            PlayerStanding.Suspect => UiPalette.Suspicious,
            _ => UiPalette.Clean,
        };

    public (string Text, Color Color) LifeOf(Player player)
    {
        Character character = PlayerHandler.GetPlayerCharacter(player);
        // The checks run in order, so a dead character that is also passed out reads as dead. A
        // player with no character shows "no body yet".
        if (character == null) return (NoBody, UiPalette.Notice);
        if (character.data.dead) return (Dead, UiPalette.Cheat);
        if (character.data.passedOut || character.data.fullyPassedOut) return (KnockedOut, UiPalette.Suspicious);
        return (Alive, UiPalette.Clean);
    }
}
