/*
 * Carries four strings, named icon, text, text_parameters and text_tooltip, and converts them to
 * and from a positional message of four string slots and a keyed database object. Equality,
 * hashing and Copy all work over the same four fields in the same order.
 */
using ServiceMessages;
using Common;


namespace Messages {
	public class UnitPowerVisualStat {
		public string icon = string.Empty;
		public string text = string.Empty;
		public string text_parameters = string.Empty;
		public string text_tooltip = string.Empty;

		public UnitPowerVisualStat() {
		}

		public void Serialize(ServiceMessages.Message message) {
			message.Add(icon);
			message.Add(text);
			message.Add(text_parameters);
			message.Add(text_tooltip);
		}

		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Reads four consecutive string slots in the order Serialize writes them; starting at
		/// offset 0, it leaves offset at 4.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			icon = message.GetString(offset++);
			text = message.GetString(offset++);
			text_parameters = message.GetString(offset++);
			text_tooltip = message.GetString(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject ret = new Persistence.DatabaseObject();
			ret.Set("icon", icon);
			ret.Set("text", text);
			ret.Set("text_parameters", text_parameters);
			ret.Set("text_tooltip", text_tooltip);
			return ret;
		}

		/// <summary>
		/// An absent key yields an empty string, so an empty database object sets all four fields
		/// to empty.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			icon = dbObject.GetString("icon", string.Empty);
			text = dbObject.GetString("text", string.Empty);
			text_parameters = dbObject.GetString("text_parameters", string.Empty);
			text_tooltip = dbObject.GetString("text_tooltip", string.Empty);
		}

		public override bool Equals(object other) {
			UnitPowerVisualStat el = other as UnitPowerVisualStat;
			if(el == null){
				return false;
			}

			// string.Equals with one argument compares ordinally and case-sensitively, so text
			// differing only in case is unequal.
			bool result =  (icon.Equals(el.icon))
 && (text.Equals(el.text))
 && (text_parameters.Equals(el.text_parameters))
 && (text_tooltip.Equals(el.text_tooltip));

			return result;
		}

		/// <summary>
		/// Uses the same start of 13 and multiplier of 7 as the other messages, over the same
		/// fields Equals compares; each field is dereferenced, so all four are expected to be
		/// non-null.
		/// </summary>
		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + icon.GetHashCode();
			hash = (hash * 7) + text.GetHashCode();
			hash = (hash * 7) + text_parameters.GetHashCode();
			hash = (hash * 7) + text_tooltip.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Serializes into a new message and parses it back from offset 0 into a fresh instance.
		/// </summary>
		public UnitPowerVisualStat Copy() {
			Message message = Message.Create("UnitPowerVisualStat");
			this.Serialize(message);
			UnitPowerVisualStat copy = new UnitPowerVisualStat();
			uint offset = 0;
			copy.ParseFromMessage(message, ref offset);
			return copy;
		}
	}
}
