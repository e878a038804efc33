/*
 * Holds one condition's id, int value and list of int results. It converts them to and from two
 * forms: a flat run of Message slots read back from a shared offset, and a DatabaseObject with the
 * list as a DatabaseArray. Equals compares all three fields, the list element by element.
 */
using System.Linq;

namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplayAttribute("{id} = {value}")]
	public class ConditionProgress
	{
		
		public string id = string.Empty;
		
		public int value = default(int);
		
		public System.Collections.Generic.List<int> results = new System.Collections.Generic.List<int>();
		
		public ConditionProgress ()  {
		}
		
		public void Serialize(Message message) {
			message.Add(id);
			message.Add(value);
			// The slots are written as id, value, count, then each result, and ParseFromMessage
			// must read them in that order; a null list is written as count 0. Example: id "k",
			// value 3 and results [5, 7] write "k", 3, 2, 5, 7.
			message.Add(results == null ? 0 : results.Count());
			if (results != null) foreach (var item in results) {
				message.Add(item);
			}
		}
		
		/// <summary>
		/// offset is shared with the caller so several records can be read from one message in
		/// turn. It ends just past this record, five slots on for the example above.
		/// </summary>
		public void ParseFromMessage(Message message,ref uint offset) {
			this.id = message.GetString(offset++);
			this.value = message.GetInt(offset++);
			int count_results = message.GetInt(offset++);
			// The existing list is reused and cleared, so the parsed results replace the old ones.
			if (results == null) results = new System.Collections.Generic.List<int>();
			else results.Clear();
			for (uint i = 0; i < count_results; ++i) {
				results.Add(message.GetInt(offset++));
			}
		}
		
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", id);
			dbObject.Set("value", value);
			var results = new Persistence.DatabaseArray();
			this.results.ForEach(o => {results.Add(o);});
			dbObject.Set("results", results);
			return dbObject;
		}
		
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			this.value = dbObject.GetInt("value", default(int));
			// Array entries are appended to the current results list in order; a missing array
			// leaves the list as it was.
			var results = dbObject.GetArray("results");
			if (results != null) {
				for (int i = 0; i < results.Count(); ++i) {
					this.results.Add(results.GetInt(i));
				}
			}
		}
		
		public override bool Equals(object other) {
			var p = other as ConditionProgress;
			if (p == null) return false;
			// Results must match in count, order and value.
			return id.Equals(p.id)	&&	value.Equals(p.value)	&&	results.SequenceEqual(p.results);
		}
		public override int GetHashCode() {
			var hash = 13;
			hash = (hash * 7) + this.id.GetHashCode();
			hash = (hash * 7) + this.value.GetHashCode();
			hash = (hash * 7) + this.results.GetHashCode();
			return hash;
		}
	}
}
