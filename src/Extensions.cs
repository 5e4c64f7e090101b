/*
 * String, texture and text-asset helpers. NL prefixes NOT_KEY so PopupManager shows the text as
 * given, ToSprite covers a whole texture with a centred pivot, and ToPairs reads key=value lines.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    internal const char NOT_KEY = '\u0001';

    public static string NL(this string text)
    {
        return NOT_KEY + text;
    }

    public static Sprite ToSprite(this Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    internal static Dictionary<string, string> ToPairs(this TextAsset asset)
    {
        Dictionary<string, string> pairs = new Dictionary<string, string>();
        foreach (string line in asset == null ? new string[0] : asset.text.Split('\n'))
        {
            // Lines without an equals sign, or starting with one, are skipped. The first equals
            // sign splits the line, so "A = b=c" maps A to b=c, and a repeated key keeps its last
            // value.
            int split = line.IndexOf('=');
            if (split > 0)
            {
                pairs[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
        }
        return pairs;
    }
}
