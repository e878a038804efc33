/*
 * One player's id, team and name, copied between the message format, a database record and value
 * equality. Serialize writes id, then team as an int, then name. ParseFromMessage reads those
 * three slots in the same order and moves the caller's offset past them, so the two must change
 * together. Missing database keys read back as id 0, team 0 and an empty name.
 */
using Common;

namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplay("{id} {username} ({team})")]
	public class PlayerConnectionData
	{
		public int id;
		public PlayerTeam team;
		public string username = string.Empty;

		public PlayerConnectionData()
		{
		}

		public void Serialize(Message message)
		{
			message.Add(this.id);
			message.Add((int)this.team);
			message.Add(this.username);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetInt(offset++);
			this.team = (PlayerTeam)message.GetInt(offset++);
			this.username = message.GetString(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", this.id);
			dbObject.Set("team", (int)this.team);
			dbObject.Set("username", this.username);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			this.id = dbObject.GetInt("id", 0);
			this.team = (PlayerTeam)dbObject.GetInt("team", 0);
			this.username = dbObject.GetString("username", string.Empty);
		}

		public override bool Equals(object other)
		{
			var val = other as PlayerConnectionData;
			if (val == null)
				return false;
			return this.id.Equals(val.id) && this.team.Equals(val.team) && this.username.Equals(val.username);
		}

		public override int GetHashCode()
		{
			// Folds the fields as ((13*7+id)*7+team)*7+name hash; overflow wraps in C#'s default
			// unchecked context.
			int hash = 13;
			hash = (hash * 7) + id.GetHashCode();
			hash = (hash * 7) + team.GetHashCode();
			hash = (hash * 7) + username.GetHashCode();
			return hash;
		}
	}
}
