/*
 * Carries an army's index and its list of hero strings between a service Message, a persistence
 * DatabaseObject and a deep copy. Serialize writes the values in a fixed order and
 * ParseFromMessage reads them back in that same order, so the two must change together. Copy
 * chains the two to build a separate instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using Persistence;

namespace ServiceMessages {
	public class ArmyUpdate {
		public System.Int32 index;
        public List<string> heroes = new List<string>();

		public ArmyUpdate() {}

		// Serialize / Deserialize inside service message
		public void Serialize(Message message) {
			// Wire layout is index, hero count, then one string per hero; for index 3 and heroes
			// ["a","b"] four values are written.
			message.Add(index);
			// A null list is written as a count of zero, so the reader still finds a length before
			// the hero strings.
			message.Add(heroes == null ? 0 : heroes.Count());
		if (heroes != null) { foreach (var o in heroes) { 
			message.Add(o);
			}
		}
		}

		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset) {
			// Each read advances offset by one value, leaving it just past the last hero so a
			// caller embedding this type can keep reading from there.
			index = message.GetInt(offset++);
			
			var _heroes_length = message.GetInt(offset++);
		if (heroes == null) { heroes = new List<string>(); } else {heroes.Clear();}
		for(uint i=0; i<_heroes_length; i++) {
			if(heroes.Count > i) {
			heroes[(int)i] = message.GetString(offset++);
			} else { 
			heroes.Add(message.GetString(offset++));
			}
		}
		}


		public DatabaseObject ToDatabaseObject() {
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("index", index);
			DatabaseArray heroes = new DatabaseArray();
			this.heroes.ForEach(o => heroes.Add(o));
			dbObject.Set("heroes", heroes);
			
			
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject) {
			index = dbObject.GetInt("index", default(System.Int32));
			DatabaseArray heroes = dbObject.GetArray("heroes");
			if (heroes != null) { for(int i=0; i<heroes.Count(); i++) { 
					this.heroes.Add(heroes.GetString(i));
			} }
		}

		public override bool Equals(object other) {
			var casted = other as ArmyUpdate;
			if (casted == null) {
				return false;
			}
			return index.Equals(casted.index) && heroes.SequenceEqual(casted.heroes);
		}

		public override int GetHashCode() {
			int hash_ = 13;
		unchecked { 
			hash_ = hash_ * 7 + index.GetHashCode();
			hash_ = hash_ * 7 + heroes.GetHashCode();
			}
			return hash_;
		}

		public ArmyUpdate Copy() {
			Message tmp = Message.Create("ArmyUpdate");
			Serialize(tmp);
			ArmyUpdate reply = new ArmyUpdate();
			uint offset = 0;
			reply.ParseFromMessage(tmp, ref offset);
			return reply;
		}
	}
}
