/*
 * Describes an influence by id, type, radius, distance, flags, count, side, the object types in
 * units and block, and a sortFormula string, and converts it to and from a positional message and
 * a keyed database object. Every field is a scalar or string written as one slot, so an instance
 * always occupies exactly ten message slots. That fixed size matters to containers that parse it
 * inline through a shared offset. Enum fields are stored as their int values in both forms and
 * cast back when read.
 */
using ServiceMessages;
using Common;


namespace Messages {
	public class Influence {
		public string id = string.Empty;
		public Common.InfluenceType type = 0;
		public float radius = 0.0f;
		public float distance = 0.0f;
		public Common.InfluenceFlags flags = 0;
		public int count = 0;
		public Common.InfluenceSide side = 0;
		public Common.GameObjectType units = 0;
		public Common.GameObjectType block = 0;
		public string sortFormula = string.Empty;

		public Influence() {
		}

		public void Serialize(ServiceMessages.Message message) {
			message.Add(id);
			message.Add((int)type);
			message.Add(radius);
			message.Add(distance);
			message.Add((int)flags);
			message.Add(count);
			message.Add((int)side);
			message.Add((int)units);
			message.Add((int)block);
			message.Add(sortFormula);
		}

		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Slots run id at offset, then type, radius, distance, flags, count, side, units, block
		/// and sortFormula; starting at 0, offset ends at 10. This order must match Serialize
		/// exactly, or every later field is read from the wrong slot.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			id = message.GetString(offset++);
			type = (Common.InfluenceType)message.GetInt(offset++);
			radius = message.GetFloat(offset++);
			distance = message.GetFloat(offset++);
			flags = (Common.InfluenceFlags)message.GetInt(offset++);
			count = message.GetInt(offset++);
			side = (Common.InfluenceSide)message.GetInt(offset++);
			units = (Common.GameObjectType)message.GetInt(offset++);
			block = (Common.GameObjectType)message.GetInt(offset++);
			sortFormula = message.GetString(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject ret = new Persistence.DatabaseObject();
			ret.Set("id", id);
			ret.Set("type", (int)type);
			ret.Set("radius", radius);
			ret.Set("distance", distance);
			ret.Set("flags", (int)flags);
			ret.Set("count", count);
			ret.Set("side", (int)side);
			ret.Set("units", (int)units);
			ret.Set("block", (int)block);
			ret.Set("sortFormula", sortFormula);
			return ret;
		}

		/// <summary>
		/// The string and float fields fall back to defaults when a key is absent, while the enum
		/// fields are read through Value with no default.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			id = dbObject.GetString("id", string.Empty);
			type = (Common.InfluenceType)dbObject.GetInt("type").Value;
			radius = dbObject.GetFloat("radius", 0.0f);
			distance = dbObject.GetFloat("distance", 0.0f);
			flags = (Common.InfluenceFlags)dbObject.GetInt("flags").Value;
			count = dbObject.GetInt("count", 0);
			side = (Common.InfluenceSide)dbObject.GetInt("side").Value;
			units = (Common.GameObjectType)dbObject.GetInt("units").Value;
			block = (Common.GameObjectType)dbObject.GetInt("block").Value;
			sortFormula = dbObject.GetString("sortFormula", string.Empty);
		}

		/// <summary>
		/// Compares all ten fields; float.Equals treats two NaN values as equal, unlike ==, and
		/// string.Equals compares ordinally and case-sensitively.
		/// </summary>
		public override bool Equals(object other) {
			Influence el = other as Influence;
			if(el == null){
				return false;
			}

			bool result =  (id.Equals(el.id))
 && (type.Equals(el.type))
 && (radius.Equals(el.radius))
 && (distance.Equals(el.distance))
 && (flags.Equals(el.flags))
 && (count.Equals(el.count))
 && (side.Equals(el.side))
 && (units.Equals(el.units))
 && (block.Equals(el.block))
 && (sortFormula.Equals(el.sortFormula));

			return result;
		}

		/// <summary>
		/// Uses the same start of 13 and multiplier of 7 over the fields Equals compares, so equal
		/// instances hash alike; id and sortFormula are dereferenced here as in Equals, so they are
		/// expected to be non-null.
		/// </summary>
		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + id.GetHashCode();
			hash = (hash * 7) + type.GetHashCode();
			hash = (hash * 7) + radius.GetHashCode();
			hash = (hash * 7) + distance.GetHashCode();
			hash = (hash * 7) + flags.GetHashCode();
			hash = (hash * 7) + count.GetHashCode();
			hash = (hash * 7) + side.GetHashCode();
			hash = (hash * 7) + units.GetHashCode();
			hash = (hash * 7) + block.GetHashCode();
			hash = (hash * 7) + sortFormula.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Builds the copy by serializing into a new message and parsing it back from offset 0 into
		/// a fresh instance.
		/// </summary>
		public Influence Copy() {
			Message message = Message.Create("Influence");
			this.Serialize(message);
			Influence copy = new Influence();
			uint offset = 0;
			copy.ParseFromMessage(message, ref offset);
			return copy;
		}
	}
}
