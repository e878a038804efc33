/*
 * Holds one unit's name, three levels, new flag and use count, and moves these six fields between
 * a positional Message, a database object and copies. A Message carries values by position only,
 * so Serialize and ParseFromMessage must keep the same field order. Copy depends on that round
 * trip. Equals and GetHashCode cover the same six fields.
 */
namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplay("{name} lvl {level}")]
	public class Unit
	{
		public string name = string.Empty;
		public int level;
		public int power_level;
		public int auto_level;
		public bool isNew;
		public int times_used;

		public Unit()
		{
		}

		public void Serialize(Message message)
		{
			// This order is the message layout. A new field must go at the same position in
			// ParseFromMessage.
			message.Add(this.name);
			message.Add(this.level);
			message.Add(this.power_level);
			message.Add(this.auto_level);
			message.Add(this.isNew);
			message.Add(this.times_used);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// Reads six consecutive slots starting at offset and leaves offset six further on, so
			// units stored back to back parse one after another.
			this.name = message.GetString(offset++);
			this.level = message.GetInt(offset++);
			this.power_level = message.GetInt(offset++);
			this.auto_level = message.GetInt(offset++);
			this.isNew = message.GetBoolean(offset++);
			this.times_used = message.GetInt(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("name", this.name);
			dbObject.Set("level", this.level);
			dbObject.Set("power_level", this.power_level);
			dbObject.Set("auto_level", this.auto_level);
			dbObject.Set("isNew", this.isNew);
			dbObject.Set("times_used", this.times_used);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Missing keys fall back to an empty name, zeros and false, the same values a new Unit
			// starts with.
			this.name = dbObject.GetString("name", string.Empty);
			this.level = dbObject.GetInt("level", 0);
			this.power_level = dbObject.GetInt("power_level", 0);
			this.auto_level = dbObject.GetInt("auto_level", 0);
			this.isNew = dbObject.GetBool("isNew", false);
			this.times_used = dbObject.GetInt("times_used", 0);
		}

		public override bool Equals(object other)
		{
			var val = other as Unit;
			if (val == null)
				return false;
			// The name comparison is ordinal and case-sensitive, so "Knight" and "knight" are
			// different units.
			return this.name.Equals(val.name) && this.level.Equals(val.level) && this.power_level.Equals(val.power_level)
				&& this.auto_level.Equals(val.auto_level) && this.isNew.Equals(val.isNew) && this.times_used.Equals(val.times_used);
		}

		public override int GetHashCode()
		{
			// unchecked lets the repeated multiply-and-add wrap around instead of throwing when it
			// overflows in a checked build.
			unchecked {
				var result = 13;
				result = (result * 7) + name.GetHashCode();
				result = (result * 7) + level.GetHashCode();
				result = (result * 7) + power_level.GetHashCode();
				result = (result * 7) + auto_level.GetHashCode();
				result = (result * 7) + isNew.GetHashCode();
				result = (result * 7) + times_used.GetHashCode();
				return result;
			}
		}

		public Unit Copy()
		{
			// The message is built only to be parsed back from offset 0, which yields a new Unit
			// with the same six values.
			var message = Message.Create("Unit");
			Serialize(message);
			var newObj = new Unit();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
	}
}
