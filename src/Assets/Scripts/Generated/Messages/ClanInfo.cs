/*
 * Carries a clan's descriptive strings, its access mode, capacities and points, and converts them
 * to a Message of ten values and to a keyed Persistence.DatabaseObject. Serialize and
 * ParseFromMessage use the same field order with one offset slot per value. Adding or moving a
 * field therefore needs both changed together, and every container that embeds ClanInfo shifts
 * with it. Copy builds a new instance by writing to a message and parsing it back.
 */
#pragma warning disable 1591, 0612
using System.Text;
using System;

namespace ServiceMessages
{
	public class ClanInfo {
		public string id = string.Empty;
		public string name = string.Empty;
		public string banner = string.Empty;
		public string desc = string.Empty;
		public string language = string.Empty;
		public string countryflag = string.Empty;
        /// <summary>
        /// Held as its integer value both on the wire and in the database.
        /// </summary>
        public Model.Clans.Access access;
        public int maxCapacity;
        public int currentCapacity;
        public int points;
		public ClanInfo() {
		}
		public void Serialize(Message message) {
			message.Add(this.id);
			message.Add(this.name);
			message.Add(this.banner);
			message.Add(this.desc);
			message.Add(this.language);
			message.Add(this.countryflag);
			// The enum is cast to int here and cast back in ParseFromMessage; any int read back
			// becomes an Access value even if no member is named for it.
			message.Add((int)this.access);
			message.Add(this.maxCapacity);
			message.Add(this.currentCapacity);
            message.Add(this.points);
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Reads exactly ten slots starting at offset and leaves it just past points, so an
		/// embedding parser such as Clan or ClanInfoList continues from there.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset) {
			this.id = message.GetString(offset++);
			this.name = message.GetString(offset++);
			this.banner = message.GetString(offset++);
			this.desc = message.GetString(offset++);
			this.language = message.GetString(offset++);
			this.countryflag = message.GetString(offset++);
			this.access = (Model.Clans.Access)message.GetInt(offset++);
			this.maxCapacity = message.GetInt(offset++);
			this.currentCapacity = message.GetInt(offset++);
			this.points = message.GetInt(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var _databaseObject = new Persistence.DatabaseObject();
			_databaseObject.Set("id", this.id);
			_databaseObject.Set("name", this.name);
			_databaseObject.Set("banner", this.banner);
			_databaseObject.Set("desc", this.desc);
			_databaseObject.Set("language", this.language);
			_databaseObject.Set("countryflag", this.countryflag);
			_databaseObject.Set("access", (int)this.access);
			_databaseObject.Set("maxCapacity", this.maxCapacity);
			_databaseObject.Set("currentCapacity", this.currentCapacity);
			_databaseObject.Set("points", this.points);
			return _databaseObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Each string and counter read passes a default of empty string or 0 for a missing
			// key; access is read without one.
			this.id = dbObject.GetString("id", string.Empty);
			this.name = dbObject.GetString("name", string.Empty);
			this.banner = dbObject.GetString("banner", string.Empty);
			this.desc = dbObject.GetString("desc", string.Empty);
			this.language = dbObject.GetString("language", string.Empty);
			this.countryflag = dbObject.GetString("countryflag", string.Empty);
			this.access = (Model.Clans.Access)dbObject.GetInt("access");
			this.maxCapacity = dbObject.GetInt("maxCapacity", 0);
			this.currentCapacity = dbObject.GetInt("currentCapacity", 0);
			this.points = dbObject.GetInt("points", 0);
		}
		public override bool Equals(object other) {
			var val = other as ClanInfo;
			if( val == null )
				return false;
			// Strings are compared with ordinal string Equals, so a difference in letter case
			// makes two infos unequal.
			return (this.id).Equals(val.id) && (this.name).Equals(val.name) && (this.banner).Equals(val.banner)
                && (this.desc).Equals(val.desc) && (this.language).Equals(val.language) && (this.countryflag).Equals(val.countryflag)
                && (this.access).Equals(val.access) && (this.maxCapacity).Equals(val.maxCapacity) && (this.currentCapacity).Equals(val.currentCapacity)
                && (this.points).Equals(val.points);
		}
		public override int GetHashCode() {
			unchecked {
				var result = 13;
				// The hash folds all ten fields in declaration order with the 13/7 scheme,
				// covering the same fields Equals compares.
				result = (result * 7) + id.GetHashCode();
				result = (result * 7) + name.GetHashCode();
				result = (result * 7) + banner.GetHashCode();
                result = (result * 7) + desc.GetHashCode();
                result = (result * 7) + language.GetHashCode();
				result = (result * 7) + countryflag.GetHashCode();
				result = (result * 7) + access.GetHashCode();
				result = (result * 7) + maxCapacity.GetHashCode();
				result = (result * 7) + currentCapacity.GetHashCode();
                result = (result * 7) + points.GetHashCode();
				return result;
			}
		}
		public ClanInfo Copy() {
			var message = Message.Create("ClanInfo\t\t");
			Serialize(message);
			var newObj = new ClanInfo();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
	}
}
#pragma warning restore 1591, 0612
