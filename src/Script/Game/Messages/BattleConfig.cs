/*
 * Holds a battle's scene id and campaign battle number, and moves them through messages, database
 * objects and name/value strings. Equals and GetHashCode both use these two fields.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplay("{sceneId} ({campaignBattle})")]
	public class BattleConfig
	{
		/// <summary>
		/// The same value that FromDatabaseObject gives when the scene id is missing.
		/// </summary>
		public string sceneId = "<und>";
		public int campaignBattle;

		public BattleConfig()
		{
		}

		public void Serialize(Message message)
		{
			message.Add(this.sceneId);
			message.Add(this.campaignBattle);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// Reads in Serialize's order, a string then an int, leaving offset two past where it
			// began.
			this.sceneId = message.GetString(offset++);
			this.campaignBattle = message.GetInt(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("sceneId", this.sceneId);
			dbObject.Set("campaignBattle", this.campaignBattle);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			this.sceneId = dbObject.GetString("sceneId", "<und>");
			this.campaignBattle = dbObject.GetInt("campaignBattle", 0);
		}

		/// <summary>
		/// The fields as "prefix + name" / value pairs (room properties).
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> SerializeAsStrings(string prefix)
		{
			// With the prefix "room_" and battle 3, the pairs are ("room_sceneId", sceneId) and
			// ("room_campaignBattle", "3"). The invariant culture keeps the number free of locale
			// formatting.
			yield return new KeyValuePair<string, string>(prefix + "sceneId", sceneId);
			yield return new KeyValuePair<string, string>(prefix + "campaignBattle", campaignBattle.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Reads the fields from "name=value" pairs separated by ';' (the pairs of SerializeAsStrings with no prefix).
		/// </summary>
		public void DeserializeFromString(string str)
		{
			// For "sceneId=arena;campaignBattle=3" the fields become "arena" and 3. A pair without
			// '=' or with an unknown name is skipped, and a name that is absent keeps its current
			// value. A campaignBattle value that is not a number makes int.Parse throw.
			foreach (string pair in str.Split(';'))
			{
				int eq = pair.IndexOf('=');
				if (eq < 0) continue;
				string value = pair.Substring(eq + 1);
				switch (pair.Substring(0, eq))
				{
					case "sceneId": sceneId = value; break;
					case "campaignBattle": campaignBattle = int.Parse(value, CultureInfo.InvariantCulture); break;
				}
			}
		}

		public override bool Equals(object other)
		{
			var val = other as BattleConfig;
			if (val == null)
				return false;
			return this.sceneId.Equals(val.sceneId) && this.campaignBattle.Equals(val.campaignBattle);
		}

		public override int GetHashCode()
		{
			int hash = 13;
			// Hashes the same two fields that Equals compares, so equal configs get equal hashes.
			hash = (hash * 7) + sceneId.GetHashCode();
			hash = (hash * 7) + campaignBattle.GetHashCode();
			return hash;
		}
	}
}
