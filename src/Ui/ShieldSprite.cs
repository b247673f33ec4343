/*
 * Renders a 64-pixel shield sprite in code: an ink ring, a steel fill and a white check stroke.
 * The constructor takes 16 supersamples per pixel and averages them, which anti-aliases the edges.
 * Each sample goes through Sample, which tests the point against the shield outline twice, once at
 * full size and once shrunk by the ring width, and then against the two check segments. Texture
 * rows run bottom-up, so Tip is the low point and Top is the flat upper edge.
 */
using UnityEngine;

namespace PeakSentinel.Ui
{
    /// <summary>
    /// The rule sheet's shield emblem, drawn in code like the settings cog: an ink ring,
    /// a steel field inside it and a stroke-weight check in the middle, anti-aliased and
    /// supersampled. Painted in code so the mod ships no image asset.
    /// </summary>
    public sealed class ShieldSprite
    {
        private const int Size = 64;
        private const int Supersample = 4;
        /// <summary>
        /// All shape constants are in pixel units of the 64×64 texture, with x measured from the
        /// left and y from the bottom.
        /// </summary>
        private const float Center = 32f;
        private const float HalfWidth = 22f;
        private const float Top = 58f;
        private const float Shoulder = 34f;
        private const float Tip = 4f;
        private const float Outline = 3f;
        private const float Stroke = 3.4f;

        public ShieldSprite()
        {
            // This texture has no mipmaps, and filtering is bilinear with clamped edges.
            Texture2D texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            // HideAndDontSave keeps the texture through scene loads and out of saved scenes, so
            // nothing unloads it automatically.
            texture.hideFlags = HideFlags.HideAndDontSave;

            Color[] pixels = new Color[Size * Size];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    Color total = Color.clear;
                    for (int subY = 0; subY < Supersample; subY++)
                    {
                        for (int subX = 0; subX < Supersample; subX++)
                        {
                            // Sub-sample offsets are 0.125, 0.375, 0.625 and 0.875 within each
                            // pixel, so the 4×4 grid is centred in the pixel.
                            Vector2 point = new Vector2(
                                x + (subX + 0.5f) / Supersample,
                                y + (subY + 0.5f) / Supersample);
                            total += Sample(point);
                        }
                    }
                    // Dividing by 16 averages the samples; a pixel with 8 of 16 samples inside the
                    // shield gets half alpha.
                    pixels[(y * Size) + x] = total / (Supersample * Supersample);
                }
            }

            texture.SetPixels(pixels);
            // The second argument drops the CPU-side copy after upload, so the pixels cannot be
            // read or set again.
            texture.Apply(false, true);
            // The pivot is at the sprite's centre.
            Sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
            Sprite.hideFlags = HideFlags.HideAndDontSave;
        }

        public Sprite Sprite { get; }

        private static readonly Color Steel = new Color(0.34f, 0.58f, 0.86f, 1f);
        private static readonly Vector2 CheckStart = new Vector2(21f, 33f);
        private static readonly Vector2 CheckCorner = new Vector2(29f, 24f);
        private static readonly Vector2 CheckEnd = new Vector2(44f, 43f);

        private Color Sample(Vector2 point)
        {
            // Order matters here: outside the full outline is transparent, and the band between
            // full size and the 3-pixel inset is the ink ring. Only the inner area can show steel
            // or the check.
            if (!Inside(point, 0f)) return Color.clear;
            if (!Inside(point, Outline)) return UiPalette.Ink;

            if (!OnCheck(point)) return Steel;

            return Color.white;
        }

        private bool Inside(Vector2 point, float inset)
        {
            // The inset lowers the top edge and raises the tip by the same amount it narrows the
            // sides.
            if (point.y > Top - inset || point.y < Tip + inset) return false;

            // Below the shoulder the shield tapers to a point along a square-root curve.
            float half = point.y >= Shoulder
                ? HalfWidth
                : HalfWidth * Mathf.Sqrt((point.y - Tip) / (Shoulder - Tip));
            // For example, at y = 19, halfway between Tip and Shoulder, the half width is 22·√0.5
            // ≈ 15.6, so x from about 16.4 to 47.6 is inside.
            return Mathf.Abs(point.x - Center) <= half - inset;
        }

        private bool OnCheck(Vector2 point)
        {
            // A point counts as on the check when it is within half the stroke width (1.7) of
            // either segment.
            return SegmentDistance(point, CheckStart, CheckCorner) < Stroke / 2f
                || SegmentDistance(point, CheckCorner, CheckEnd) < Stroke / 2f;
        }

        private float SegmentDistance(Vector2 point, Vector2 start, Vector2 end)
        {
            Vector2 axis = end - start;
            // Projecting onto the segment and clamping t to 0–1 measures to the nearest endpoint
            // beyond the ends, which gives the stroke round caps. This divides by zero if start
            // equals end.
            float t = Mathf.Clamp01(Vector2.Dot(point - start, axis) / axis.sqrMagnitude);
            return (point - (start + (axis * t))).magnitude;
        }
    }
}
