using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The chosen skin (PlayerPrefs SKIN, else the default skin): its vars, NAME=VALUE lines in
/// Resources/Skins/NAME.txt, and its sprites in Resources/Skins/NAME/. A skin chosen later is read on the
/// next use.
/// </summary>
public class SkinManager
{
    private static string s_sLoadedSkin = null;
    private static Dictionary<string, string> s_vars;
    private static Sprite[] s_arrSprites;

    private static void Load()
    {
        string skin = PlayerPrefs.GetString("SKIN", "default");
        if (skin == s_sLoadedSkin)
        {
            return;
        }

        s_vars = Resources.Load<TextAsset>("Skins/" + skin).text.Split('\n').Where(line => line.Contains('='))
            .Select(line => line.Trim().Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        s_arrSprites = Resources.LoadAll<Sprite>("Skins/" + skin).OrderBy(sprite => sprite.name, StringComparer.Ordinal).ToArray();
        s_sLoadedSkin = skin;
    }

    public static bool IsLoaded()
    {
        return s_sLoadedSkin != null;
    }

    public static bool HasVar(string name)
    {
        Load();
        return s_vars.ContainsKey(name);
    }

    public static string GetVar(string name)
    {
        Load();
        string value;
        s_vars.TryGetValue(name, out value);
        return value;
    }

    public static List<Sprite> GetAllSprites(string prefix)
    {
        Load();
        return s_arrSprites.Where(sprite => sprite.name.StartsWith(prefix)).ToList();
    }
}
