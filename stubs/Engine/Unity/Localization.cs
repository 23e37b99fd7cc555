// Stand-in for Unity's Localization package (UnityEngine.Localization), written for this project's build and tests.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) => Code = code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public static Locale CreateLocale(string code) => new() { Identifier = new LocaleIdentifier(code), name = code };
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        /// <summary>
        /// Starts as a fresh "en" locale; in Unity the first selected locale comes from the
        /// project's locale selectors once localization has initialized.
        /// </summary>
        static Locale _selected = Locale.CreateLocale("en");
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => _selected;
            set
            {
                if (ReferenceEquals(value, _selected)) return;
                _selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.Localization.Components
{
    // Stand-in: Entries maps a locale code to the text shown on this GameObject's TMP_Text.
    public class LocalizeStringEvent : MonoBehaviour
    {
        public Dictionary<string, string> Entries = new();

        void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += Refresh;
            Refresh(LocalizationSettings.SelectedLocale);
        }

        void OnDisable() => LocalizationSettings.SelectedLocaleChanged -= Refresh;

        void Refresh(Locale locale)
        {
            var label = GetComponent<TMP_Text>();
            string code = locale?.Identifier.Code, text = null;
            if (label != null && ((code != null && Entries.TryGetValue(code, out text)) || Entries.TryGetValue("en", out text)))
                label.text = text;
        }
    }
}
