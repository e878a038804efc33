/*
 * Holds the saved progress of one quest: its parameter and stage lists, a locked flag, a timestamp
 * kept as text and a seenNextReady flag. The same fields travel through a positional Message,
 * where Serialize and the offset-taking ParseFromMessage must agree on order. They also travel
 * through a Persistence.DatabaseObject, and Copy round-trips them through a Message. Nested
 * QuestParameter and QuestStage items read and write their own slots through the shared offset.
 */
using System.Linq;

namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class QuestProgress
	{
		
		public string id = string.Empty;
		
		public System.Collections.Generic.List<QuestParameter> parameters = new System.Collections.Generic.List<QuestParameter>();
		
		public System.Collections.Generic.List<QuestStage> stages = new System.Collections.Generic.List<QuestStage>();
		
		public bool locked = default(bool);
		
		public string timestamp = string.Empty;
		
		public bool seenNextReady = default(bool);
		
		public QuestProgress ()  {
		}
		
		/// <summary>
		/// Layout is id, parameter count and parameters, stage count and stages, then locked,
		/// timestamp and seenNextReady. A null list is written as count 0 so later slots stay
		/// aligned.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(id);
			message.Add(parameters == null ? 0 : parameters.Count());
			if (parameters != null) foreach (var item in parameters) {
				item.Serialize(message);
			}
			message.Add(stages == null ? 0 : stages.Count());
			if (stages != null) foreach (var item in stages) {
				item.Serialize(message);
			}
			message.Add(locked);
			message.Add(timestamp);
			message.Add(seenNextReady);
		}
		
		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message,ref offset);
		}
		
		/// <summary>
		/// Reads in Serialize's order and moves offset past every slot, including those taken by
		/// nested items, so the caller resumes right after this quest. Because each list is cleared
		/// first, every element is a new instance.
		/// </summary>
		public void ParseFromMessage(Message message,ref uint offset) {
			this.id = (string)message.GetString(offset++);
			int count_parameters = (int)message.GetInt(offset++);
			if (parameters == null) parameters = new System.Collections.Generic.List<QuestParameter>();
			else parameters.Clear();
			for (uint i = 0; i < count_parameters; ++i) {
				QuestParameter item = null;
				if (parameters.Count > i) item = parameters[(int)i];
				else {
					item = new QuestParameter();
					parameters.Add(item);
				}
				item.ParseFromMessage(message,ref offset);
			}
			int count_stages = (int)message.GetInt(offset++);
			if (stages == null) stages = new System.Collections.Generic.List<QuestStage>();
			else stages.Clear();
			for (uint i = 0; i < count_stages; ++i) {
				QuestStage item = null;
				if (stages.Count > i) item = stages[(int)i];
				else {
					item = new QuestStage();
					stages.Add(item);
				}
				item.ParseFromMessage(message,ref offset);
			}
			this.locked = (bool)message.GetBoolean(offset++);
			this.timestamp = (string)message.GetString(offset++);
			this.seenNextReady = (bool)message.GetBoolean(offset++);
		}
		
		/// <summary>
		/// Nested lists become arrays of DatabaseObjects; the locals shadow the fields, so this.
		/// selects the field.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", id);
			var parameters = new Persistence.DatabaseArray();
			this.parameters.ForEach(o => {parameters.Add(o.ToDatabaseObject());});
			dbObject.Set("parameters", parameters);
			var stages = new Persistence.DatabaseArray();
			this.stages.ForEach(o => {stages.Add(o.ToDatabaseObject());});
			dbObject.Set("stages", stages);
			dbObject.Set("locked", locked);
			dbObject.Set("timestamp", timestamp);
			dbObject.Set("seenNextReady", seenNextReady);
			return dbObject;
		}
		
		/// <summary>
		/// A missing key gives an empty string or false, and a missing array leaves its list as it
		/// is. Arrays that are present are appended to the existing lists.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			var parameters = dbObject.GetArray("parameters");
			if (parameters != null) {
				for (int i = 0; i < parameters.Count(); ++i) {
					var item = new QuestParameter();
					item.FromDatabaseObject(parameters.GetObject(i));
					this.parameters.Add(item);
				}
			}
			var stages = dbObject.GetArray("stages");
			if (stages != null) {
				for (int i = 0; i < stages.Count(); ++i) {
					var item = new QuestStage();
					item.FromDatabaseObject(stages.GetObject(i));
					this.stages.Add(item);
				}
			}
			this.locked = dbObject.GetBool("locked", default(bool));
			this.timestamp = dbObject.GetString("timestamp", string.Empty);
			this.seenNextReady = dbObject.GetBool("seenNextReady", default(bool));
		}
		
		public override bool Equals(object other) {
			var p = other as QuestProgress;
			if (p == null) return false;
			// The parameter and stage lists must match element by element in the same order.
			return id.Equals(p.id)	&&	parameters.SequenceEqual(p.parameters)	&&	stages.SequenceEqual(p.stages)	&&	locked.Equals(p.locked)	&&	timestamp.Equals(p.timestamp)	&&	seenNextReady.Equals(p.seenNextReady);
		}
		/// <summary>
		/// Uses the same fold as the other message types: start at 13, then for each field multiply
		/// by 7 and add its hash. Each list contributes its own GetHashCode.
		/// </summary>
		public override int GetHashCode() {
			var hash = 13;
			hash = (hash * 7) + this.id.GetHashCode();
			hash = (hash * 7) + this.parameters.GetHashCode();
			hash = (hash * 7) + this.stages.GetHashCode();
			hash = (hash * 7) + this.locked.GetHashCode();
			hash = (hash * 7) + this.timestamp.GetHashCode();
			hash = (hash * 7) + this.seenNextReady.GetHashCode();
			return hash;
		}
		
		/// <summary>
		/// Makes a deep copy through a Message round trip, so a field left out of either Serialize
		/// or ParseFromMessage does not survive.
		/// </summary>
		public QuestProgress Copy() {
			var message = Message.Create("QuestProgress");
			Serialize(message);
			var v = new QuestProgress();
			uint offset = 0;
			v.ParseFromMessage(message,ref offset);
			return v;
		}
	}
}
