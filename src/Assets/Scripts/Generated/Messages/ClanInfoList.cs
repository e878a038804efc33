/*
 * Wraps a list of ClanInfo and converts it to a Message as a count followed by each entry's ten
 * values, and to a DatabaseObject holding a "clan_info" array of nested objects. ParseFromMessage
 * shares one offset with each entry's parser. Copy round-trips through a fresh message to create a
 * separate list with separate entries.
 */
#pragma warning disable 1591, 0612
using System.Collections.Generic;
using System.Linq;
using System;

namespace ServiceMessages
{
	public class ClanInfoList {
		public System.Collections.Generic.List<ClanInfo> clan_info = new System.Collections.Generic.List<ClanInfo>();
		public ClanInfoList() {
		}
		public void Serialize(Message message) {
			// Null and empty both serialize as count 0.
			message.Add( (this.clan_info == null) ? 0 : this.clan_info.Count() );
			if( this.clan_info != null )
			{
				foreach( var _clan_infoElem in this.clan_info )
				{
					_clan_infoElem.Serialize(message);
				}
			}
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			var __ReadCount1 = message.GetInt(offset++);
			if ((object)this.clan_info == null)
			{
				this.clan_info = new System.Collections.Generic.List<ClanInfo>();
			}
			else
			{
				this.clan_info.Clear();
			}
			// Reads as many entries as the count says; each consumes its own ten slots, so offset
			// ends just past the last entry.
			for( var i1 = 0u; i1 < __ReadCount1; i1++ ) {
				ClanInfo _item1 = null;
				if( this.clan_info.Count > i1 )
				{
					_item1 = this.clan_info[(int)i1];
				}
				else
				{
					_item1 = new ClanInfo();
					this.clan_info.Add(_item1);
				}
				_item1.ParseFromMessage( message, ref offset );
			}
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var _databaseObject = new Persistence.DatabaseObject();
			var clan_info = new Persistence.DatabaseArray();
			this.clan_info.ForEach(o => clan_info.Add(o.ToDatabaseObject()));
			_databaseObject.Set("clan_info", clan_info);
			return _databaseObject;
		}
		/// <summary>
		/// New entries are added after any already in clan_info; a missing array leaves the list
		/// unchanged.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			var clan_info = dbObject.GetArray("clan_info");
			if(clan_info != null){
				for (int i = 0; i < clan_info.Count(); i++) {
					var elem = new ClanInfo();
					elem.FromDatabaseObject(clan_info.GetObject(i));
					this.clan_info.Add(elem);
				}
			}
		}
		public override bool Equals(object other) {
			var val = other as ClanInfoList;
			if( val == null )
				return false;
			// Order matters: SequenceEqual compares entries pairwise with ClanInfo.Equals.
			return this.clan_info.SequenceEqual(val.clan_info);
		}
		public override int GetHashCode() {
			unchecked {
				var result = 13;
				result = (result * 7) + (clan_info).GetHashCode();
				return result;
			}
		}
		public ClanInfoList Copy() {
			var message = Message.Create("ClanInfoList");
			Serialize(message);
			var newObj = new ClanInfoList();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
	}
}
#pragma warning restore 1591, 0612
