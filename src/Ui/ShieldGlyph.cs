using System.Collections.Generic;
using TMPro;
using UnityEngine;
using PeakSentinel.Ui;

namespace PeakSentinel.Ui
{
    /// <summary>
    /// The shield drawn inline in a TMP label: registers a sprite asset holding one
    /// sprite named "shield", so rich text can show it through a sprite tag.
    /// </summary>
    public sealed class ShieldGlyph
    {
        private const float Size = 64f;
        private const float Baseline = 52f;
        private const float Advance = 68f;
        private readonly ShieldSprite _shield = new ShieldSprite();

        public void Register()
        {
            Texture2D atlas = _shield.Sprite.texture;

            var asset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            asset.name = "PeakSentinelIcons";
            // Neither the asset nor its material is saved, shown in the hierarchy or unloaded as
            // an unused asset, so the glyph survives scene changes.
            asset.hideFlags = HideFlags.HideAndDontSave;
            asset.spriteSheet = atlas;
            asset.material = new Material(Canvas.GetDefaultCanvasMaterial()) { mainTexture = atlas };
            asset.material.hideFlags = HideFlags.HideAndDontSave;

            var list = new List<TMP_Sprite>();
            // A 64-unit sprite with an advance of 68 leaves 4 units before the next character; a y
            // offset of 52 sets it against the text baseline.
            list.Add(new TMP_Sprite
            {
                name = "shield",
                width = Size,
                height = Size,
                yOffset = Baseline,
                xAdvance = Advance,
                scale = 1.0f,
                sprite = _shield.Sprite
            });
            asset.spriteInfoList = list;
            asset.UpdateLookupTables(); // rebuilds spriteCharacterTable from spriteInfoList
            // Registered globally, so any TMP label can find the sprite by the name "shield"
            // without a sprite asset being set on it.
            MaterialReferenceManager.AddSpriteAsset(asset);
        }
    }
}
