/*
 * Draws three 64×64 face sprites in the constructor, one per PlayerStanding, each a filled disc
 * with an ink rim, two eyes and a mouth that depends on the standing. Of returns the matching
 * sprite and falls back to the clean face for any standing other than Suspect or Cheater. Create
 * supersamples each pixel 4×4 and averages the colours that Sample returns. Sample clears points
 * beyond Radius, inks the outer Outline band and every feature point, and fills the rest with the
 * face colour. Only the cheater face gets brows.
 */
using UnityEngine;
using PeakSentinel.Reporting;

namespace PeakSentinel.Ui;

/// <summary>The three antialiased faces the report tabs wear, cached on first use.</summary>
public sealed class FaceSprites
{
    private const int Size = 64;
    private const int Supersample = 4;
    private const float Center = 32f;
    private const float Radius = 28f;
    private const float Outline = 2.5f;
    private const float Stroke = 2.6f;
    private const float EyeRadius = 4f;
    private const float EyeOffsetX = 10f;
    /// <summary>
    /// Texture rows grow upward from the bottom, so the eyes at y = 38 sit above the centre at 32
    /// and the mouths sit below it.
    /// </summary>
    private const float EyeHeight = 38f;
    private const float MouthRadius = 13f;
    private const float MouthHalfWidth = 10f;
    /// <summary>
    /// The smile circle is centred at (32,30) with radius 13, so it reaches down to y = 17. Only
    /// the part below SmileCut (26) is drawn, which leaves a bottom arc.
    /// </summary>
    private const float SmileCenter = 30f;
    private const float SmileCut = 26f;
    /// <summary>
    /// The frown circle is centred at (32,8), so it reaches up to y = 21. Only the part above
    /// FrownCut (14) is kept, so the mouth bows upward.
    /// </summary>
    private const float FrownCenter = 8f;
    private const float FrownCut = 14f;
    private const float FlatMouthHeight = 20f;
    /// <summary>
    /// The left brow runs from (15,49) to (27,44), sloping down toward the middle; the right brow
    /// mirrors it.
    /// </summary>
    private const float BrowOuter = 17f;
    private const float BrowInner = 5f;
    private const float BrowOuterHeight = 49f;
    private const float BrowInnerHeight = 44f;

    private static readonly Color Happy = new(0.56f, 0.80f, 0.45f);
    private static readonly Color Worried = new(0.96f, 0.72f, 0.32f);
    private static readonly Color Angry = new(0.90f, 0.36f, 0.30f);

    public Sprite Clean { get; }
    public Sprite Suspect { get; }
    public Sprite Cheater { get; }

    public FaceSprites()
    {
        Clean = Create(PlayerStanding.Clean, Happy);
        Suspect = Create(PlayerStanding.Suspect, Worried);
        Cheater = Create(PlayerStanding.Cheater, Angry);
    }

    public Sprite Of(PlayerStanding standing)
    {
        return standing switch
        {
            PlayerStanding.Suspect => Suspect,
            PlayerStanding.Cheater => Cheater,
            _ => Clean
        };
    }

    private Sprite Create(PlayerStanding standing, Color fill)
    {
        var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.HideAndDontSave
        };
        var pixels = new Color[Size * Size];
        for (var row = 0; row < Size; row++)
        for (var col = 0; col < Size; col++)
        {
            var sum = Color.clear;
            for (var sy = 0; sy < Supersample; sy++)
            for (var sx = 0; sx < Supersample; sx++)
                sum += Sample(new Vector2(col + (sx + 0.5f) / Supersample, row + (sy + 0.5f) / Supersample),
                    standing, fill);
            pixels[row * Size + col] = sum / (Supersample * Supersample);
        }

        texture.SetPixels(pixels);
        texture.Apply(false, true);
        var sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }

    private Color Sample(Vector2 point, PlayerStanding standing, Color fill)
    {
        var distance = (point - new Vector2(Center, Center)).magnitude;
        if (distance > Radius) return Color.clear;
        // The rim band runs from 25.5 to 28 units out from the centre; features are inked on top
        // of the fill.
        return distance > Radius - Outline || IsFeature(point, standing) ? UiPalette.Ink : fill;
    }

    private bool IsFeature(Vector2 point, PlayerStanding standing)
    {
        // Both eyes use a strict comparison, so each is a disc of radius 4 at x = 22 and x = 42.
        if ((point - new Vector2(Center - EyeOffsetX, EyeHeight)).sqrMagnitude < EyeRadius * EyeRadius ||
            (point - new Vector2(Center + EyeOffsetX, EyeHeight)).sqrMagnitude < EyeRadius * EyeRadius ||
            (standing == PlayerStanding.Cheater && OnBrow(point)))
            return true;
        // Rejects points more than 11.3 units (10 + 1.3) from the centre line; this also trims the
        // ends of the arcs.
        if (Mathf.Abs(point.x - Center) > MouthHalfWidth + Stroke / 2f) return false;
        return standing switch
        {
            PlayerStanding.Suspect => Mathf.Abs(point.y - FlatMouthHeight) < Stroke / 2f &&
                                      Mathf.Abs(point.x - Center) < MouthHalfWidth,
            PlayerStanding.Cheater => OnArc(point, FrownCenter, point.y > FrownCut),
            _ => OnArc(point, SmileCenter, point.y < SmileCut)
        };
    }

    private bool OnArc(Vector2 point, float centerHeight, bool inside)
    {
        var distance = (point - new Vector2(Center, centerHeight)).magnitude;
        // inside selects which half of the circle counts; a point is on the arc when its distance
        // lies within 1.3 of radius 13.
        return inside && Mathf.Abs(distance - MouthRadius) < Stroke / 2f;
    }

    private bool OnBrow(Vector2 point)
    {
        return SegmentDistance(point, new Vector2(Center - BrowOuter, BrowOuterHeight),
                   new Vector2(Center - BrowInner, BrowInnerHeight)) < Stroke / 2f ||
               SegmentDistance(point, new Vector2(Center + BrowOuter, BrowOuterHeight),
                   new Vector2(Center + BrowInner, BrowInnerHeight)) < Stroke / 2f;
    }

    private float SegmentDistance(Vector2 point, Vector2 start, Vector2 end)
    {
        var span = end - start;
        var t = Mathf.Clamp01(Vector2.Dot(point - start, span) / span.sqrMagnitude);
        return (point - (start + span * t)).magnitude;
    }
}
