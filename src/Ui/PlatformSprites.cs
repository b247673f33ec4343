/*
 * Rasterizes three white icons, a monitor, a gamepad and a phone, once in the constructor, and
 * hands them out by platform family with a matching tint. Each shape is a predicate over points in
 * pixel units on the 32 by 32 grid, with y pointing up, built from boxes, rounded boxes, discs and
 * capsules. Draw samples the predicate into the sprite's alpha, and the tint is applied by
 * colouring the Image that shows it.
 */
using Portningsbolaget.Platforms;
using UnityEngine;

namespace PeakSentinel.Ui;

/// <summary>Vector icons for the player platforms, drawn once into memory.</summary>
public sealed class PlatformSprites
{
    private const int Size = 32;
    /// <summary>
    /// Samples per axis, so each pixel averages 16 samples and alpha moves in steps of 1/16.
    /// </summary>
    private const int Supersample = 4;

    private readonly Sprite _monitor;
    private readonly Sprite _gamepad;
    private readonly Sprite _phone;

    public PlatformSprites()
    {
        _monitor = Draw(IsMonitor);
        _gamepad = Draw(IsGamepad);
        _phone = Draw(IsPhone);
    }

    /// <summary>
    /// Any family not listed here, None included, gets the monitor icon.
    /// </summary>
    public Sprite Of(PlatformUtility.PlatformFamily family)
        => family switch
        {
            PlatformUtility.PlatformFamily.PlayStation
                or PlatformUtility.PlatformFamily.Xbox
                or PlatformUtility.PlatformFamily.Switch => _gamepad,
            PlatformUtility.PlatformFamily.iOS
                or PlatformUtility.PlatformFamily.Android => _phone,
            _ => _monitor,
        };

    public Color TintOf(PlatformUtility.PlatformFamily family)
        => family switch
        {
            PlatformUtility.PlatformFamily.PlayStation => UiPalette.PlayStation,
            PlatformUtility.PlatformFamily.Xbox => UiPalette.Xbox,
            PlatformUtility.PlatformFamily.Switch => UiPalette.Switch,
            _ => UiPalette.Ink,
        };

    /// <summary>
    /// The inner rounded box is cut out of the outer one, which leaves only a screen frame.
    /// </summary>
    private bool IsMonitor(Vector2 point)
    {
        bool screen = InRoundedBox(point, 2f, 10f, 30f, 29f, 3f)
            && !InRoundedBox(point, 5f, 13f, 27f, 26f, 1f);
        bool stand = InBox(point, 13.5f, 5f, 18.5f, 10f);
        bool foot = InRoundedBox(point, 8f, 2f, 24f, 5.5f, 1.5f);
        return screen || stand || foot;
    }

    /// <summary>
    /// The cross and the button discs are subtracted from the body, so they show as holes in the
    /// pad.
    /// </summary>
    private bool IsGamepad(Vector2 point)
    {
        bool body = InRoundedBox(point, 4f, 13f, 28f, 25f, 6f)
            || NearSegment(point, new Vector2(9.5f, 17f), new Vector2(7.5f, 11f), 4.25f)
            || NearSegment(point, new Vector2(22.5f, 17f), new Vector2(24.5f, 11f), 4.25f);
        bool cross = InBox(point, 6.75f, 17.75f, 13.25f, 20.25f)
            || InBox(point, 8.75f, 15.75f, 11.25f, 22.25f);
        bool button = Within(point, 22f, 21.3f, 1.1f)
            || Within(point, 24.3f, 19f, 1.1f)
            || Within(point, 22f, 16.7f, 1.1f)
            || Within(point, 19.7f, 19f, 1.1f);
        return body && !cross && !button;
    }

    private bool IsPhone(Vector2 point)
    {
        bool body = InRoundedBox(point, 9f, 2f, 23f, 30f, 3f);
        bool screen = InBox(point, 11.5f, 6.5f, 20.5f, 26f);
        bool home = Within(point, 16f, 4.25f, 1.1f);
        return body && !screen && !home;
    }

    private bool InBox(Vector2 point, float left, float bottom, float right, float top)
        => point.x >= left && point.x <= right && point.y >= bottom && point.y <= top;

    /// <summary>
    /// Clamping the point into the box shrunk by radius gives the nearest point of that inner box,
    /// and the point counts as inside when it lies within radius of it, so only the corners curve.
    /// The gamepad body, 12 high with radius 6, ends up with fully round ends.
    /// </summary>
    private bool InRoundedBox(Vector2 point, float left, float bottom, float right, float top, float radius)
    {
        float x = Mathf.Clamp(point.x, left + radius, right - radius);
        float y = Mathf.Clamp(point.y, bottom + radius, top - radius);
        return InBox(point, left, bottom, right, top) && (point - new Vector2(x, y)).sqrMagnitude <= radius * radius;
    }

    private bool Within(Vector2 point, float x, float y, float radius)
        => (point - new Vector2(x, y)).sqrMagnitude <= radius * radius;

    /// <summary>
    /// t, clamped to 0..1, picks the closest point on the segment, so the shape is a capsule of the
    /// given radius.
    /// </summary>
    private bool NearSegment(Vector2 point, Vector2 from, Vector2 to, float radius)
    {
        Vector2 along = to - from;
        float t = Mathf.Clamp01(Vector2.Dot(point - from, along) / along.sqrMagnitude);
        return (point - (from + along * t)).sqrMagnitude <= radius * radius;
    }

    private Sprite Draw(System.Func<Vector2, bool> inside)
    {
        Texture2D texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.hideFlags = HideFlags.HideAndDontSave;

        Color[] pixels = new Color[Size * Size];
        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                int covered = 0;
                for (int sy = 0; sy < Supersample; sy++)
                {
                    for (int sx = 0; sx < Supersample; sx++)
                    {
                        // Samples sit at the centres of a 4 by 4 sub-grid, so pixel 0 is tested at
                        // 0.125, 0.375, 0.625 and 0.875 on each axis.
                        Vector2 point = new Vector2(x + (sx + 0.5f) / Supersample, y + (sy + 0.5f) / Supersample);
                        if (inside(point)) covered++;
                    }
                }
                // Colour stays white and only alpha varies: a pixel with 12 of its 16 samples
                // inside gets alpha 0.75.
                pixels[y * Size + x] = new Color(1f, 1f, 1f, covered / (float)(Supersample * Supersample));
            }
        }
        texture.SetPixels(pixels);
        // Uploads the texture without mipmaps and frees the CPU copy, so its pixels can't be read
        // back afterwards.
        texture.Apply(false, true);

        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f));
        sprite.hideFlags = HideFlags.HideAndDontSave;
        return sprite;
    }
}
