/*
 * Pairs an optional ClanInfo with a Model.Clans.UpdateInfo flags value and converts both to a
 * Message and a DatabaseObject. On the wire a presence boolean comes before info and flags follows
 * as an int. ParseFromMessage reads the same sequence with one shared offset.
 */
#pragma warning disable 1591, 0612
using System.Linq;
using System;

namespace ServiceMessages
{
	public class ClanInfoUpdate {
		public ClanInfo info;
		public Model.Clans.UpdateInfo flags;
		public ClanInfoUpdate() {
		}
		public void Serialize(Message message) {
			if(this.info != null) {
				message.Add(true);
				this.info.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			message.Add((int)this.flags);
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			// A false flag skips info entirely and leaves any existing info in place.
			if( message.GetBoolean(offset++) ) {
				if( this.info == null )
					this.info = new ClanInfo();
				this.info.ParseFromMessage(message, ref offset);
			}
			this.flags = (Model.Clans.UpdateInfo)message.GetInt(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var _databaseObject = new Persistence.DatabaseObject();
			_databaseObject.Set("info_is_null", info == null);
			if(this.info != null)
				_databaseObject.Set("info", this.info.ToDatabaseObject());
			_databaseObject.Set("flags", (int)this.flags);
			return _databaseObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// A true info_is_null clears info; otherwise info is loaded only when the "info" key
			// exists.
			if (dbObject.GetBool("info_is_null") == true && dbObject.GetBool("info_is_null").HasValue) {
				if (this.info != null)
					this.info = null;
			} else if (dbObject.Contains("info")) {
				if (this.info == null)
					this.info = new ClanInfo();
				this.info.FromDatabaseObject(dbObject.GetObject("info"));
			}
			this.flags = (Model.Clans.UpdateInfo)dbObject.GetInt("flags");
		}
		public override bool Equals(object other) {
			var val = other as ClanInfoUpdate;
			if( val == null )
				return false;
			// Equal when both infos are null or info.Equals holds, and the flags match.
			return ((this.info==null && val.info==null) || (this.info!=null && this.info.Equals(val.info))) && (this.flags).Equals(val.flags);
		}
		public override int GetHashCode() {
			unchecked {
				var result = 13;
				// With info null, result is 13*7 = 91 here, then 91*7 = 637 plus the flags hash.
				result = (result * 7) + (info == null ? 0 : info.GetHashCode());
				result = (result * 7) + flags.GetHashCode();
				return result;
			}
		}
		public ClanInfoUpdate Copy() {
			var message = Message.Create("ClanInfoUpdate");
			Serialize(message);
			var newObj = new ClanInfoUpdate();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
	}
}
#pragma warning restore 1591, 0612
