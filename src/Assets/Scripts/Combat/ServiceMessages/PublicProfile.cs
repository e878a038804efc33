/*
 * Holds a player's public profile and moves it between three forms: positional values in a service
 * Message, a persistence DatabaseObject and a flat string dictionary keyed by a prefix. Serialize
 * and ParseFromMessage must keep the same field order, and an optional PlayerClan is written as a
 * presence flag followed by the clan's own values. Copy round-trips through a temporary Message to
 * get a separate instance with its own lists. Equals and GetHashCode take in every field, and a
 * null clan is equal only to another null clan.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using Persistence;
using System.Diagnostics;
using System.Globalization;

namespace ServiceMessages {
	/// <summary>
	/// Shows id, username and usercode in the debugger in place of the type name.
	/// </summary>
	[DebuggerDisplay ("{id} ({username} UID:{usercode})")]
	public class PublicProfile {
		public System.String id = string.Empty;
		public System.String username = string.Empty;
		public System.String usercode = string.Empty;
		public System.String avatar = string.Empty;
		public System.String flag = string.Empty;
		public System.Int32 rank;
		public System.String wish = string.Empty;
        public List<bool> last_wins = new List<bool>();
		public System.Boolean is_online;
        public System.Int32 xp;
		public System.Double elo;
        public PlayerClan clan;
        public List<string> unlocked_heroes = new List<string>();

		public PublicProfile() {}

		// Serialize / Deserialize inside service message
		public void Serialize(Message message) {
			message.Add(id);
			message.Add(username);
			message.Add(usercode);
			message.Add(avatar);
			message.Add(flag);
			message.Add(rank);
			message.Add(wish);
			message.Add(last_wins == null ? 0 : last_wins.Count());
		if (last_wins != null) { foreach (var o in last_wins) { 
			message.Add(o);
			}
		}
			message.Add(is_online);
			message.Add(xp);
			message.Add(elo);
        // The leading boolean tells the reader whether clan values follow; without it a missing
        // clan could not be told apart from the next field.
        if (clan != null) { 
			message.Add(true);
	        clan.Serialize(message);
		}else {
			message.Add(false);
		}
			message.Add(unlocked_heroes == null ? 0 : unlocked_heroes.Count());
		if (unlocked_heroes != null) { foreach (var o in unlocked_heroes) { 
			message.Add(o);
			}
		}
		}

		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset) {
			id = message.GetString(offset++);
			
			username = message.GetString(offset++);
			
			usercode = message.GetString(offset++);
			
			avatar = message.GetString(offset++);
			
			flag = message.GetString(offset++);
			
			rank = message.GetInt(offset++);
			
			wish = message.GetString(offset++);
			
			// The length read here decides how many booleans are consumed before is_online, so it
			// must match what Serialize wrote.
			var _last_wins_length = message.GetInt(offset++);
		if (last_wins == null) { last_wins = new List<bool>(); } else {last_wins.Clear();}
		for(uint i=0; i<_last_wins_length; i++) {
			if(last_wins.Count > i) {
			last_wins[(int)i] = message.GetBoolean(offset++);
			} else { 
			last_wins.Add(message.GetBoolean(offset++));
			}
		}
			is_online = message.GetBoolean(offset++);
			
			xp = message.GetInt(offset++);
			
			elo = message.GetDouble(offset++);
			
		// Clan values are only read when the flag is true; otherwise clan keeps whatever value
		// this instance already held.
		if(message.GetBoolean(offset++)) {
			if(clan == null) { clan = new PlayerClan(); }
			clan.ParseFromMessage(message, ref offset);
		}
			
			var _unlocked_heroes_length = message.GetInt(offset++);
		if (unlocked_heroes == null) { unlocked_heroes = new List<string>(); } else {unlocked_heroes.Clear();}
		for(uint i=0; i<_unlocked_heroes_length; i++) {
			if(unlocked_heroes.Count > i) {
			unlocked_heroes[(int)i] = message.GetString(offset++);
			} else { 
			unlocked_heroes.Add(message.GetString(offset++));
			}
		}
		}


		public DatabaseObject ToDatabaseObject() {
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("id", id);
			dbObject.Set("username", username);
			dbObject.Set("usercode", usercode);
			dbObject.Set("avatar", avatar);
			dbObject.Set("flag", flag);
			dbObject.Set("rank", rank);
			dbObject.Set("wish", wish);
			DatabaseArray last_wins = new DatabaseArray();
			this.last_wins.ForEach(o => last_wins.Add(o));
			dbObject.Set("last_wins", last_wins);
			dbObject.Set("is_online", is_online);
			dbObject.Set("xp", xp);
			dbObject.Set("elo", elo);
			return dbObject;
		}

		public void FromDatabaseObject(DatabaseObject dbObject) {
			id = dbObject.GetString("id", string.Empty);
			username = dbObject.GetString("username", string.Empty);
			usercode = dbObject.GetString("usercode", string.Empty);
			avatar = dbObject.GetString("avatar", string.Empty);
			flag = dbObject.GetString("flag", string.Empty);
			rank = dbObject.GetInt("rank", default(System.Int32));
			wish = dbObject.GetString("wish", string.Empty);
			// A missing last_wins array leaves the list as it was; entries found are appended in
			// stored order.
			DatabaseArray last_wins = dbObject.GetArray("last_wins");
			if (last_wins != null) { for(int i=0; i<last_wins.Count(); i++) { 
					this.last_wins.Add(last_wins.GetBool(i));
			} }
			is_online = dbObject.GetBool("is_online", default(System.Boolean));
			xp = dbObject.GetInt("xp", default(System.Int32));
			elo = dbObject.GetDouble("elo", default(System.Double));
		}

		public override bool Equals(object other) {
			var casted = other as PublicProfile;
			if (casted == null) {
				return false;
			}
			// Lists are compared element by element in order, and the clan check needs both sides
			// null or clan.Equals to agree.
			return id.Equals(casted.id)
				 && username.Equals(casted.username)
				 && usercode.Equals(casted.usercode)
				 && avatar.Equals(casted.avatar)
				 && flag.Equals(casted.flag)
				 && rank.Equals(casted.rank)
				 && wish.Equals(casted.wish)
				 && last_wins.SequenceEqual(casted.last_wins)
				 && is_online.Equals(casted.is_online)
				 && xp.Equals(casted.xp)
				 && elo.Equals(casted.elo)
				 && (clan == null ? casted.clan == null : clan.Equals(casted.clan))
				 && unlocked_heroes.SequenceEqual(casted.unlocked_heroes);
		}

		public override int GetHashCode() {
			// Starts at 13 and folds each field in by multiplying by 7; unchecked makes the sum
			// wrap on overflow even when the project compiles with overflow checking.
			int hash_ = 13;
		unchecked { 
			hash_ = hash_ * 7 + id.GetHashCode();
			hash_ = hash_ * 7 + username.GetHashCode();
			hash_ = hash_ * 7 + usercode.GetHashCode();
			hash_ = hash_ * 7 + avatar.GetHashCode();
			hash_ = hash_ * 7 + flag.GetHashCode();
			hash_ = hash_ * 7 + rank.GetHashCode();
			hash_ = hash_ * 7 + wish.GetHashCode();
			hash_ = hash_ * 7 + last_wins.GetHashCode();
			hash_ = hash_ * 7 + is_online.GetHashCode();
			hash_ = hash_ * 7 + xp.GetHashCode();
			hash_ = hash_ * 7 + elo.GetHashCode();
			hash_ = hash_ * 7 + (clan != null ? clan.GetHashCode() : 0);
			hash_ = hash_ * 7 + unlocked_heroes.GetHashCode();
			}
			return hash_;
		}

		public PublicProfile Copy() {
			Message tmp = Message.Create("PublicProfile");
			Serialize(tmp);
			PublicProfile reply = new PublicProfile();
			uint offset = 0;
			reply.ParseFromMessage(tmp, ref offset);
			return reply;
		}


		public void SerializeIntoDictionary(string prefix, Dictionary<string,string> d) {
			// The NOT_NULL marker lets DeserializeFromDictionary tell an absent profile from one
			// with empty strings; Dictionary.Add throws if a key already exists, so each prefix
			// can be written only once per dictionary.
			d.Add(prefix + "NOT_NULL", string.Empty);
			d.Add(prefix + "id", id);
			d.Add(prefix + "username", username);
			d.Add(prefix + "usercode", usercode);
			d.Add(prefix + "avatar", avatar);
			d.Add(prefix + "flag", flag);
			d.Add(prefix + "rank", rank.ToString());
			d.Add(prefix + "wish", wish);
			// Each result is mapped to "1" or "0" before formatting; the reader later treats every
			// '1' character as a win.
			d.Add(prefix + "last_wins", InGame.Utils.TextUtils.FormatConvert(last_wins, b => b ? "1" : "0", string.Empty, string.Empty, string.Empty));
			d.Add(prefix + "is_online", is_online ? "1" : "0");
			d.Add(prefix + "xp", xp.ToString());
			// The "R" format with the invariant culture gives text that double.Parse with the same
			// culture reads back as the same value.
			d.Add(prefix + "elo", elo.ToString("R", CultureInfo.InvariantCulture));
			// Clan keys nest under the prefix plus "clan.", for example "p.clan." for prefix "p.";
			// with no clan none are written.
			if (clan != null) clan.SerializeIntoDictionary(prefix + "clan." , d);
		}

		public static PublicProfile DeserializeFromDictionary(string prefix, Dictionary<string,string> d) {
			if (!d.ContainsKey(prefix + "NOT_NULL")) return null;
			PublicProfile obj = new PublicProfile();
			// Every key written by SerializeIntoDictionary must be present, since the indexer
			// throws when one is missing, and int.Parse throws on text that is not a number.
			obj.id = d[prefix + "id"];
			obj.username = d[prefix + "username"];
			obj.usercode = d[prefix + "usercode"];
			obj.avatar = d[prefix + "avatar"];
			obj.flag = d[prefix + "flag"];
			obj.rank = int.Parse(d[prefix + "rank"]);
			obj.wish = d[prefix + "wish"];
			// Each character maps to one entry, so "101" gives [true, false, true]; any character
			// other than '1' reads as false.
			obj.last_wins = d[prefix + "last_wins"].Select(b => b == '1').ToList();
			obj.is_online = d[prefix + "is_online"] == "1";
			obj.xp = int.Parse(d[prefix + "xp"]);
			obj.elo = double.Parse(d[prefix + "elo"], CultureInfo.InvariantCulture);
			obj.clan = PlayerClan.DeserializeFromDictionary(prefix + "clan.", d);
			return obj;
		}
	
	}
}
