/*
 * Holds a quest stage's completed flag and its list of ConditionProgress entries, and nests each
 * entry's own conversions. In a Message the entries follow a count inline; in a DatabaseObject
 * they become an array of objects.
 */
using System.Linq;

namespace ServiceMessages
{
	public class QuestStage
	{
		
		public bool completed = default(bool);
		
		public System.Collections.Generic.List<ConditionProgress> conditions = new System.Collections.Generic.List<ConditionProgress>();
		
		public QuestStage ()  {
		}
		
		public void Serialize(Message message) {
			message.Add(completed);
			// The count tells the reader how many nested records of varying length follow.
			// Example: completed true with one condition "k", 3, [5, 7] writes true, 1, "k", 3, 2,
			// 5, 7.
			message.Add(conditions == null ? 0 : conditions.Count());
			if (conditions != null) foreach (var item in conditions) {
				item.Serialize(message);
			}
		}
		
		public void ParseFromMessage(Message message,ref uint offset) {
			this.completed = message.GetBoolean(offset++);
			int count_conditions = message.GetInt(offset++);
			if (conditions == null) conditions = new System.Collections.Generic.List<ConditionProgress>();
			else conditions.Clear();
			for (uint i = 0; i < count_conditions; ++i) {
				var item = new ConditionProgress();
				// Each ConditionProgress reads from the shared offset and moves it past its own
				// slots, so the next entry starts in the right place.
				conditions.Add(item);
				item.ParseFromMessage(message,ref offset);
			}
		}
		
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("completed", completed);
			var conditions = new Persistence.DatabaseArray();
			// Each condition becomes its own DatabaseObject inside the array.
			this.conditions.ForEach(o => {conditions.Add(o.ToDatabaseObject());});
			dbObject.Set("conditions", conditions);
			return dbObject;
		}
		
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.completed = dbObject.GetBool("completed", default(bool));
			var conditions = dbObject.GetArray("conditions");
			if (conditions != null) {
				for (int i = 0; i < conditions.Count(); ++i) {
					var item = new ConditionProgress();
					// Entries are appended to the current conditions list in array order.
					item.FromDatabaseObject(conditions.GetObject(i));
					this.conditions.Add(item);
				}
			}
		}
		
		public override bool Equals(object other) {
			var p = other as QuestStage;
			if (p == null) return false;
			// Conditions are compared pairwise and in order through ConditionProgress.Equals.
			return completed.Equals(p.completed)	&&	conditions.SequenceEqual(p.conditions);
		}
		public override int GetHashCode() {
			var hash = 13;
			hash = (hash * 7) + this.completed.GetHashCode();
			hash = (hash * 7) + this.conditions.GetHashCode();
			return hash;
		}
	}
}
