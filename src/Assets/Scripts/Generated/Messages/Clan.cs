/*
 * Bundles a clan's optional ClanInfo, member profiles, admin, co-admin and elder name lists and a
 * creation timestamp, and moves them to and from a Message and a Persistence.DatabaseObject. The
 * message layout is fixed: a presence flag for info, the member count and members, admin, the
 * co-admin count and strings, created_timestamp, then the elder count and strings.
 * ParseFromMessage must read in exactly that order because a single offset walks the whole
 * message, nested objects included. Copy reuses that round trip to produce a separate instance.
 */
#pragma warning disable 1591, 0612
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ServiceMessages
{
	public class Clan {
		public ClanInfo info;
		public System.Collections.Generic.List<PublicProfile> members = new System.Collections.Generic.List<PublicProfile>();
		public string admin = string.Empty;
		public System.Collections.Generic.List<string> co_admins = new System.Collections.Generic.List<string>();
		public string created_timestamp = string.Empty;
		public System.Collections.Generic.List<string> elders = new System.Collections.Generic.List<string>();
		public Clan() {
		}
		public void Serialize(Message message) {
			// The boolean tells the reader whether ClanInfo fields follow; on false nothing else
			// is written for info.
			if(this.info != null) {
				message.Add(true);
				this.info.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			message.Add( (this.members == null) ? 0 : this.members.Count() );
			if( this.members != null )
			{
				foreach( var _membersElem in this.members )
				{
					_membersElem.Serialize(message);
				}
			}
			message.Add(this.admin);
			message.Add( (this.co_admins == null) ? 0 : this.co_admins.Count() );
			if( this.co_admins != null )
			{
				foreach( var _co_adminsElem in this.co_admins )
				{
					message.Add(_co_adminsElem);
				}
			}
			message.Add(this.created_timestamp);
			message.Add( (this.elders == null) ? 0 : this.elders.Count() );
			if( this.elders != null )
			{
				foreach( var _eldersElem in this.elders )
				{
					message.Add(_eldersElem);
				}
			}
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			// When the flag is false, info is left as it was rather than set to null, so parsing
			// into a reused Clan keeps a previous info.
			if( message.GetBoolean(offset++) ) {
				if( this.info == null )
					this.info = new ClanInfo();
				this.info.ParseFromMessage(message, ref offset);
			}
			var __ReadCount2 = message.GetInt(offset++);
			if ((object)this.members == null)
			{
				this.members = new System.Collections.Generic.List<PublicProfile>();
			}
			else
			{
				this.members.Clear();
			}
			for( var i2 = 0u; i2 < __ReadCount2; i2++ ) {
				PublicProfile _item2 = null;
				if( this.members.Count > i2 )
				{
					_item2 = this.members[(int)i2];
				}
				else
				{
					_item2 = new PublicProfile();
					this.members.Add(_item2);
				}
				_item2.ParseFromMessage( message, ref offset );
			}
			this.admin = message.GetString(offset++);
			var __ReadCount4 = message.GetInt(offset++);
			if ((object)this.co_admins == null)
			{
				this.co_admins = new System.Collections.Generic.List<string>();
			}
			else
			{
				this.co_admins.Clear();
			}
			// Each string takes one offset slot; the Clear above leaves the list empty, so every
			// read is appended.
			for( var i4 = 0u; i4 < __ReadCount4; i4++ ) {
				if(this.co_admins.Count > i4){
					this.co_admins[(int)i4] = message.GetString(offset++);
				}
				else{
					this.co_admins.Add(message.GetString(offset++));
				}
			}
			this.created_timestamp = message.GetString(offset++);
			var __ReadCount6 = message.GetInt(offset++);
			if ((object)this.elders == null)
			{
				this.elders = new System.Collections.Generic.List<string>();
			}
			else
			{
				this.elders.Clear();
			}
			for( var i6 = 0u; i6 < __ReadCount6; i6++ ) {
				if(this.elders.Count > i6){
					this.elders[(int)i6] = message.GetString(offset++);
				}
				else{
					this.elders.Add(message.GetString(offset++));
				}
			}
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var _databaseObject = new Persistence.DatabaseObject();
			// info_is_null lets FromDatabaseObject tell an explicitly null info apart from an
			// object that has no info key at all.
			_databaseObject.Set("info_is_null", info == null);
			if(this.info != null)
				_databaseObject.Set("info", this.info.ToDatabaseObject());
			_databaseObject.Set("admin", this.admin);
			var co_admins = new Persistence.DatabaseArray();
			this.co_admins.ForEach(o => co_admins.Add(o));
			_databaseObject.Set("co_admins", co_admins);
			_databaseObject.Set("created_timestamp", this.created_timestamp);
			var elders = new Persistence.DatabaseArray();
			this.elders.ForEach(o => elders.Add(o));
			_databaseObject.Set("elders", elders);
			return _databaseObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Three cases: a true flag clears info; otherwise an "info" key fills the existing or
			// a new ClanInfo; with neither, info keeps its current value.
			if (dbObject.GetBool("info_is_null") == true && dbObject.GetBool("info_is_null").HasValue) {
				if (this.info != null)
					this.info = null;
			} else if (dbObject.Contains("info")) {
				if (this.info == null)
					this.info = new ClanInfo();
				this.info.FromDatabaseObject(dbObject.GetObject("info"));
			}
			this.admin = dbObject.GetString("admin", string.Empty);
			var co_admins = dbObject.GetArray("co_admins");
			if(co_admins != null){
				// Elements are appended to the existing co_admins, as are elders below, so neither
				// list is reset before loading.
				for (int i = 0; i < co_admins.Count(); i++) {
					this.co_admins.Add(co_admins.GetString(i));
				}
			}
			this.created_timestamp = dbObject.GetString("created_timestamp", string.Empty);
			var elders = dbObject.GetArray("elders");
			if(elders != null){
				for (int i = 0; i < elders.Count(); i++) {
					this.elders.Add(elders.GetString(i));
				}
			}
		}
		public override bool Equals(object other) {
			var val = other as Clan;
			if( val == null )
				return false;
			// Two null infos count as equal; lists are compared element by element in order, so
			// the same members in a different order make two Clans unequal.
			return ((this.info==null && val.info==null) || (this.info!=null && this.info.Equals(val.info))) && this.members.SequenceEqual(val.members) && (this.admin).Equals(val.admin)
                && this.co_admins.SequenceEqual(val.co_admins) && (this.created_timestamp).Equals(val.created_timestamp) && this.elders.SequenceEqual(val.elders);
		}
		public override int GetHashCode() {
			unchecked {
				var result = 13;
				// Each step multiplies by 7 and adds a field hash inside unchecked so overflow
				// wraps; a null info contributes 0, giving 13*7+0 = 91 before members is added.
				result = (result * 7) + (info == null ? 0 : info.GetHashCode());
				result = (result * 7) + members.GetHashCode();
				result = (result * 7) + admin.GetHashCode();
				result = (result * 7) + co_admins.GetHashCode();
				result = (result * 7) + created_timestamp.GetHashCode();
				result = (result * 7) + elders.GetHashCode();
				return result;
			}
		}
		public Clan Copy() {
			var message = Message.Create("Clan");
			Serialize(message);
			var newObj = new Clan();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
	}
}
#pragma warning restore 1591, 0612
