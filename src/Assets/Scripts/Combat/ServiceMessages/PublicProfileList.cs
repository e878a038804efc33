/*
 * Wraps an ordered list of PublicProfile objects and hands each profile's encoding to
 * PublicProfile itself, both for Message serialization and for DatabaseObject persistence. Copy
 * writes to a temporary Message and parses it into a fresh list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Persistence;

namespace ServiceMessages {
	public class PublicProfileList {
        public List<PublicProfile> profiles = new List<PublicProfile>();

		public PublicProfileList() {}

		// Serialize / Deserialize inside service message
		public void Serialize(Message message) {
			// Only the count precedes the profiles; each profile's values follow inline with no
			// per-profile size, so the reader relies on each profile consuming exactly what it
			// wrote.
			message.Add(profiles == null ? 0 : profiles.Count());
		if (profiles != null) { foreach (var o in profiles) { 
				o.Serialize(message);
			}
		}
		}

		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset) {
			var _profiles_length = message.GetInt(offset++);
	        if (profiles == null) { profiles = new List<PublicProfile>();} else {profiles.Clear();}
			for(uint i=0; i<_profiles_length; i++) {
				PublicProfile casted = null;
				if(profiles.Count > i) {
					casted = profiles[(int)i];
				} else {
					casted = new PublicProfile();
					profiles.Add(casted);
				}
				// offset is passed by reference so each profile starts reading where the previous
				// one stopped.
				casted.ParseFromMessage(message, ref offset);
			}
		}


		public DatabaseObject ToDatabaseObject() {
			DatabaseObject dbObject = new DatabaseObject();
			DatabaseArray profiles = new DatabaseArray();
			this.profiles.ForEach(o => profiles.Add(o.ToDatabaseObject()));
			dbObject.Set("profiles", profiles);
			
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject) {
			DatabaseArray profiles = dbObject.GetArray("profiles");
			// Profiles found in the stored array are appended after any already in the list.
			if (profiles != null) { for(int i=0; i<profiles.Count(); i++) { 
					PublicProfile casted = new PublicProfile();
					casted.FromDatabaseObject(profiles.GetObject(i));
					this.profiles.Add(casted);
				} }
		}

		public override bool Equals(object other) {
			var casted = other as PublicProfileList;
			if (casted == null) {
				return false;
			}
			// Order matters: SequenceEqual pairs profiles by position and compares them with
			// PublicProfile.Equals.
			return profiles.SequenceEqual(casted.profiles);
		}

		public override int GetHashCode() {
			int hash_ = 13;
		unchecked { 
			hash_ = hash_ * 7 + profiles.GetHashCode();
			}
			return hash_;
		}

		public PublicProfileList Copy() {
			Message tmp = Message.Create("PublicProfileList");
			Serialize(tmp);
			PublicProfileList reply = new PublicProfileList();
			uint offset = 0;
			reply.ParseFromMessage(tmp, ref offset);
			return reply;
		}
	}
}
