/*
 * Holds one unit upgrade record (unit, upgrade id and start time) and converts it to and from a
 * positional Message and a keyed DatabaseObject. Serialize and ParseFromMessage must keep the same
 * field order, because parsing reads by index and advances the caller's shared offset. Equality
 * and hashing cover all three fields.
 */
using System;
using Common;

namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplay("{unit} ({upgrade_id})")]
	public class UnitUpgrade
	{
		public string unit = string.Empty;
		public string upgrade_id = string.Empty;
		public DateTime started = DateTime.UtcNow;

		public UnitUpgrade()
		{
		}

		public void Serialize(Message message)
		{
			message.Add(this.unit);
			message.Add(this.upgrade_id);
			// The start time goes into the message as a StringDate string, so ParseFromMessage
			// must read that entry back as a string.
			message.Add(StringDate.String(this.started));
		}

		/// <summary>
		/// Reads three consecutive entries from offset and leaves offset just past them, so the
		/// caller can parse the next object from the same message.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.unit = message.GetString(offset++);
			this.upgrade_id = message.GetString(offset++);
			this.started = StringDate.DateTime(message.GetString(offset++));
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("unit", this.unit);
			dbObject.Set("upgrade_id", this.upgrade_id);
			dbObject.Set("started", this.started);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			this.unit = dbObject.GetString("unit", string.Empty);
			this.upgrade_id = dbObject.GetString("upgrade_id", string.Empty);
			this.started = dbObject.GetDateTime("started", DateTime.UtcNow);
		}

		public override bool Equals(object other)
		{
			var val = other as UnitUpgrade;
			if (val == null)
				return false;
			return this.unit.Equals(val.unit) && this.upgrade_id.Equals(val.upgrade_id) && this.started.Equals(val.started);
		}

		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + unit.GetHashCode();
			hash = (hash * 7) + upgrade_id.GetHashCode();
			hash = (hash * 7) + started.GetHashCode();
			return hash;
		}
	}
}
