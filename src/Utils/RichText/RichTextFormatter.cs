/*
 * Turns plain chat text into TextMeshPro rich text in two passes. The first pass splits on single
 * spaces and rewrites each word: a deck code becomes a "deck:" link, an http or https URL becomes
 * an underlined link, and a two- or three-character word that matches a sprite's ASCII becomes
 * that sprite. The second pass replaces :name: tokens outside existing links with the named
 * sprite. Link ids longer than the limit are stored under short "ref:N" keys that ResolveLinkId
 * maps back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Pixelplacement;
using SparkleServices;

namespace SolleVel.Utils.RichText;

public class RichTextFormatter
{
    private const int maxRichTextLinkIdLength = 120; // 128 according to the devs, but i wanna be safe
    
    private readonly EmojiSheetLoader.EmojiSpriteSheet _emojiSpriteSheet;
    public EmojiSheetLoader.EmojiSpriteSheet EmojiSpriteSheet => _emojiSpriteSheet;
    
    /// <summary>
    /// Maps each "ref:N" key to the full link id it replaced; entries are only added, never
    /// removed.
    /// </summary>
    private readonly Dictionary<string, string> _richTextLinkIdLookup = new();
    
    private readonly string _linkColor;
    public string LinkColor => _linkColor;

    public RichTextFormatter(EmojiSheetLoader.EmojiSpriteSheet emojiSpriteSheet, string linkColor)
    {
        _emojiSpriteSheet = emojiSpriteSheet;
        _linkColor = linkColor;
    }

    public string Format(string value)
    {
        // Null and empty input both give an empty string.
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // Splitting on ' ' alone keeps repeated spaces as empty words, which the Join below
        // restores.
        var words = value.Split(' ');
        for (var i = 0; i < words.Length; i++)
        {
            var word = words[i];

            // The deck check runs first, so a word that is a deck code is never treated as a URL
            // or emoji.
            if (Singleton<ServicesManager>.Instance.Inventory.CheckForDeckInString(word))
            {
                var linkId = ShortenLinkId("deck:" + word);
                words[i] = $"<link=\"{linkId}\"><mark={_linkColor}>{word}</mark></link>";
            }
            else if (Regex.IsMatch(word, "^(http|https)://") && Uri.IsWellFormedUriString(word.Replace("#", "%23"), UriKind.Absolute))
            {
                // Escaping '#' as %23 applied only to the well-formed check; the unescaped word is
                // still used as link id and visible text.
                var linkId = ShortenLinkId(word);
                words[i] = $"<link=\"{linkId}\"><mark={_linkColor}><u>{word}</u></mark></link>";
            }
            else if (word.Length >= 2 && word.Length <= 3)
            {
                // should match all emojis by their provided ascii representations
                var emoji = _emojiSpriteSheet.GetSpriteDefinitionByAscii(word);
                if (emoji != null)
                {
                    var spriteIndex = _emojiSpriteSheet.GetSpriteIndex(emoji);
                    // The sprite index addresses the slot EmojiSheetLoader filled; the
                    // "emoji+name" link id lets clicks identify the emoji.
                    words[i] = $"<link=\"emoji+{emoji.Name}\"><size=130%><sprite={spriteIndex}></size></link>";
                    continue;
                }
                
                words[i] = word;
            }
            else
            {
                words[i] = word;
            }
        }

        var result = string.Join(" ", words);
        // Links are matched first and kept as they are, so that only plain text gets emoji sprites.
        var regexp = new Regex(@"<link=""[^""]*"">.*?</link>|:([a-z0-9_]+):");
        result = regexp.Replace(result, match =>
        {
            // A match without group 1 is a whole link element, so it is returned unchanged; a
            // ":name:" inside link text is never replaced.
            if (!match.Groups[1].Success)
            {
                return match.Value;
            }

            var emojiName = match.Groups[1].Value;
            var emoji = _emojiSpriteSheet.GetSpriteDefinitionByName(emojiName);
            // Only lowercase letters, digits and underscores form a name; an unknown name such as
            // ":nope:" stays as typed.
            if (emoji != null)
            {
                var spriteIndex = _emojiSpriteSheet.GetSpriteIndex(emoji);
                return $"<link=\"emoji+{emoji.Name}\"><size=130%><sprite={spriteIndex}></size></link>";
            }

            return match.Value;
        });

        return result;
    }

    /// <summary>
    /// Ids that were never shortened are not in the table, so they come back as given.
    /// </summary>
    public string ResolveLinkId(string linkId)
    {
        if (_richTextLinkIdLookup.TryGetValue(linkId, out var resolvedLink))
        {
            return resolvedLink;
        }

        return linkId;
    }

    private string ShortenLinkId(string linkId)
    {
        if (linkId.Length <= maxRichTextLinkIdLength)
        {
            return linkId;
        }

        // Numbered from the table size: the first long link becomes "ref:0" and the next "ref:1";
        // the same long URL seen twice gets two keys.
        var shortened = "ref:" + _richTextLinkIdLookup.Count;
        _richTextLinkIdLookup[shortened] = linkId;

        return shortened;
    }
}
