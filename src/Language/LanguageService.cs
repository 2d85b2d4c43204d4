using System;
using System.Collections.Generic;
using JallaRio;
using JallaRio.Data;
using Newtonsoft.Json;
using UnityEngine;
using UUNI.Utilities;

namespace Language
{
    /// <summary>
    /// The game's texts. Each language is one JSON file, Resources/Language/&lt;Name&gt;.json, holding
    /// { "File": { "Key": "Text" } }, where File is the group the callers name ("UI", "Name",
    /// "Tips", ...). The current language is the ISO code saved by the settings screen (CryptoPrefs
    /// under Md5(Config.LanguageKey)); English when nothing is saved.
    /// </summary>
    public class LanguageService
    {
        private const string ResourceFolder = "Language/";

        /// <summary>
        /// Language name to ISO code, for the languages the game ships.
        /// </summary>
        private static readonly Dictionary<string, string> _isoCodes = new Dictionary<string, string>
        {
            { "English", "en" },
            { "Chinese", "zh" },
            { "Russian", "ru" },
        };

        private static LanguageService _instance;

        private Dictionary<string, Dictionary<string, string>> _texts =
            new Dictionary<string, Dictionary<string, string>>();

        private Dictionary<string, Dictionary<string, string>> _englishTexts =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Raised after LoadContent, so labels can translate themselves again.
        /// </summary>
        public static event Action Changed;

        /// <summary>
        /// Loads the texts on first use.
        /// </summary>
        public static LanguageService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LanguageService();
                    _instance.LoadContent();
                }
                return _instance;
            }
        }

        public LanguageInfo Language { get; private set; }

        /// <summary>
        /// Reads the saved language and loads its texts, with English behind them for keys the
        /// language lacks.
        /// </summary>
        public void LoadContent()
        {
            string isoCode = CryptoPrefs.GetString(Cryptography.Md5(Config.LanguageKey), string.Empty);
            Language = new LanguageInfo(IsoToLanguage(isoCode));
            _englishTexts = ReadTexts(LanguageInfo.English.Name);
            _texts = Language.Equals(LanguageInfo.English) ? _englishTexts : ReadTexts(Language.Name);
            if (Changed != null)
            {
                Changed();
            }
        }

        public static LanguageInfo GetCurrentLanguage()
        {
            return Instance.Language;
        }

        /// <summary>
        /// The ISO code of a language name; English ("en") for a name the game does not ship.
        /// </summary>
        public static string LanguageToIso(string name)
        {
            string isoCode;
            if (name != null && _isoCodes.TryGetValue(name, out isoCode))
            {
                return isoCode;
            }
            return _isoCodes[LanguageInfo.English.Name];
        }

        /// <summary>
        /// The text of file/key in the current language, else in English, else defaultValue, else
        /// the key itself; formatted with args when there are any.
        /// </summary>
        public static string GetFromFile(string file, string key, string defaultValue = null, params object[] args)
        {
            LanguageService service = Instance;
            string text;
            if (!Find(service._texts, file, key, out text) && !Find(service._englishTexts, file, key, out text))
            {
                text = defaultValue ?? key;
            }
            if (args != null && args.Length > 0)
            {
                text = string.Format(text, args);
            }
            return text;
        }

        private static bool Find(Dictionary<string, Dictionary<string, string>> texts, string file, string key, out string text)
        {
            text = null;
            Dictionary<string, string> group;
            return file != null && key != null && texts.TryGetValue(file, out group) && group.TryGetValue(key, out text);
        }

        private static string IsoToLanguage(string isoCode)
        {
            foreach (KeyValuePair<string, string> language in _isoCodes)
            {
                if (language.Value == isoCode)
                {
                    return language.Key;
                }
            }
            return LanguageInfo.English.Name;
        }

        private static Dictionary<string, Dictionary<string, string>> ReadTexts(string languageName)
        {
            TextAsset asset = Resources.Load<TextAsset>(ResourceFolder + languageName);
            if (asset == null)
            {
                Debug.LogWarning("No texts for language " + languageName);
                return new Dictionary<string, Dictionary<string, string>>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(asset.text);
        }
    }
}
