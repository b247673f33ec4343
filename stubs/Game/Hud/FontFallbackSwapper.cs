// Stand-in of the game's FontFallbackSwapper: the game's main font.
using TMPro;
using UnityEngine;

public class FontFallbackSwapper : MonoBehaviour
{
    public static FontFallbackSwapper instance;

    public TMP_FontAsset mainBaseFont;

    private void Awake()
    {
        instance = this;
    }
}
