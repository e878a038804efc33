/*
 * Records a sponsored-heroes state made of the previous armies, the sponsored units, a start time
 * and a use counter, and converts it to a Message and to a DatabaseObject. The message holds the
 * army count and armies, the unit count and units, the start time as a string, then timesUsed.
 * ParseFromMessage walks that order with one offset shared with each nested parser. ProfileUnits
 * turns the stored SponsoredUnit entries into Unit objects.
 */
#pragma warning disable 1591, 0612
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ServiceMessages
{
	public class SponsoredHeroes {
		public System.Collections.Generic.List<Army> previous_army = new System.Collections.Generic.List<Army>();
		public System.Collections.Generic.List<SponsoredUnit> units = new System.Collections.Generic.List<SponsoredUnit>();
		/// <summary>
		/// A new instance starts at the current UTC time, and so does Copy's target until parsing
		/// overwrites it.
		/// </summary>
		public System.DateTime started = System.DateTime.UtcNow;
        public int timesUsed;
		public SponsoredHeroes() {
		}
		public void Serialize(Message message) {
			message.Add( (this.previous_army == null) ? 0 : this.previous_army.Count() );
			if( this.previous_army != null )
			{
				foreach( var _previous_armyElem in this.previous_army )
				{
					_previous_armyElem.Serialize(message);
				}
			}
			message.Add( (this.units == null) ? 0 : this.units.Count() );
			if( this.units != null )
			{
				foreach( var _unitsElem in this.units )
				{
					_unitsElem.Serialize(message);
				}
			}
			// The time travels as text through Common.StringDate, and ParseFromMessage turns it
			// back with the matching DateTime call.
			message.Add( Common.StringDate.String(this.started) );
            message.Add(this.timesUsed);
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			// The army count comes first; every Army parser advances offset, so the unit count is
			// read right after the last army.
			var __ReadCount1 = message.GetInt(offset++);
			if ((object)this.previous_army == null)
			{
				this.previous_army = new System.Collections.Generic.List<Army>();
			}
			else
			{
				this.previous_army.Clear();
			}
			for( var i1 = 0u; i1 < __ReadCount1; i1++ ) {
				Army _item1 = null;
				if( this.previous_army.Count > i1 )
				{
					_item1 = this.previous_army[(int)i1];
				}
				else
				{
					_item1 = new Army();
					this.previous_army.Add(_item1);
				}
				_item1.ParseFromMessage( message, ref offset );
			}
			var __ReadCount2 = message.GetInt(offset++);
			if ((object)this.units == null)
			{
				this.units = new System.Collections.Generic.List<SponsoredUnit>();
			}
			else
			{
				this.units.Clear();
			}
			for( var i2 = 0u; i2 < __ReadCount2; i2++ ) {
				SponsoredUnit _item2 = null;
				if( this.units.Count > i2 )
				{
					_item2 = this.units[(int)i2];
				}
				else
				{
					_item2 = new SponsoredUnit();
					this.units.Add(_item2);
				}
				_item2.ParseFromMessage( message, ref offset );
			}
			this.started = Common.StringDate.DateTime(message.GetString(offset++));
            this.timesUsed = message.GetInt(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var _databaseObject = new Persistence.DatabaseObject();
			var previous_army = new Persistence.DatabaseArray();
			this.previous_army.ForEach(o => previous_army.Add(o.ToDatabaseObject()));
			_databaseObject.Set("previous_army", previous_army);
			var units = new Persistence.DatabaseArray();
			this.units.ForEach(o => units.Add(o.ToDatabaseObject()));
			_databaseObject.Set("units", units);
			// In the database form started is stored as a DateTime value rather than as text.
			_databaseObject.Set("started", this.started);
            _databaseObject.Set("timesUsed", this.timesUsed);
			return _databaseObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Both arrays are appended to the current lists, so loading twice into one instance
			// duplicates entries.
			var previous_army = dbObject.GetArray("previous_army");
			if(previous_army != null){
				for (int i = 0; i < previous_army.Count(); i++) {
					var elem = new Army();
					elem.FromDatabaseObject(previous_army.GetObject(i));
					this.previous_army.Add(elem);
				}
			}
			var units = dbObject.GetArray("units");
			if(units != null){
				for (int i = 0; i < units.Count(); i++) {
					var elem = new SponsoredUnit();
					elem.FromDatabaseObject(units.GetObject(i));
					this.units.Add(elem);
				}
			}
			// If started is missing, the load time in UTC is used, so two loads of the same record
			// can yield different times.
			this.started = dbObject.GetDateTime("started", System.DateTime.UtcNow);
            this.timesUsed = dbObject.GetInt("timesUsed", 0);
		}
		public override bool Equals(object other) {
			var val = other as SponsoredHeroes;
			if( val == null )
				return false;
			// started is compared with DateTime.Equals, which looks at ticks only and ignores
			// Kind.
			return this.previous_army.SequenceEqual(val.previous_army) && this.units.SequenceEqual(val.units) && (this.started).Equals(val.started)
                && (this.timesUsed).Equals(val.timesUsed);
		}
		public override int GetHashCode() {
			unchecked {
				var result = 13;
				result = (result * 7) + previous_army.GetHashCode();
				result = (result * 7) + units.GetHashCode();
				result = (result * 7) + started.GetHashCode();
                result = (result * 7) + timesUsed.GetHashCode();
				return result;
			}
		}
		public SponsoredHeroes Copy() {
			var message = Message.Create("SponsoredHeroes");
			Serialize(message);
			var newObj = new SponsoredHeroes();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
        /// <summary>
        /// This is a deferred LINQ projection: each enumeration calls AsUnit again and so yields
        /// new Unit objects rather than stored ones.
        /// </summary>
        public IEnumerable<Unit> ProfileUnits
        {
            get
            {
                return units.Select(u => u.AsUnit);
            }
        }
	}
}
#pragma warning restore 1591, 0612
