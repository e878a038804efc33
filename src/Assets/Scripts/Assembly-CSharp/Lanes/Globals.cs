/*
 * Holds constant content file names, paths and server settings, and wraps the parser's globals
 * string dictionary in typed getters. A getter without a default indexes the dictionary directly,
 * so a missing key throws KeyNotFoundException. An overload with a default returns def only when
 * the key is absent; a present but malformed value still throws from Parse.
 */
using System;

namespace Lanes
{
	public class Globals
	{
		public const string MetaContentFile = "metagamecontent.tsv.gz";
		public const string ContentFile = "content.tsv.gz";
		public const string LocalizationFile = "localization.tsv.gz";
		public const string MetaContentURL = "/metagamecontent.tsv.gz";
		public const string ContentURL = "/content.tsv.gz";
		public const string MetaContentLocal = "/Content/metagamecontent.tsv.gz";
		public const string ContentLocal = "/Content/content.tsv.gz";
		public const string ContentUpdateURL = "http://" + MasterServerIP + "/lanes.json";
		public const string ContentBucket = "example.lanes.content.prod";

		public const string PhotonMasterAddress = "";

		public const string MasterServerIP = "content-proxy.example";
		public const string ServerIP = "a.game-server.example";

		public const string ServerVersion = "1.4";
		public const int QAVersion = 110;
		public const int DevVersion = 111;

		/// <summary>
		/// Each getter reads parser.globals when it is called, so it sees the dictionary's current
		/// contents.
		/// </summary>
		private MetaContentParser parser;

		public Globals(MetaContentParser parser)
		{
			this.parser = parser;
		}

		public int GetInt(string key)
		{
			// Parses with the current culture, unlike GetFloat.
			return Int32.Parse(parser.globals[key]);
		}

		public int GetInt(string key, int def)
		{
			return ContainsKey(key) ? GetInt(key) : def;
		}

		public uint GetUint(string key)
		{
			return UInt32.Parse(parser.globals[key]);
		}

		public uint GetUint(string key, uint def)
		{
			return ContainsKey(key) ? GetUint(key) : def;
		}

		public float GetFloat(string key)
		{
			// InvariantCulture makes "1.5" parse the same way in every locale.
			return Single.Parse(parser.globals[key], System.Globalization.CultureInfo.InvariantCulture);
		}

		public float GetFloat(string key, float def)
		{
			return ContainsKey(key) ? GetFloat(key) : def;
		}

		public string GetString(string key)
		{
			return parser.globals[key];
		}

		public string GetString(string key, string def)
		{
			return ContainsKey(key) ? GetString(key) : def;
		}

		/// <summary>
		/// Behaves exactly like GetString(key).
		/// </summary>
		public string Get(string key)
		{
			return parser.globals[key];
		}

		public bool ContainsKey(string key)
		{
			return parser.globals.ContainsKey(key);
		}
	}
}
