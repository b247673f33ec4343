// Stand-in of Unity's textures, sprites, materials and canvases (UnityEngine.Texture2D, Sprite, Material, Canvas,
// CanvasGroup): they hold what is set; nothing is drawn.
using System;

namespace UnityEngine;

public enum TextureFormat
{
    RGBA32 = 4
}

public enum FilterMode
{
    Bilinear = 1
}

public enum TextureWrapMode
{
    Clamp = 1
}

public enum SpriteMeshType
{
    FullRect = 0
}

public enum RenderMode
{
    ScreenSpaceOverlay = 0
}

public enum TextAnchor
{
    MiddleLeft = 3
}

public class Texture : Object
{
    public virtual int width { get; }

    public virtual int height { get; }

    public FilterMode filterMode { get; set; }

    public TextureWrapMode wrapMode { get; set; }
}

public sealed class Texture2D : Texture
{
    Color[] _pixels;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width;
        this.height = height;
        _pixels = new Color[width * height];
    }

    public override int width { get; }

    public override int height { get; }

    /// <summary>Keeps a copy, so what was painted can be read back.</summary>
    public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

    public Color[] GetPixels() => (Color[])_pixels.Clone();

    /// <summary>
    /// Empty: Unity uploads the pixels here, and makeNoLongerReadable then stops GetPixels; here
    /// they stay readable.
    /// </summary>
    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
    }
}

public sealed class Sprite : Object
{
    Sprite(Texture2D texture)
    {
        this.texture = texture;
    }

    public Texture2D texture { get; }

    /// <summary>
    /// Keeps only the texture; Unity also uses rect and pivot.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite(texture);

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
        SpriteMeshType meshType, Vector4 border) => new Sprite(texture);
}

public class Material : Object
{
    Material()
    {
    }

    public Material(Material source)
    {
        mainTexture = source?.mainTexture;
    }

    public Texture mainTexture { get; set; }

    internal static Material Default() => new Material();
}

public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }

    public int sortingOrder { get; set; }

    /// <summary>1 unless the host sets another; never 0.</summary>
    public float scaleFactor { get; set; } = 1f;

    /// <summary>
    /// New on each call; Unity returns one shared material.
    /// </summary>
    public static Material GetDefaultCanvasMaterial() => Material.Default();
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
}
