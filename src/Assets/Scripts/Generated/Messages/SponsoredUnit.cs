/*
 * Describes one sponsored unit by name, level, power level, auto level and two equip flags. It
 * converts to a six-value Message and to a keyed DatabaseObject, and can present itself as a
 * regular Unit. Serialize and ParseFromMessage share one field order, so a change to one must be
 * mirrored in the other, and SponsoredHeroes embeds this layout inside its own message.
 */
#pragma warning disable 1591, 0612
using System.Text;
using System;

namespace ServiceMessages
{
	/// <summary>
	/// The debugger shows each entry by its name and level in this pattern instead of the type
	/// name.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("sponsored {name} lvl {level}")]
	public class SponsoredUnit {
		public string name = string.Empty;
        public int level;
        public int power_level;
        public int auto_level;
        public bool canEquip = false;
        public bool isEquipped = false;
		public SponsoredUnit() {
		}
		public void Serialize(Message message) {
			message.Add(this.name);
            message.Add(this.level);
            message.Add(this.power_level);
			message.Add(this.auto_level);
            // The two booleans come last, so ParseFromMessage reads them with GetBoolean after the
            // three ints.
            message.Add(this.canEquip);
            message.Add(this.isEquipped);
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			this.name = message.GetString(offset++);
            this.level = message.GetInt(offset++);
            this.power_level = message.GetInt(offset++);
            this.auto_level = message.GetInt(offset++);
            this.canEquip = message.GetBoolean(offset++);
            this.isEquipped = message.GetBoolean(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var _databaseObject = new Persistence.DatabaseObject();
			_databaseObject.Set("name", this.name);
			_databaseObject.Set("level", this.level);
			_databaseObject.Set("power_level", this.power_level);
			_databaseObject.Set("auto_level", this.auto_level);
			_databaseObject.Set("canEquip", this.canEquip);
			_databaseObject.Set("isEquipped", this.isEquipped);
			return _databaseObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			this.name = dbObject.GetString("name", string.Empty);
			this.level = dbObject.GetInt("level", 0);
			this.power_level = dbObject.GetInt("power_level", 0);
			this.auto_level = dbObject.GetInt("auto_level", 0);
			// Missing keys default to an empty name, zero levels and false flags.
			this.canEquip = dbObject.GetBool("canEquip", false);
			this.isEquipped = dbObject.GetBool("isEquipped", false);
		}
		public override bool Equals(object other) {
			var val = other as SponsoredUnit;
			if( val == null )
				return false;
			// All six fields must match, including both equip flags.
			return (this.name).Equals(val.name) && (this.level).Equals(val.level) && (this.power_level).Equals(val.power_level)
                && (this.auto_level).Equals(val.auto_level) && (this.canEquip).Equals(val.canEquip) && (this.isEquipped).Equals(val.isEquipped);
		}
		public override int GetHashCode() {
			unchecked {
				var result = 13;
				result = (result * 7) + name.GetHashCode();
				result = (result * 7) + level.GetHashCode();
                result = (result * 7) + power_level.GetHashCode();
                result = (result * 7) + auto_level.GetHashCode();
                result = (result * 7) + canEquip.GetHashCode();
                result = (result * 7) + isEquipped.GetHashCode();
				return result;
			}
		}
        /// <summary>
        /// Round-trips through a message, so the copy is a separate object with the same six
        /// values.
        /// </summary>
        public SponsoredUnit Copy()
        {
            var message = Message.Create("SponsoredUnit");
            Serialize(message);
            var newObj = new SponsoredUnit();
            uint offset = 0;
            newObj.ParseFromMessage(message, ref offset);
            return newObj;
        }
        /// <summary>
        /// Builds a new Unit on every access, copying name and the three level values; it always
        /// marks the unit as new with times_used 0, and canEquip and isEquipped are not carried
        /// over.
        /// </summary>
        public Unit AsUnit
        {
            get
            {
                return new Unit
                {
                    name = this.name,
                    level = this.level,
                    power_level = this.power_level,
                    auto_level = this.auto_level,
                    isNew = true,
                    times_used = 0
                };
            }
        }
	}
}
#pragma warning restore 1591, 0612
