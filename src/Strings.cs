/*
 * Holds the panel's texts per key and locale code, and Get picks one for the locale selected in
 * Unity Localization, falling back to an entry with the same language part and then to English
 * before formatting arguments. The first Get call subscribes once to locale changes and passes
 * them on as LanguageChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace DevToolsUnlocked
{
    /// <summary>
    /// The panel's own words, in the game's languages.
    /// English is used whenever a language is missing.
    /// </summary>
    public static class Strings
    {
        public const string PanelRow = "PanelRow";

        private static readonly Dictionary<string, Dictionary<string, string>> Table =
            new Dictionary<string, Dictionary<string, string>>()
        {
            {
                PanelRow,
                new Dictionary<string, string>
                {
                    { "en", "Dev Tools Panel" },
                    { "zh-CN", "开发者工具面板" },
                    { "zh-TW", "開發者工具面板" },
                    { "fr", "Panneau des outils de dév" },
                    { "de", "Entwicklertools-Fenster" },
                    { "it", "Pannello strumenti dev" },
                    { "ja", "開発者ツールパネル" },
                    { "ko", "개발자 도구 패널" },
                    { "pl", "Panel narzędzi deweloperskich" },
                    { "pt-BR", "Painel de ferramentas de dev" },
                    { "ru", "Панель инструментов разработчика" },
                    { "es-MX", "Panel de herramientas de desarrollo" },
                    { "es-ES", "Panel de herramientas de desarrollo" },
                    { "sv", "Utvecklarverktyg" },
                    { "tr", "Geliştirici Araçları Paneli" },
                    { "uk", "Панель інструментів розробника" },
                }
            },
        };

        /// <summary>
        /// Raised only after Get has run once, because the subscription is made there.
        /// </summary>
        public static event Action LanguageChanged;

        /// <summary>The text in the game's current language, with {0}{1}... filled in the way string.Format does.</summary>
        public static string Get(string key, params object[] args)
        {
            EnsureSubscribed();
            // An unknown key comes back as the key itself.
            if (!Table.TryGetValue(key, out Dictionary<string, string> texts)) return key;

            string code = CurrentCode();
            string text = null;
            // A null code skips both lookups and gives English; a code without an exact entry
            // tries the language part, so "pt-PT" takes the "pt-BR" text and "es-AR" the first
            // "es" entry the loop yields.
            if (code != null && !texts.TryGetValue(code, out text))
            {
                string language = code.Split('-')[0];
                foreach (var pair in texts)
                {
                    if (pair.Key.Split('-')[0].Equals(language, StringComparison.OrdinalIgnoreCase)) { text = pair.Value; break; }
                }
            }
            // Every key must have an "en" entry, or this lookup throws.
            if (text == null) text = texts["en"];
            // With no arguments the text is returned as is, so braces in it stay literal.
            return args.Length == 0 ? text : string.Format(text, args);
        }

        private static string CurrentCode()
        {
            try
            {
                string code = LocalizationSettings.SelectedLocale?.Identifier.Code;
                if (string.IsNullOrEmpty(code)) return null;
                string[] part = code.Split('-');
                // "ZH-cn" becomes "zh-CN" and "FR" becomes "fr"; a three-part code such as
                // "zh-Hans-CN" is only lowercased, misses the exact lookup and matches by its "zh"
                // part.
                return part.Length == 2 ? part[0].ToLowerInvariant() + "-" + part[1].ToUpperInvariant() : code.ToLowerInvariant();
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Set only after subscribing succeeds, so a throw leaves it false and the next Get tries
        /// again.
        /// </summary>
        private static bool _subscribed;

        private static void EnsureSubscribed()
        {
            if (_subscribed) return;
            try
            {
                // The new locale passed by the event is ignored; listeners call Get again to read
                // the new text.
                LocalizationSettings.SelectedLocaleChanged += _ => LanguageChanged?.Invoke();
                _subscribed = true;
            }
            catch (Exception) { }
        }

    }
}
