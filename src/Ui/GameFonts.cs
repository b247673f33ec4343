/*
 * Returns the game's main base font from FontFallbackSwapper when one is set, and TextMeshPro's
 * default font asset otherwise.
 */
using TMPro;
using UnityEngine;

namespace PeakSentinel.Ui;

public static class GameFonts
{
    public static TMP_FontAsset Main()
    {
        var swap = FontFallbackSwapper.instance;
        return swap != null && swap.mainBaseFont != null ? swap.mainBaseFont : TMP_Settings.defaultFontAsset;
    }
}
