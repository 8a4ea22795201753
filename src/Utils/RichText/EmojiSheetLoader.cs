/*
 * Builds TextMeshPro emoji sprite assets from a PNG grid plus a JSON definition kept under
 * images/emojis in the plugin's data folder. LoadSingle checks the files and the shader, reads the
 * definition with LitJson and decodes the texture. It then creates an EmojiSpriteSheet, which
 * sizes the grid from the texture and fills a TMP_SpriteAsset whose list slot for each sprite is
 * its row-major cell index. Lookups by ASCII text or name search the groups in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using TMPro;
using UnityEngine;

namespace SolleVel.Utils.RichText;

public class EmojiSheetLoader
{
    /// <summary>
    /// Row and Column are 1-based cell positions; row 1 is the top row of the image.
    /// </summary>
    [Serializable]
    public class EmojiSpriteDefinition
    {
        public int Row;
        public int Column;
        public string Name;
        public string Ascii;
    }

    [Serializable]
    public class EmojiSpriteSheetGroup
    {
        public string Name;
        public List<EmojiSpriteDefinition> Sprites;
        
        public EmojiSpriteDefinition GetSpriteDefinitionByAscii(string ascii)
        {
            // Matches when the searched text occurs anywhere inside Ascii, so one Ascii string can
            // hold several forms, and a fragment also matches: "-)" finds a sprite whose Ascii is
            // ":-)". The first sprite in list order wins.
            return Sprites.FirstOrDefault(s => s.Ascii != null && s.Ascii.Contains(ascii));
        }
        
        public EmojiSpriteDefinition GetSpriteDefinitionByName(string name)
        {
            // Only an exact name matches; the first one in list order is returned.
            return Sprites.FirstOrDefault(s => s.Name == name);
        }
        
        public List<EmojiSpriteDefinition> FindSpriteDefinitionsByName(string name)
        {
            // Substring match: "cat" returns both "cat" and "cat_face", in list order.
            return Sprites.FindAll(s => s.Name.Contains(name));
        }
    }

    [Serializable]
    public class EmojiSpriteSheetDefinition
    {
        /// <summary>
        /// Width and height in pixels of each square cell; LoadSingle rejects values of zero or
        /// below.
        /// </summary>
        public int SpriteSize;
        public List<EmojiSpriteSheetGroup> Groups;
    }

    /// <summary>
    /// Pairs a parsed definition with the TMP_SpriteAsset built from it; Rows and Columns come from
    /// the texture size, not from the JSON.
    /// </summary>
    public class EmojiSpriteSheet
    {
        public EmojiSpriteSheetDefinition Definition;
        public TMP_SpriteAsset Asset;
        public int Rows;
        public int Columns;

        public EmojiSpriteSheet(EmojiSpriteSheetDefinition definition, Texture2D texture, Shader shader)
        {
            Definition = definition;
            // Integer division drops partial cells: a 100-pixel-wide sheet with SpriteSize 32
            // gives 3 columns.
            Columns = texture.width / definition.SpriteSize;
            Rows = texture.height / definition.SpriteSize;
            // Must run after Columns and Rows are set, since the asset's slot count and index
            // checks use them.
            InitializeSpriteAsset(texture, shader);
        }

        public EmojiSpriteDefinition GetSpriteDefinitionByAscii(string ascii)
        {
            // Groups are searched in definition order, and the first group with a match wins.
            foreach (var group in Definition.Groups)
            {
                var sprite = group.GetSpriteDefinitionByAscii(ascii);
                if (sprite != null)
                {
                    return sprite;
                }
            }

            return null;
        }

        public EmojiSpriteDefinition GetSpriteDefinitionByName(string name)
        {
            foreach (var group in Definition.Groups)
            {
                var sprite = group.GetSpriteDefinitionByName(name);
                if (sprite != null)
                {
                    return sprite;
                }
            }

            return null;
        }
        
        public List<EmojiSpriteDefinition> FindSpriteDefinitionsByName(string name)
        {
            var sprites = new List<EmojiSpriteDefinition>();
            foreach (var group in Definition.Groups)
            {
                sprites.AddRange(group.FindSpriteDefinitionsByName(name));
            }

            return sprites;
        }

        /// <summary>
        /// Returns -1 when no sprite has that exact name.
        /// </summary>
        public int GetSpriteIndexByName(string name)
        {
            var sprite = GetSpriteDefinitionByName(name);
            
            if (sprite != null)
            {
                return GetSpriteIndex(sprite);
            }

            return -1;
        }

        /// <summary>
        /// Gives a 0-based row-major index: with 8 columns, Row 2 and Column 3 give 1 * 8 + 2 = 10.
        /// </summary>
        public int GetSpriteIndex(EmojiSpriteDefinition sprite)
        {
            return (sprite.Row - 1) * Columns + (sprite.Column - 1);
        }

        public int GetSpriteXOffset(EmojiSpriteDefinition sprite)
        {
            // Gives the left edge of the cell in pixels: Column 3 with size 32 starts at x = 64.
            return (sprite.Column - 1) * Definition.SpriteSize;
        }

        public int GetSpriteYOffset(EmojiSpriteDefinition sprite)
        {
            // Gives the distance from the image top to the bottom edge of the row: row 1 with size
            // 32 gives 32.
            return sprite.Row * Definition.SpriteSize;
        }
        
        private void InitializeSpriteAsset(Texture2D texture, Shader shader)
        {
            var material = new Material(shader);
            // The TextMeshPro sprite shader draws straight from the sheet texture.
            material.mainTexture = texture;

            Asset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            Asset.spriteSheet = texture;
            Asset.material = material;
            Asset.spriteInfoList = new List<TMP_Sprite>();
            
            // Pre-filled with nulls so each sprite can be stored at its own cell index; cells with
            // no definition stay null.
            for (var i = 0; i < Columns * Rows; i++)
            {
                Asset.spriteInfoList.Add(null);
            }

            foreach (var group in Definition.Groups)
            {
                foreach (var sprite in group.Sprites)
                {
                    // Positions outside the 1..Columns and 1..Rows grid are logged and skipped,
                    // which also keeps the computed index inside the list.
                    if (sprite.Column < 1 || sprite.Row < 1 || sprite.Column > Columns || sprite.Row > Rows)
                    {
                        Plugin.Logger.LogError($"Invalid [column x row] position for sprite \"{sprite.Name}\". Column and row values must be from 1 up to [{Columns} x {Rows}]");
                        continue;
                    }
                    
                    var spriteIndex = GetSpriteIndex(sprite);

                    var tmpSprite = new TMP_Sprite();
                    tmpSprite.id = spriteIndex;
                    tmpSprite.name = sprite.Name;
                    // The cell index serves as both id and unicode value, matching the <sprite=N>
                    // index that RichTextFormatter writes.
                    tmpSprite.unicode = spriteIndex;
                    tmpSprite.x = GetSpriteXOffset(sprite);
                    // TMP measures y from the texture bottom, so with height 256, size 32 and row
                    // 1 this gives 256 - 32 = 224, the bottom edge of the top row.
                    tmpSprite.y = Asset.spriteSheet.height - GetSpriteYOffset(sprite);
                    tmpSprite.width = Definition.SpriteSize;
                    tmpSprite.height = Definition.SpriteSize;
                    tmpSprite.xOffset = 0;
                    // Raises the glyph by 80% of its size relative to the baseline: 25.6 pixels
                    // for a 32-pixel cell.
                    tmpSprite.yOffset = Definition.SpriteSize * 0.8f;
                    tmpSprite.xAdvance = Definition.SpriteSize;
                    tmpSprite.scale = 1f;
                    
                    if (spriteIndex > (Columns * Rows) - 1)
                    {
                        Plugin.Logger.LogError($"Calculated sprite index {spriteIndex} for sprite \"{sprite.Name}\" exceeds the maximum index of {Asset.spriteInfoList.Count - 1}. Check the column and row values for this sprite.");
                        continue;
                    }
                    
                    // When two definitions share a cell, the later one overwrites the earlier.
                    Asset.spriteInfoList[spriteIndex] = tmpSprite;
                }
            }
        }
    }

    /// <summary>
    /// Returns null, after logging, when either file is missing, the shader is not available or the
    /// JSON is unusable; on success the caller owns the new texture, material and asset.
    /// </summary>
    public EmojiSpriteSheet LoadSingle(string spriteSheetName)
    {
        string imagesPath = System.IO.Path.Combine(Plugin.GetImagesPath(), "emojis");
        
        string spriteSheetJsonPath = System.IO.Path.Combine(imagesPath, $"{spriteSheetName}.json");
        string spriteSheetImagePath = System.IO.Path.Combine(imagesPath, $"{spriteSheetName}.png");

        if (!File.Exists(spriteSheetJsonPath))
        {
            Plugin.Logger.LogError($"JSON file not found at: {spriteSheetJsonPath}");
            return null;
        }
        
        if (!File.Exists(spriteSheetImagePath))
        {
            Plugin.Logger.LogError($"Image file not found at: {spriteSheetImagePath}");
            return null;
        }
        
        var shader = Shader.Find("TextMeshPro/Sprite");
        if (shader == null)
        {
            Plugin.Logger.LogError("Could not find TextMeshPro/Sprite shader!");
            return null;
        }

        string jsonString = File.ReadAllText(spriteSheetJsonPath);
        // LitJson maps JSON keys onto the public fields by name.
        var emojiSpriteSheetDefinition = JsonMapper.ToObject<EmojiSpriteSheetDefinition>(jsonString);

        // Rejects a null definition, a null Groups list, or a SpriteSize of zero or below, which
        // would otherwise divide by zero in the EmojiSpriteSheet constructor.
        if (emojiSpriteSheetDefinition is not { Groups: not null } || emojiSpriteSheetDefinition.SpriteSize <= 0)
        {
            Plugin.Logger.LogError($"Failed to deserialize sprite sheet JSON: {spriteSheetJsonPath}");
            return null;
        }

        var spriteSheetBytes = File.ReadAllBytes(spriteSheetImagePath);
        // The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's own size.
        // The texture has no mipmaps.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Trilinear;
        ImageConversion.LoadImage(texture, spriteSheetBytes);

        var emojiSpriteSheet = new EmojiSpriteSheet(emojiSpriteSheetDefinition, texture, shader);
        
        // The count is Columns * Rows slots, empty cells included, not the number of defined
        // sprites.
        Plugin.Logger.LogInfo($"Successfully created sprite sheet with {emojiSpriteSheet.Asset.spriteInfoList.Count} sprites!");
        return emojiSpriteSheet;
    }
}
