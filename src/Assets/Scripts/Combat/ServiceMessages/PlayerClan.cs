/*
 * Carries a player's clan membership (id, name, banner and credentials) and converts it to and
 * from a positional Message and a flat string dictionary. Message entries are read back in the
 * order written, advancing the caller's offset; credentials travel as their integer value.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplay("{name} ({id})")]
	public class PlayerClan
	{
		public string id = string.Empty;
		public string name = string.Empty;
		public string banner = string.Empty;
		public Model.Clans.Credentials credentials;

		public PlayerClan()
		{
		}

		public void Serialize(Message message)
		{
			message.Add(this.id);
			message.Add(this.name);
			message.Add(this.banner);
			message.Add((int)this.credentials);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetString(offset++);
			this.name = message.GetString(offset++);
			this.banner = message.GetString(offset++);
			this.credentials = (Model.Clans.Credentials)message.GetInt(offset++);
		}

		public void SerializeIntoDictionary(string prefix, Dictionary<string, string> d)
		{
			// The marker key lets DeserializeFromDictionary tell a stored clan from none. Every
			// key shares the prefix, and Add throws if the same prefix is written twice into one
			// dictionary.
			d.Add(prefix + "NOT_NULL", string.Empty);
			d.Add(prefix + "id", id);
			d.Add(prefix + "name", name);
			d.Add(prefix + "banner", banner);
			d.Add(prefix + "credentials", ((int)credentials).ToString());
		}

		public static PlayerClan DeserializeFromDictionary(string prefix, Dictionary<string, string> d)
		{
			// Without the marker null is returned; with it, every other key must exist and
			// credentials must parse as an integer, or the indexer or int.Parse throws.
			if (!d.ContainsKey(prefix + "NOT_NULL")) return null;
			PlayerClan obj = new PlayerClan();
			obj.id = d[prefix + "id"];
			obj.name = d[prefix + "name"];
			obj.banner = d[prefix + "banner"];
			obj.credentials = (Model.Clans.Credentials)int.Parse(d[prefix + "credentials"]);
			return obj;
		}

		public override bool Equals(object other)
		{
			var val = other as PlayerClan;
			if (val == null)
				return false;
			return this.id.Equals(val.id) && this.name.Equals(val.name) && this.banner.Equals(val.banner) && this.credentials.Equals(val.credentials);
		}

		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + id.GetHashCode();
			hash = (hash * 7) + name.GetHashCode();
			hash = (hash * 7) + banner.GetHashCode();
			hash = (hash * 7) + credentials.GetHashCode();
			return hash;
		}
	}
}
