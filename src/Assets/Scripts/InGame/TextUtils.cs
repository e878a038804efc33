/*
 * Static string helpers for parsing and display. Every ParseFlags overload funnels into the
 * IEnumerable version with a token transform, which ORs together the values of the enum members
 * whose names match the tokens; string inputs are first stripped of whitespace and split. The
 * remaining helpers format collections and dictionaries as braced text, recover placeholder values
 * from text built with a numbered template, capitalise a first letter and render a TimeSpan in
 * compact units.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace InGame.Utils {
	internal static class TextUtils {

		/// <summary>
		/// Thresholds in seconds for Format(TimeSpan): 300 s is 5 minutes and 172800 s is 2 days.
		/// </summary>
		public const int THRESHOLD_DISPLAY_SECONDS = 5 * 60;
		public const int THRESHOLD_DISPLAY_DAYS = 2 * 24 * 60 * 60;

		public static string Identity(string s) {
			return s;
		}

		/// <summary>
		/// Copies the characters that are not in chars into a buffer of the original length and
		/// returns its first j characters. For example, "a b\n" with ' ' and '\n' gives "ab". Null
		/// is returned unchanged.
		/// </summary>
		public static string RemoveChars(this string s, params char[] chars) {
			if (s == null) {
				return s;
			}
			int n = s.Length;
			char[] newStr = new char[n];
			int j = 0;
			for (int i = 0; i < n; i++) {
				char c = s[i];
				if (!chars.Contains(c)) {
					newStr[j++] = c;
				}
			}
			return new string(newStr, 0, j);
		}

		public static int ParseFlags<T>(string source, char[] separators,
											Func<string, string> transformTokens) where T : struct, IConvertible {

			// Whitespace is removed before splitting, so " A | B " becomes "A|B" and splits into A
			// and B.
			source = RemoveChars(source, new char[] { ' ', '\n', '\r', '\t' });
			return ParseFlags<T>(source.Split(separators), transformTokens);
		}

		public static int ParseFlags<T>(IEnumerable<string> source, bool ignoreMisses = false)
												where T : struct, IConvertible {
			return ParseFlags<T>(source, Identity, ignoreMisses);
		}

		public static int ParseFlags<T>(IEnumerable<string> source, Func<string, string> transformTokens,
			bool ignoreMisses = false) where T : struct, IConvertible {

			Type t = typeof(T);

			// The generic constraint cannot require an enum, so the check is made at run time.
			if (!t.IsEnum) {
				throw new ArgumentException("ParseFlags expected an enumerated type, got " + typeof(T) + ".");

			}

			int result = 0;
			Array values = Enum.GetValues(t);
			List<string> names = Enum.GetNames(t).ToList();

			// Empty tokens are skipped, so "A,,B" parses as A and B.
			foreach (string token in source.Where(s => !String.IsNullOrEmpty(s))) {
				string fixedToken = transformTokens(token);
				// Matching is by exact, case-sensitive name. The index found in GetNames also
				// selects the value in GetValues, since both list members in the same order.
				int index = names.IndexOf(fixedToken);
				if (index < 0) {
					if (! ignoreMisses ) {
						Common.Logger.LogWarning(string.Format("Unknown enum flag {1} (from {0})", token, fixedToken));
					}
				}
				else {
					// For example, with A=1, B=2 and C=4, the input "A|C" gives 5.
					result |= (int)values.GetValue(index);
				}
			}
			return result;
		}

		public static int ParseFlags<T>(IEnumerable<string> source)
												where T : struct, IConvertible {
			return ParseFlags<T>(source, Identity, false);
		}

		public static int ParseFlags<T>(string source, Func<string, string> transformTokens)
												where T : struct, IConvertible {
			return ParseFlags<T>(source, new[] { ',', '|', ';', ' ' }, transformTokens);
		}

		public static int ParseFlags<T>(string source, char[] separators)
												where T : struct, IConvertible {
			return ParseFlags<T>(source, separators, Identity);
		}

		public static int ParseFlags<T>(string source)
												where T : struct, IConvertible {
			return ParseFlags<T>(source, new[] { ',', '|', ';', ' ' }, Identity);
		}

		public static string Format<T>(this IEnumerable<T> list, string open = "{", string close = "}", string separator = ", ") {
			return FormatConvert(list, t => t.ToString(), open, close, separator);
		}

		/// <summary>
		/// Renders [1,2,3] as "{1, 2, 3}" and an empty list as "{}". The list is enumerated more
		/// than once.
		/// </summary>
		public static string FormatConvert<T>(this IEnumerable<T> list, Func<T, string> f, string open = "{", string close = "}", string separator = ", ") {
			string ret = open;
			if (list.Any()) {
				ret += f(list.First());
				foreach (var item in list.Skip(1)) {
					ret += separator + f(item);
				}
			}
			ret += close;
			return ret;
		}

		/// <summary>
		/// "The quick brown {0} jumps over the {1} dog", "The quick brown fox jumps over the lazy dog" ->
		///			(0, "fox"), (1, "lazy")
		/// </summary>
		public static Dictionary<int, string> ScanFormat(string template, string str) {
			List<int> indexes = new List<int>();
			// Records the placeholder numbers in the order they appear in the template.
			for (Match m = Regex.Match(template, @"\{[0-9]+\}"); m.Success; m = m.NextMatch()) {
				indexes.Add(int.Parse(m.Value.Substring(1, m.Value.Length - 2)));
			}
			// Escapes the listed regex metacharacters so that the template's literal text matches
			// literally.
			template = Regex.Replace(template, @"[\\\^\$\.\|\?\*\+\(\)]", m => @"\" + m.Value);
			// Each placeholder becomes a lazy capture group, and the pattern is anchored at both
			// ends.
			string regexPattern = "^" + Regex.Replace(template, @"\{[0-9]+\}", "(.*?)") + "$";
			Regex r = new Regex(regexPattern);
			Match match = r.Match(str);
			Dictionary<int, string> dictionary = new Dictionary<int, string>();
			// Without a match, Groups.Count is 1 and the dictionary comes back empty. A
			// placeholder number used twice keeps the later capture.
			for (int i = 1; i < match.Groups.Count; i++) {
				dictionary[indexes[i - 1]] = match.Groups[i].Value;
			}
			return dictionary;
		}

		public static string FormatDictionary<K, V>(Dictionary<K, V> dictionary) {
			string ret = "{";
			foreach (var kv in dictionary) {
				ret += string.Format("({0}: {1}) ", kv.Key, kv.Value);
			}
			// For example, the entries 1→a and 2→b give "{(1: a) (2: b)}"; TrimEnd removes the
			// space after the last pair, and an empty dictionary gives "{}".
			return ret.TrimEnd() + "}";
		}

		public static string FormatDictionary<K, V>(Dictionary<K, V> dictionary, Func<K, string> fk, Func<V, string> fv) {
			string ret = "{";
			foreach (var kv in dictionary) {
				ret += string.Format("({0}: {1}) ", fk(kv.Key), fv(kv.Value));
			}
			return ret.TrimEnd() + "}";
		}

		public static string FirstCaps(string src) {
			if (!String.IsNullOrEmpty(src)) {
				char[] letters = src.ToCharArray();
				// Turns "abc" into "Abc". Null or empty input is returned as it is.
				letters[0] = char.ToUpperInvariant(letters[0]);
				return new string(letters);
			}
			return src;
		}

		public static int ParseEnum<T>(string source, bool ignoreMiss = true) where T : struct, IConvertible {
			// Unknown names are ignored by default, so a miss yields 0 with no warning.
			return ParseFlags<T>(source.AsSingleElement(), Identity, ignoreMiss);
		}

		public static string Format(this TimeSpan t) {
			// Over 2 days: "3d 5h". From 5 minutes with at least an hour: total hours plus
			// minutes, e.g. "26h 07m", and exactly 2 days gives "48h 00m". From 5 minutes below an
			// hour: "12m". Under 5 minutes: "3m 05s", or "45s" when there are no whole minutes.
			return string.Format(
				t.TotalSeconds > TextUtils.THRESHOLD_DISPLAY_DAYS ? "{0}d {2}h" :
				t.TotalSeconds >= TextUtils.THRESHOLD_DISPLAY_SECONDS ? (t.TotalHours >= 1 ? "{1}h {4:00}m" : "{3}m") :
				t.Minutes != 0 ? "{3}m {6:00}s" : "{5}s",
				(int)t.TotalDays, (int)t.TotalHours, t.Hours, (int)t.TotalMinutes, t.Minutes, (int)t.TotalSeconds, t.Seconds);
		}

	}
}
