/*
 * Builds one lookup per language from TSV text. In each row, column 0 is the text id, column 1 is
 * skipped, and columns from index 2 on map in order onto the languages array. Localize falls back
 * to the id itself.
 */
using System;
using System.Collections.Generic;

using Common;
using ServiceMessages;

namespace Lanes
{
	public class LocalizationParser
	{
		private Dictionary<string, Dictionary<string, string>> data;
		/// <summary>
		/// Array order must match column order from column 2. A row with more than nine columns
		/// overruns this array.
		/// </summary>
		private string[] languages = new string[] { "en", "es", "pt", "ru", "it", "fr", "de" };

		public LocalizationParser(string tsv)
		{
			// initalize structure
			data = new Dictionary<string, Dictionary<string, string>>();
			foreach (string lang in languages)
			{
				data.Add(lang, new Dictionary<string, string>());
			}

			// parse file
			var dict = TSV.Parse(tsv);
			foreach (var d in dict)
			{
				var list = d.Value as List<object>;
				foreach (List<object> row in list)
				{
					var tid = row[0].ToString();
					if (string.IsNullOrEmpty(tid))
						continue;

					// A duplicate tid makes Add throw, and so does an overrun of the languages
					// array. The error is logged and the rest of that row is dropped; languages
					// already added for it stay.
					try
					{
						for (int i = 2; i < row.Count; i++)
						{
							var lang = languages[i - 2];
							data[lang].Add(tid, row[i].ToString());
						}
					}
					catch (Exception x)
					{
						Logger.LogError("LocalizationParser : ERROR parsing tid=" + tid + " : " + x.Message);
					}
				}
			}
		}

		/// <summary>
		/// Returns null for a language that is not in the array.
		/// </summary>
		public Dictionary<string, string> GetDictionary(string language)
		{
			if (!data.ContainsKey(language))
			{
				return null;
			}

			return data[language];
		}

		/// <summary>
		/// Returns tid when the language is unknown, the id is missing or the translation is empty,
		/// so an untranslated text shows its id.
		/// </summary>
		public string Localize(string tid, string language)
		{
			Dictionary<string, string> dic = GetDictionary(language);

			if ((dic != null) && dic.ContainsKey(tid))
			{
				string str = dic[tid];
				if (!string.IsNullOrEmpty(str))
				{
					return str;
				}
			}

			return tid;
		}
	}
}
