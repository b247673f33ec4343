/*
 * The constructor makes twelve sprites through Create, which differ only in corner radius, rim
 * width and fill colour. Create fills a 64 by 64 pixel array by calling Pixel for each pixel.
 * Pixel averages sixteen Sample calls taken at sub-pixel points, each measured as a rounded-box
 * signed distance, and Sample turns that distance into fill, highlight, rim or clear.
 */
using UnityEngine;

namespace PeakSentinel.Ui;

// Rounded-rectangle Sprites, drawn once: a panel, cards, buttons and stat boxes with a
// dark rim, and borderless marks and bars plus the slider pieces. Each texture is rounded
// corners and a plain rim, antialiased at 4x on the CPU, with the radius and rim carried
// as the 9-slice borders so the backings keep round corners at any width.
public sealed class CardSprites
{
    const int Size = 64, Supersample = 4;
    const float PixelsPerUnit = 100f, PanelRadius = 16f, CardRadius = 9f, ButtonRadius = 10f, BoxRadius = 8f, MarkRadius = 6f, BarRadius = 6f, SliderRadius = 3f;
    /// <summary>
    /// InnerShare sets the width of the highlight band inside the rim as a fraction of the rim.
    /// MaxBorder keeps two opposite 9-slice borders, at 62 pixels together, inside the 64-pixel
    /// texture.
    /// </summary>
    const float PanelOutline = 2.5f, CardOutline = 1.5f, InnerShare = 0.6f, MaxBorder = 31f;

    public CardSprites()
    {
        Panel = Create(PanelRadius, PanelOutline, UiPalette.PanelFill);
        Card = Create(CardRadius, CardOutline, UiPalette.CardFill);
        CardHover = Create(CardRadius, CardOutline, UiPalette.Selected);
        ButtonIdle = Create(ButtonRadius, CardOutline, UiPalette.Idle);
        ButtonHover = Create(ButtonRadius, CardOutline, UiPalette.Hover);
        ButtonSelected = Create(ButtonRadius, CardOutline, UiPalette.Selected);
        Box = Create(BoxRadius, CardOutline, UiPalette.CardFill);
        Mark = Create(MarkRadius, 0f, UiPalette.Ink);
        BarBackground = Create(BarRadius, 0f, UiPalette.BarBackground);
        BarHandle = Create(BarRadius, 0f, UiPalette.BarHandle);
        SliderTrack = Create(SliderRadius, CardOutline, UiPalette.BarBackground);
        SliderFill = Create(SliderRadius, CardOutline, UiPalette.BarHandle);
    }

    public Sprite Panel { get; }
    public Sprite Card { get; }
    public Sprite CardHover { get; }
    public Sprite ButtonIdle { get; }
    public Sprite ButtonHover { get; }
    public Sprite ButtonSelected { get; }
    public Sprite Box { get; }
    public Sprite Mark { get; }
    public Sprite BarBackground { get; }
    public Sprite BarHandle { get; }
    public Sprite SliderTrack { get; }
    public Sprite SliderFill { get; }

    Sprite Create(float radius, float outline, Color fill)
    {
        var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
        var pixels = new Color[Size * Size];
        var half = Size / 2f;
        var inner = outline * InnerShare;
        // This is the distance from the centre to the centre of each corner arc. For a card it is
        // 32 - 2.5 - 9 = 20.5, so the shape's edge sits 29.5 pixels out, the rim ends at 31, and a
        // clear pixel is left before the texture edge.
        var edge = half - (outline + 1f) - radius;
        for (var y = 0; y < Size; y++)
        for (var x = 0; x < Size; x++)
            pixels[y * Size + x] = Pixel(x, y, half, edge, radius, outline, inner, fill);
        texture.SetPixels(pixels);
        // No mipmaps are built, and the CPU copy of the pixels is released once the texture is
        // uploaded.
        texture.Apply(false, true);
        // For a card the border is 1.5 + 1 + 9 + 1.5 + 0.9 + 1 = 14.9. For the panel it is 24.5.
        // Both cover the whole rounded corner, so only the flat middle stretches.
        var border = Mathf.Min(outline + 1f + radius + outline + inner + 1f, MaxBorder);
        var sprite = Sprite.Create(texture, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), PixelsPerUnit, 0, SpriteMeshType.FullRect, new Vector4(border, border, border, border));
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }

    Color Pixel(int x, int y, float half, float edge, float radius, float outline, float inner, Color fill)
    {
        var coverage = Color.clear;
        for (var sy = 0; sy < Supersample; sy++)
        for (var sx = 0; sx < Supersample; sx++)
        {
            // Abs folds each sub-pixel sample into one quadrant, so all four corners share one
            // calculation measured from that quadrant's arc centre.
            var offset = new Vector2(Mathf.Abs(x + (sx + 0.5f) / Supersample - half) - edge, Mathf.Abs(y + (sy + 0.5f) / Supersample - half) - edge);
            // This is a rounded-box signed distance: negative inside the shape, zero on its edge
            // and positive outside.
            var outside = new Vector2(Mathf.Max(offset.x, 0f), Mathf.Max(offset.y, 0f)).magnitude + Mathf.Min(Mathf.Max(offset.x, offset.y), 0f) - radius;
            coverage += Sample(outside, outline, inner, fill);
        }
        return coverage / (Supersample * Supersample);
    }

    Color Sample(float distance, float outline, float inner, Color fill)
    {
        // With a card's 1.5 rim, a sample deeper than 0.9 is fill, the last 0.9 inside the edge is
        // highlight, the next 1.5 outside is rim, and anything beyond that is clear. With no rim,
        // every inside sample is fill and every outside one is clear.
        if (distance < -inner) return fill;
        if (distance < 0f) return outline > 0f ? UiPalette.InnerHighlight : fill;
        if (distance < outline) return UiPalette.Ink;
        // Clear samples keep the rim or fill colour at zero alpha, so bilinear filtering at the
        // edge fades to that colour rather than to black.
        var ink = outline > 0f ? UiPalette.Ink : fill;
        return new Color(ink.r, ink.g, ink.b, 0f);
    }
}
