/*
 * Keeps a UI Text label translated and its font suited to the current language. Each label stores
 * a file, key and format arguments, and looks its string up through LanguageService.GetFromFile.
 * Start resolves the Text component, sets the font and subscribes to LanguageService.Changed. When
 * AutoInitialization is on and both file and key are set, Start also translates the text once.
 * SetText records file, key and arguments so that ChangeLanguage, run on each Changed event, can
 * repeat the lookup with the new language, and OnDestroy unsubscribes. LanguageInfo wraps a
 * language name and compares instances by that name alone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Language
{
    public class LanguageInfo : IEquatable<LanguageInfo>
    {
        public string Name;

        public LanguageInfo() { }

        public LanguageInfo(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Equality rests on Name only; other must be non-null, because other.Name is read without
        /// a check.
        /// </summary>
        public bool Equals(LanguageInfo other)
        {
            return other.Name == this.Name;
        }

        public static readonly LanguageInfo English = new LanguageInfo("English");
    }

    [RequireComponent(typeof(Text))]
    [AddComponentMenu("Language/LanguageText")]
    public class LanguageText : MonoBehaviour
    {
        public bool AutoInitialization = true;
        [HideInInspector]
        public string Language;
        [HideInInspector]
        public string File;
        [HideInInspector]
        public string Key;
        [HideInInspector]
        public string Value;

        public Style.TextStyle Style;

        /// <summary>
        /// Resolves the Text component lazily, so callers can use this property before Start has
        /// run.
        /// </summary>
        public Text Text
        {
            get
            {
                if (lb == null) {
                    this.Init();
                }
                return lb;
            }
        }

        private void Start()
        {
            this.Init();
            this.SetFont();
            LanguageService.Changed += this.ChangeLanguage;
            if (string.IsNullOrEmpty(File) || string.IsNullOrEmpty(Key))
            {
                return;
            }
            if (AutoInitialization)
            {
                // The label's existing text is passed as the fallback, so text authored in the
                // scene is what the lookup receives as its default.
                this.lb.text = LanguageService.GetFromFile(File, Key, this.lb.text, this.formatArgs);
            }
        }

        public void SetFont()
        {
            // Title has its own fonts for Russian and Chinese, and the default case has one for
            // Chinese; Digital and Compatible use a single font whatever the language.
            switch (Style) {
            case global::Style.TextStyle.Title:
                if (LanguageService.Instance.Language.Name.Equals ("Russian")) {
                    Text.font = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Font>("fonts", "els", "Fonts/els");
                } else if (LanguageService.Instance.Language.Name.Equals ("Chinese")) {
                    Text.font = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Font>("fonts", "china_b", "Fonts/china_b");
                } else {
                    Text.font = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Font>("fonts", "tongyong_a", "Fonts/tongyong_a");    
                }
                    break;
            case global::Style.TextStyle.Digital:
                Text.font = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Font> ("fonts", "LuckiestGuy", "Fonts/LuckiestGuy");
                break;
            case global::Style.TextStyle.Compatible:
                Text.font = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Font>("fonts", "tongyong_b", "Fonts/tongyong_b");
                break;
            default:
                if (LanguageService.Instance.Language.Name.Equals ("Chinese")) {
                    Text.font = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Font>("fonts", "China", "Fonts/China");
                } else {
                    Text.font = JallaRio.Framework.Manager.PrefabManager.AbInstantiate<Font>("fonts", "tongyong_b", "Fonts/tongyong_b");    
                }
                    break;
            }


        }

        /// <summary>
        /// These static overloads find the LanguageText on the given object and forward to the
        /// instance SetText; an object without that component makes GetComponent return null and
        /// the call throw.
        /// </summary>
        public static void SetText(UnityEngine.UI.Text me, string file, string key, string fallback, params object[] args)
        {
            me.GetComponent<LanguageText>().SetText(file, key, fallback, args);
        }

        public static void SetText(GameObject go, string file, string key, string fallback, params object[] args)
        {
            go.GetComponent<LanguageText>().SetText(file, key, fallback, args);
        }

        public static void SetText(LanguageText me, string file, string key, string fallback, params object[] args)
        {
            me.SetText(file, key, fallback, args);
        }

        public string SetText(string file, string key, string fallback = null, params object[] args)
        {
            this.Init();
            // File, Key and the arguments are kept so ChangeLanguage can translate the label again later.
            this.File = file;
            this.Key = key;
            this.formatArgs = args;
            // A null or empty fallback reuses the current label text, e.g. SetText("ui", "ok")
            // passes lb.text as the fallback.
            this.lb.text = LanguageService.GetFromFile(file, key, string.IsNullOrEmpty(fallback) ? this.lb.text : fallback, args);
            return this.lb.text;
        }

        private void OnDestroy()
        {
            // Removing the handler stops the static event from calling into this destroyed
            // component.
            LanguageService.Changed -= this.ChangeLanguage;
        }

        public void ChangeLanguage()
        {
            this.SetFont();
            if (string.IsNullOrEmpty(File) || string.IsNullOrEmpty(Key))
            {
                return;
            }
            // Repeats the lookup with the stored format arguments, passing the current,
            // already-translated text as the fallback.
            this.lb.text = LanguageService.GetFromFile(File, Key, lb.text, this.formatArgs);
        }

        private void Init()
        {
            if (this.lb == null)
            {
                lb = GetComponent<Text>();
            }
        }


        private Text lb;

        /// <summary>
        /// Empty by default, so a label set up only in the Inspector passes no format arguments.
        /// </summary>
        private object[] formatArgs = new object[0];
    }
}
