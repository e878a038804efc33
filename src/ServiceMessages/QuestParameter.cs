/*
 * Holds one quest parameter: an enum type, a string value and two int states. Its conversions to
 * Message slots and to DatabaseObject fields, and its field-by-field equality, follow the same
 * pattern as ConditionProgress.
 */
namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplayAttribute("{type} {value}")]
	public class QuestParameter
	{
		
		public Model.QuestParameters.Type type = default(Model.QuestParameters.Type);
		
		public string value = string.Empty;
		
		public int stateA = default(int);
		
		public int stateB = default(int);
		
		public QuestParameter ()  {
		}
		
		public void Serialize(Message message) {
			// A parameter always takes exactly four slots with the type first as an int, so a
			// reader moves offset on by four.
			message.Add((int)type);
			message.Add(value);
			message.Add(stateA);
			message.Add(stateB);
		}
		
		public void ParseFromMessage(Message message,ref uint offset) {
			// Casting back from int accepts any number, including one that names no member of the
			// enum.
			this.type = (Model.QuestParameters.Type)message.GetInt(offset++);
			this.value = message.GetString(offset++);
			this.stateA = message.GetInt(offset++);
			this.stateB = message.GetInt(offset++);
		}
		
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("type", (int)type);
			dbObject.Set("value", value);
			dbObject.Set("stateA", stateA);
			dbObject.Set("stateB", stateB);
			return dbObject;
		}
		
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			// Missing keys fall back to 0, an empty string and 0, so an empty DatabaseObject gives
			// the enum's zero value.
			this.type = (Model.QuestParameters.Type)dbObject.GetInt("type", 0);
			this.value = dbObject.GetString("value", string.Empty);
			this.stateA = dbObject.GetInt("stateA", default(int));
			this.stateB = dbObject.GetInt("stateB", default(int));
		}
		
		public override bool Equals(object other) {
			var p = other as QuestParameter;
			if (p == null) return false;
			return type.Equals(p.type)	&&	value.Equals(p.value)	&&	stateA.Equals(p.stateA)	&&	stateB.Equals(p.stateB);
		}
		public override int GetHashCode() {
			var hash = 13;
			hash = (hash * 7) + this.type.GetHashCode();
			hash = (hash * 7) + this.value.GetHashCode();
			hash = (hash * 7) + this.stateA.GetHashCode();
			hash = (hash * 7) + this.stateB.GetHashCode();
			return hash;
		}
	}
}
