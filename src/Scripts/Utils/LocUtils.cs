using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Lanes;

namespace InGame.Utils
{
    public static class LocUtils
    {
        const string LanguagePref = "language";
        const string DefaultLanguage = "en";

        static readonly Dictionary<SystemLanguage, string> systemLanguages = new Dictionary<SystemLanguage, string> {
            { SystemLanguage.English, "en" },
            { SystemLanguage.Spanish, "es" },
            { SystemLanguage.Portuguese, "pt" },
            { SystemLanguage.Russian, "ru" },
            { SystemLanguage.Italian, "it" },
            { SystemLanguage.French, "fr" },
            { SystemLanguage.German, "de" },
        };

        static LocalizationParser parser;
        static LocalizationParser shipped;

        public static bool Downloaded
        {
            get { return parser != null; }
        }

        /// <summary>
        /// Takes the localisation table (the TSV of localization.tsv.gz) once it is downloaded.
        /// </summary>
        public static void Load(string tsv)
        {
            parser = new LocalizationParser(tsv);
        }

        /// <summary>
        /// The player's choice if made, else the device's language, else English.
        /// </summary>
        public static string GetLanguage()
        {
            string language;
            if (!systemLanguages.TryGetValue(Application.systemLanguage, out language))
                language = DefaultLanguage;
            return PlayerPrefs.GetString(LanguagePref, language);
        }

        public static void SetLanguage(string language)
        {
            PlayerPrefs.SetString(LanguagePref, language);
        }

        /// <summary>
        /// The downloaded table, or until it comes the one the game ships with (Content/localization.tsv).
        /// </summary>
        static LocalizationParser Table
        {
            get
            {
                if (parser == null && shipped == null)
                    shipped = new LocalizationParser(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "localization.tsv")));
                return parser ?? shipped;
            }
        }

        public static bool HasKey(string tid)
        {
            Dictionary<string, string> strings = Table.GetDictionary(GetLanguage());
            return strings != null && strings.ContainsKey(tid);
        }

        /// <summary>
        /// The text of tid in the current language (else in English) with args put in its {0}, {1}...; tid itself
        /// when the table has no text for it.
        /// </summary>
        public static string Localize(this string tid, params object[] args)
        {
            string text = Table.Localize(tid, GetLanguage());
            if (text == tid)
                text = Table.Localize(tid, DefaultLanguage);
            return args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
