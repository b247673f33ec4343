/*
 * Rasterizes a 64×64 clover badge once, in the constructor, and wraps it in a sprite. Each pixel
 * averages a 4×4 grid of sub-samples, and Sample sorts each sub-sample into leaf, stem, ink
 * outline or transparent. The leaf region joins a central disc with, for each diagonal, two offset
 * circles and a tapered wedge reaching back to the middle. The stem is a quadratic Bezier
 * flattened into a polyline. The constructor fills both point tables (_stem and _ring) before the
 * pixel loop, because Sample reads them through OnStem and NearEdge.
 */
using UnityEngine;

namespace PeakSentinel.Ui;

/// <summary>A four-leaf clover with a stem, supersampled like the other badges.</summary>
public sealed class CloverSprite
{
    /// <summary>
    /// The texture is Size×Size pixels, and each pixel takes Supersample² sub-samples (16 here) to
    /// antialias its edges.
    /// </summary>
    private const int Size = 64;
    private const int Supersample = 4;

    // Leaf petals point at the quadrant corners; each is a pair of circles plus a lens to the middle.
    private static readonly Vector2 Middle = new(32f, 37f);
    /// <summary>
    /// Each lobe circle sits LobeReach along a diagonal and LobeSpread to one side of it. The
    /// upper-right pair, for example, centre 17 units along (1,1)/√2 and ±5.2 units across it.
    /// </summary>
    private const float LobeReach = 17f;
    private const float LobeSpread = 5.2f;
    private const float LobeRadius = 7.3f;
    private const float SideWidth = 1.15f;
    /// <summary>
    /// Exponent of the wedge's taper: below 1, the wedge widens quickly near the middle and more
    /// slowly toward the lobes.
    /// </summary>
    private const float SideCurve = 0.7f;
    /// <summary>
    /// The disc fills the middle, where all four wedges narrow to zero width.
    /// </summary>
    private const float HeartRadius = 3.2f;
    // Quadratic Bezier from the middle, bent through StemBend, down to the stem's end.
    private static readonly Vector2 StemBend = new(31f, 22f);
    private static readonly Vector2 StemEnd = new(21f, 6.5f);
    private const float StemWidth = 6f;
    /// <summary>
    /// Ink band thickness: a point inside the shape is drawn as ink when any point Outline away
    /// from it falls outside.
    /// </summary>
    private const float Outline = 2.5f;
    // Samples around the outline ring; 12 steps of ~30° keep the ink band even.
    private const int OutlineChecks = 12;
    // The stem curve is sampled as a dense polyline.
    private const int StemSteps = 24;

    /// <summary>
    /// Unit diagonals, one per leaf; InLeaf measures every point along and across each of them.
    /// </summary>
    private static readonly Vector2[] Leaves =
    {
        new Vector2(1, 1).normalized, new Vector2(-1, 1).normalized,
        new Vector2(-1, -1).normalized, new Vector2(1, -1).normalized
    };

    private static readonly Color Leaf = new(0.31f, 0.69f, 0.32f);
    private static readonly Color Stem = new(0.26f, 0.6f, 0.27f);
    /// <summary>
    /// StemSteps+1 points give StemSteps segments joined end to end, from Middle (progress 0) to
    /// StemEnd (progress 1).
    /// </summary>
    private readonly Vector2[] _stem = new Vector2[StemSteps + 1];
    private readonly Vector2[] _ring = new Vector2[OutlineChecks];

    public Sprite Sprite { get; }

    public CloverSprite()
    {
        for (var step = 0; step <= StemSteps; step++)
            _stem[step] = StemPoint(step / (float)StemSteps);
        for (var check = 0; check < OutlineChecks; check++)
        {
            // 360/12 = 30° per check, so check 3 lands at 90° and gives the offset (0, 2.5).
            var angle = 360f / OutlineChecks * check * Mathf.Deg2Rad;
            _ring[check] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Outline;
        }

        // No mip chain. HideAndDontSave keeps the texture out of the hierarchy, out of saved
        // scenes and out of unused-asset unloading.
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
                sum += Sample(new Vector2(col + (sx + 0.5f) / Supersample, row + (sy + 0.5f) / Supersample));
            // Colours are averaged with their alpha, so a pixel half inside the shape comes out
            // half transparent.
            pixels[row * Size + col] = sum / (Supersample * Supersample);
        }

        texture.SetPixels(pixels);
        // No mipmaps. Passing true drops the CPU-side copy, so the pixels can't be read back
        // afterwards.
        texture.Apply(false, true);
        Sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
        Sprite.hideFlags = HideFlags.HideAndDontSave;
    }

    private Color Sample(Vector2 point)
    {
        // Leaf is tested before stem, so the leaves cover the stem where it starts at Middle.
        if (InLeaf(point))
            return NearEdge(point, InLeaf) ? UiPalette.Ink : Leaf;
        if (OnStem(point))
            return NearEdge(point, OnStem) ? UiPalette.Ink : Stem;
        return Color.clear;
    }

    /// <summary>
    /// Returns true on the first ring offset that lands outside the shape, so the ink band lies
    /// just inside the boundary.
    /// </summary>
    private bool NearEdge(Vector2 point, System.Func<Vector2, bool> inside)
    {
        foreach (var offset in _ring)
            if (!inside(point + offset)) return true;
        return false;
    }

    private bool InLeaf(Vector2 point)
    {
        var rel = point - Middle;
        if (rel.magnitude <= HeartRadius) return true;
        foreach (var outward in Leaves)
        {
            // along is the projection onto the diagonal; cross is the projection onto that
            // diagonal turned 90° counter-clockwise.
            var along = Vector2.Dot(rel, outward);
            var cross = Vector2.Dot(rel, new Vector2(-outward.y, outward.x));
            if (new Vector2(along - LobeReach, cross - LobeSpread).magnitude <= LobeRadius ||
                new Vector2(along - LobeReach, cross + LobeSpread).magnitude <= LobeRadius)
                return true;
            // The region between the two lobes closing on the middle point.
            if (along >= 0 && along <= LobeReach &&
                Mathf.Abs(cross) <= 13.595f * Mathf.Pow(along / LobeReach, SideCurve))
                return true;
        }

        return false;
    }

    private bool OnStem(Vector2 point)
    {
        // A point is on the stem when it lies within half of StemWidth of any segment, so the stem
        // is 6 units wide.
        for (var step = 0; step < StemSteps; step++)
            if (SegmentDistance(point, _stem[step], _stem[step + 1]) <= StemWidth / 2f) return true;
        return false;
    }

    private Vector2 StemPoint(float progress)
    {
        var inverse = 1f - progress;
        // Quadratic Bezier (1−t)²P0 + 2(1−t)tP1 + t²P2. At t = 0.5 this gives 0.25·(32,37) +
        // 0.5·(31,22) + 0.25·(21,6.5) = (28.75, 21.875).
        return inverse * inverse * Middle + 2f * inverse * progress * StemBend + progress * progress * StemEnd;
    }

    private float SegmentDistance(Vector2 point, Vector2 start, Vector2 end)
    {
        var span = end - start;
        // t is the projection's fraction along the segment, clamped to 0..1 so the nearest point
        // never leaves the segment.
        var t = Mathf.Clamp01(Vector2.Dot(point - start, span) / span.sqrMagnitude);
        return (point - (start + span * t)).magnitude;
    }
}
