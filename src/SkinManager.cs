/*
 * Reads skin resources under Resources/Skin: key=value variables from vars.txt (loaded once and
 * cached), textures by name, and sprites by name prefix.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SkinManager
{
    private const string FOLDER = "Skin";
    private static Dictionary<string, string> s_vars;

    private static Dictionary<string, string> Vars
    {
        get
        {
            if (s_vars == null)
            {
                s_vars = Resources.Load<TextAsset>(FOLDER + "/vars").ToPairs();
            }
            return s_vars;
        }
    }

    public static bool HasVar(string name)
    {
        return Vars.ContainsKey(name);
    }

    public static string GetVar(string name)
    {
        // A missing name throws KeyNotFoundException, so test with HasVar first.
        return Vars[name];
    }

    public static bool HasTexture(string name)
    {
        // Loads the texture to test whether it exists.
        return GetTexture(name) != null;
    }

    public static Texture2D GetTexture(string name)
    {
        return Resources.Load<Texture2D>(FOLDER + "/" + name);
    }

    public static List<Sprite> GetAllSprites(string prefix)
    {
        List<Sprite> sprites = new List<Sprite>();
        foreach (Sprite sprite in Resources.LoadAll<Sprite>(FOLDER))
        {
            if (sprite.name.StartsWith(prefix))
            {
                sprites.Add(sprite);
            }
        }
        // Ordinal order puts names as Coin1, Coin10, Coin2.
        sprites.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return sprites;
    }
}
