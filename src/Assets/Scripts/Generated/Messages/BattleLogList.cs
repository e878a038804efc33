/*
 * Holds a list of BattleLog entries and converts it to and from a flat Message, read by a running
 * offset, and a Persistence.DatabaseObject holding one "battles" array. Serialize writes a count
 * followed by each entry. ParseFromMessage reads that count and passes the same offset to each
 * entry's own parser, so both methods must visit elements in the same order. Copy chains the two
 * message methods to build an independent instance.
 */
#pragma warning disable 1591, 0612
using System.Collections.Generic;
using System.Linq;
using System;

namespace ServiceMessages
{
	public class BattleLogList {
		public System.Collections.Generic.List<BattleLog> battles = new System.Collections.Generic.List<BattleLog>();
		public BattleLogList() {
		}
		public void Serialize(Message message) {
			// A null list is written as count 0, so it reads back as an empty list rather than
			// null.
			message.Add( (this.battles == null) ? 0 : this.battles.Count() );
			if( this.battles != null )
			{
				foreach( var _battlesElem in this.battles )
				{
					_battlesElem.Serialize(message);
				}
			}
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Advances offset past everything it consumes, including the entries' own fields, so a
		/// caller that embeds this list can go on reading right after it.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset) {
			var __ReadCount1 = message.GetInt(offset++);
			if ((object)this.battles == null)
			{
				this.battles = new System.Collections.Generic.List<BattleLog>();
			}
			else
			{
				this.battles.Clear();
			}
			for( var i1 = 0u; i1 < __ReadCount1; i1++ ) {
				BattleLog _item1 = null;
				if( this.battles.Count > i1 )
				{
					_item1 = this.battles[(int)i1];
				}
				else
				{
					_item1 = new BattleLog();
					this.battles.Add(_item1);
				}
				_item1.ParseFromMessage( message, ref offset );
			}
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var _databaseObject = new Persistence.DatabaseObject();
			var battles = new Persistence.DatabaseArray();
			this.battles.ForEach(o => battles.Add(o.ToDatabaseObject()));
			_databaseObject.Set("battles", battles);
			return _databaseObject;
		}
		/// <summary>
		/// Appends to the current list without clearing it, so loading into a non-empty instance
		/// keeps the old entries in front of the loaded ones.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			var battles = dbObject.GetArray("battles");
			if(battles != null){
				for (int i = 0; i < battles.Count(); i++) {
					var elem = new BattleLog();
					elem.FromDatabaseObject(battles.GetObject(i));
					this.battles.Add(elem);
				}
			}
		}
		public override bool Equals(object other) {
			var val = other as BattleLogList;
			if( val == null )
				return false;
			return this.battles.SequenceEqual(val.battles);
		}
		public override int GetHashCode() {
			unchecked {
				var result = 13;
				result = (result * 7) + (battles).GetHashCode();
				return result;
			}
		}
		public BattleLogList Copy() {
			var message = Message.Create("BattleLogList");
			Serialize(message);
			var newObj = new BattleLogList();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
	}
}
#pragma warning restore 1591, 0612
