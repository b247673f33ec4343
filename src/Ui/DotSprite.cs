/*
 * Builds a 32×32 white disc sprite once, in the constructor. Each pixel's alpha is the share of
 * its 16 sub-samples lying within Radius of the centre, so callers tint the disc through the image
 * colour.
 */
using UnityEngine;

namespace PeakSentinel.Ui;

/// <summary>An antialiased white dot, tinted per row for the clean/suspect/cheater lights.</summary>
public sealed class DotSprite
{
    private const int Size = 32;
    private const int Supersample = 4;
    private const float Center = 16f;
    private const float Radius = 14f;

    public Sprite Sprite { get; }

    public DotSprite()
    {
        var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.HideAndDontSave
        };
        var pixels = new Color[Size * Size];
        for (var y = 0; y < Size; y++)
        for (var x = 0; x < Size; x++)
        {
            var covered = 0;
            for (var sy = 0; sy < Supersample; sy++)
            for (var sx = 0; sx < Supersample; sx++)
            {
                var sample = new Vector2(x + (sx + 0.5f) / Supersample, y + (sy + 0.5f) / Supersample);
                // Squared distances avoid a square root.
                if ((sample - new Vector2(Center, Center)).sqrMagnitude <= Radius * Radius) covered++;
            }

            // Colour stays white and only alpha varies: 16 of 16 sub-samples covered gives 1, 8 of
            // 16 gives 0.5.
            pixels[y * Size + x] = new Color(1f, 1f, 1f, covered / (float)(Supersample * Supersample));
        }

        texture.SetPixels(pixels);
        // No mipmaps, and the CPU copy is released, so the pixels can't be read back.
        texture.Apply(false, true);
        Sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
        Sprite.hideFlags = HideFlags.HideAndDontSave;
    }
}
