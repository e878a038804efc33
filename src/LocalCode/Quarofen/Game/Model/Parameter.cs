/*
 * Parses and edits ability parameters kept as "name:value" strings in a list. Split turns one
 * comma-separated text into such a list. FindParameter looks up the first entry with a given name,
 * and the Parse helpers convert its value with invariant culture. They return the default when the
 * entry is missing or its value is empty. Parameters wraps one list and forwards to these helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using InGame.Utils;

namespace Common
{
    public class Parameter
    {
        public static float ParseFactor(List<string> parameters, string name, float defaultValue = 0)
        {
            float result = defaultValue;
            var factor = FindParameter(parameters, name);
            // An empty value and a missing entry both return defaultValue; a value that fails to
            // parse gives 0, because TryParse writes 0 on failure.
            if (factor == string.Empty) 
                return defaultValue;
            // A trailing percent sign turns the number into a fraction, so "50%" gives 0.5; a lone
            // "%" is parsed as it stands and fails.
            if (factor.Length > 1 && factor[factor.Length - 1] == '%')
            {
                float.TryParse(factor.Substring(0, factor.Length - 1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
                result /= 100f;
            }
            else float.TryParse(factor, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
            return result;
        }
        public static float ParseFloat(List<string> parameters, string name, float defaultValue = 0) {
            float result = defaultValue;
            var value = FindParameter(parameters, name);
            if (value == string.Empty)
                return defaultValue;
            float.TryParse(value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
            return result;
        }
        public static int ParseInt(List<string> parameters, string name, int defaultValue = 0) {
            int result = defaultValue;
            var value = FindParameter(parameters, name);
            if (value == string.Empty)
                return defaultValue;
            // Parsed as a plain integer, so a value such as 2.5 gives 0.
            int.TryParse(FindParameter(parameters, name), out result);
            return result;
        }
        public static bool ParseBool(List<string> parameters, string name, bool defaultValue = false) {
            int result = defaultValue ? 1 : 0;
            // A bare name with no colon in the list counts as true.
            if (parameters.Contains(name))
                return true;
            var value = FindParameter(parameters, name).ToLowerInvariant();
            if (value == string.Empty)
                return defaultValue;
            // Accepts yes or true in any case, or else a number above 0; "no", "false" and 0 all
            // give false.
            if( value == "yes" || value == "true")
                return true;
            int.TryParse(value, out result);
            return result > 0;
        }
        public static string ParseString(List<string> parameters, string name, string defaultValue = "") {
            var value = FindParameter(parameters, name);
            if (value == string.Empty)
                return defaultValue;
            return value;
        }
        public static T ParseEnum<T>(List<string> parameters, string name, T defaultValue) where T : struct, IConvertible {
            if (!typeof(T).IsEnum) {
                throw new ArgumentException("Precondition: 'T : Enum'");
            }
            var value = FindParameter(parameters, name);
            if (value == string.Empty)
                return defaultValue;
            // Enum.Parse here is case-sensitive and throws on a name the enum does not define.
            return (T) Enum.Parse(typeof(T), value);
        }
        /// <summary>
        /// Splits on commas outside double quotes, removes spaces outside quotes and strips all
        /// quote marks; a:1, b:"x, y" gives "a:1" and "b:x, y".
        /// </summary>
        public static List<string> Split(string s ) {
            if (s.Length <= 0)
                return new List<string>();

            int quoteCounter = 0;
            List<string> list = new List<string>();
            
            // Scans from the end, so removing characters and cutting off the tail leave the
            // indexes still to visit valid; quoteCounter is even whenever the scan is outside
            // quotes.
            for (int i = s.Length - 1; i >= 0; i--)
            {
                if (s[i] == '\"')
                {
                    quoteCounter++;
                    continue;
                }
                if (s[i] == ' ' && quoteCounter % 2 == 0)
                {
                    s = s.Remove(i, 1);
                    continue;
                }
                if (s[i] == ',' && quoteCounter % 2 == 0)
                {
                    s = s.Remove(i, 1);
                    // The text after the comma becomes an entry and is cut off, so the list is
                    // built last entry first and reversed at the end.
                    list.Add(s.Substring(i).Replace("\"", string.Empty));
                    s = s.Remove(i);
                }
            }
            list.Add(s.Replace("\"", string.Empty));
            list.Reverse();
            return list;
        }
        /// <summary>
        /// Returns the text after the first colon of the first entry whose name matches; entries
        /// without a colon are skipped, and no match gives an empty string.
        /// </summary>
        public static string FindParameter(List<string> parameters, string name) {
            foreach (var i in parameters) {
                var colon = i.IndexOf(':');
                if (colon >= 0 && i.Substring(0,colon) == name)
                    return i.Substring(colon + 1);
            }
            return string.Empty;
        }
        public static List<string> GetNames(List<string> parameters) {
            List<string> result = new List<string>();
            foreach (var i in parameters) {
                // An entry without a colon contributes the whole entry as its name.
                string[] parts = i.Split(':');
                result.Add(parts[0]);
            }
            return result;
        }
        public static void CapitalizeFirst(List<string> parameters) {
            for (int i = 0; i < parameters.Count; i++) {
                if (parameters[i].Length > 0) {
                    // Only the first character is upper-cased; empty entries are left alone.
                    parameters[i] = parameters[i].First().ToString().ToUpper() + parameters[i].Substring(1);
                }
            }
        }
        /// <summary>
        /// Substitutes replacement for token in each entry that contains it, then evaluates the
        /// value as an expression; damage:10*{L}% with 3 becomes damage:10*3%, and the text 10*3
        /// between the colon and the % is replaced by the result of MathEvaluator.Evaluate.
        /// </summary>
        public static List<string> Replace<T>(List<string> parameters, T replacement, string token = "{L}") {
            for (int i = 0; i < parameters.Count; i++)
            {
                var result = parameters[ i ];
                var tokenIdx = result.IndexOf(token);
                if( tokenIdx < 0 ) continue;
                var token_replacement = result.Replace(token, replacement.ToString());
                while( token_replacement[tokenIdx] != ':' ) tokenIdx--;
                tokenIdx++;
                var start = tokenIdx + 1;
                while( start < token_replacement.Length && token_replacement[start] != '%' ) start++;
                token_replacement = token_replacement.Substring(0, tokenIdx)
                        + MathEvaluator.Evaluate(token_replacement.Substring(tokenIdx, start - tokenIdx)).ToString(CultureInfo.InvariantCulture)
                        + token_replacement.Substring(start);
                parameters[i] = token_replacement;
            }
            return parameters;
        }

        internal static void Remove(List<string> list, string p) {
            var remove = p + ":";
            // Runs backwards so that RemoveAt does not skip the entry after a removed one.
            for(int i = list.Count - 1; i >= 0; --i)
                if(list[i].StartsWith(remove))
                    list.RemoveAt(i);
        }

        internal static bool Has(List<string> parameters, string name) {
            foreach(var p in parameters) {
                var arr = p.Split(':');
                // Compares the text before the first colon, so a bare name without a value also
                // counts.
                if(arr[0] == name) return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the first entry with the same name by param, or appends param when there is
        /// none.
        /// </summary>
        internal static void Assure(List<string> list, string param) {
            var parts = param.Split(':');
            var name = parts[0];
            for(int i = 0; i < list.Count; ++i) {
                var existingName = list[i].Split(':')[0];
                if(existingName == name) {
                    list[i] = param;
                    return;
                }
            }
            list.Add(param);
        }

        internal static string ToString(List<string> parameters) {
            return TextUtils.Format(parameters, "", "", ";");
        }
    }

    public class Parameters
    {
        private List<string> parameters;
        public Parameters() {
            parameters = new List<string>();
        }

        public Parameters(List<string> list) {
            // The given list is used directly, not copied, so changes made through Add show up in
            // the caller's list and the reverse.
            parameters = list;
        }
        
        public void Add(string key, string value) {
            parameters.Add(string.Format("{0}:{1}", key, value));
        }
        public void Add(string key, int value) {
            parameters.Add(string.Format("{0}:{1}", key, value));
        }
        public void Add(string key, float value) {
            // Floats are written with invariant culture, matching how ParseFloat reads them back.
            parameters.Add(string.Format(CultureInfo.InvariantCulture, "{0}:{1}", key, value));
        }
        public bool Contains(string name) {
            // An entry with an empty value counts as absent.
            return Parameter.FindParameter(parameters, name) != string.Empty;
        }

        public float ParseFloat(string name, float defaultValue = 0)
        {
            return Parameter.ParseFloat(parameters, name, defaultValue);
        }
        public int ParseInt(string name, int defaultValue = 0)
        {
            return Parameter.ParseInt(parameters, name, defaultValue);
        }
        public bool ParseBool(string name, bool defaultValue = false)
        {
            return Parameter.ParseBool(parameters, name, defaultValue);
        }

        public string ParseString(string name, string defaultValue = "")
        {
            return Parameter.ParseString(parameters, name, defaultValue);
        }
        public List<string> GetParameterNames() {
            return Parameter.GetNames(parameters);
        }
        public List<string> Get() {
            // Returns the wrapped list itself, so callers can change it in place.
            return parameters;
        }
    }
}
