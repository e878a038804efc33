// Stand-in for I2 Localization's LocalizationManager: the languages the game's tables carry, by code and by name.
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly Dictionary<string, string> languages = new Dictionary<string, string>
        {
            { "en", "English" },
            { "es", "Spanish" },
            { "pt", "Portuguese" },
            { "ru", "Russian" },
            { "it", "Italian" },
            { "fr", "French" },
            { "de", "German" },
        };

        public static string GetLanguageFromCode(string code)
        {
            string language;
            return code != null && languages.TryGetValue(code, out language) ? language : null;
        }

        /// <summary>
        /// Both flags are ignored here and only exact names in this table match, whereas I2 can
        /// match a name with its region discarded.
        /// </summary>
        public static bool HasLanguage(string language, bool allowDiscartingRegion, bool initialize)
        {
            return language != null && languages.ContainsValue(language);
        }
    }
}
