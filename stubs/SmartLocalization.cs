// Stand-in for the SmartLocalization library: the text of a key, read from the strings file that ships in
// the game's resources (Resources/Localization/strings.txt, KEY=VALUE lines); null for a missing key.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        public static LanguageManager Instance = new LanguageManager();

        private Dictionary<string, string> m_texts = Resources.Load<TextAsset>("Localization/strings").text
            .Split('\n').Where(line => line.Contains('=')).Select(line => line.Trim().Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);

        public string GetTextValue(string key)
        {
            string text;
            m_texts.TryGetValue(key, out text);
            return text;
        }
    }
}
