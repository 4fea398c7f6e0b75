using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Debug settings, NAME=VALUE lines in Resources/Debug/settings.txt; default(T) where a name is missing.
/// </summary>
public class DebugManager
{
    public static T Get<T>(string name)
    {
        string line = Resources.Load<TextAsset>("Debug/settings").text.Split('\n').FirstOrDefault(l => l.StartsWith(name + "="));
        return line == null ? default(T) : (T)Convert.ChangeType(line.Substring(name.Length + 1).Trim(), typeof(T), CultureInfo.InvariantCulture);
    }
}
