/*
 * Describes one upgrade step: id, unit and level values, a time, and three optional Bundle costs.
 * It converts to and from a positional Message and a DatabaseObject. Each optional Bundle has a
 * boolean presence slot before it on the wire and a "_is_null" flag in the database, so readers
 * can tell an absent cost from a present one. Serialize and ParseFromMessage must agree slot for
 * slot, so a new field has to go in at the same position in both. Equals and GetHashCode cover the
 * same seven fields, and Copy reuses the Message round trip.
 */
namespace ServiceMessages
{
    using System;
    using System.Linq;
    using Common;
using Persistence;

    #region Serializable Classes
    /// <summary>
    /// The debugger shows an instance as its id followed by its unit_id in parentheses; for
    /// example, id "up2" with unit_id "u7" shows as up2 (u7).
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{id} ({unit_id})")]
    public class Upgrade
    {

        public Upgrade()
        {
        }

        #region Public Fields

        public string id = string.Empty;
        public string unit_id = string.Empty;
        public int level = 0;
        /// <summary>
        /// Null means there is no cost. Both the wire format and the database format record that
        /// absence explicitly rather than leaving it out.
        /// </summary>
        public Bundle cost = null;
        public int time = 0;
        public Bundle powerup_cost = null;
        public Bundle auto_cost = null;

        #endregion

        #region Public Methods

        public void Serialize(Message message)
        {

            message.Add(id);
            message.Add(unit_id);
            message.Add(level);
            // The flag slot comes first so ParseFromMessage knows whether Bundle slots follow.
            // Without the flag, the read of time would land on a Bundle slot and every later read
            // would be shifted.
            if (cost!= null)
            {
                message.Add(true);
                cost.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            message.Add(time);
            if (powerup_cost!= null)
            {
                message.Add(true);
                powerup_cost.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            if (auto_cost!= null)
            {
                message.Add(true);
                auto_cost.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {

            // Fields are read in exactly the order Serialize wrote them: id, unit_id, level, the
            // cost flag and Bundle, time, then the powerup and auto flags, each followed by its
            // Bundle.
            id = message.GetString(offset++);
            unit_id = message.GetString(offset++);
            level = message.GetInt(offset++);
            // On a true flag, an existing cost instance is reused and refilled in place. On a
            // false flag only the flag slot is consumed and cost keeps its current value, which is
            // null on a fresh instance such as the one Copy creates.
            if (message.GetBoolean(offset++))
            {
                if (cost == null)
                {
                    cost = new Bundle();
                }
                cost.ParseFromMessage(message, ref offset);
            }
            time = message.GetInt(offset++);
            if (message.GetBoolean(offset++))
            {
                if (powerup_cost == null)
                {
                    powerup_cost = new Bundle();
                }
                powerup_cost.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++))
            {
                if (auto_cost == null)
                {
                    auto_cost = new Bundle();
                }
                auto_cost.ParseFromMessage(message, ref offset);
            }
        }

        #endregion

        #region Database related

        public DatabaseObject ToDatabaseObject()
        {
            var dbObj = new DatabaseObject();
            dbObj.Set("id", this.id);
            dbObj.Set("unit_id", this.unit_id);
            dbObj.Set("level", this.level);
            // The flag is written for every instance, but the "cost" key appears only when cost is
            // set.
            dbObj.Set("cost_is_null", this.cost == null);
            if (this.cost != null)
            {
                dbObj.Set("cost", this.cost.ToDatabaseObject());
            }
            dbObj.Set("time", this.time);
            dbObj.Set("powerup_cost_is_null", this.powerup_cost == null);
            if (this.powerup_cost != null)
            {
                dbObj.Set("powerup_cost", this.powerup_cost.ToDatabaseObject());
            }
            dbObj.Set("auto_cost_is_null", this.auto_cost == null);
            if (this.auto_cost != null)
            {
                dbObj.Set("auto_cost", this.auto_cost.ToDatabaseObject());
            }

            return dbObj;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            
            // Missing scalar keys fall back to the same defaults as the field initializers: an
            // empty string for the ids and 0 for level and time.
            this.id = dbObject.GetString("id", string.Empty);
            this.unit_id = dbObject.GetString("unit_id", string.Empty);
            this.level = dbObject.GetInt("level", 0);
            // A stored true flag clears cost. Otherwise cost is filled from the "cost" key when
            // that key is present, reusing any existing instance, and is left untouched when the
            // key is missing.
            var HascostObj = dbObject.GetBool("cost_is_null");
            if(HascostObj == true && HascostObj != null)
            {
                if (this.cost != null)
                {
                    this.cost = null;
                }
            }
            else
            {
                if (dbObject.Contains("cost"))
                {
                    if (this.cost == null)
                    {
                        this.cost = new Bundle();
                    }
                    this.cost.FromDatabaseObject(dbObject.GetObject("cost"));
                }
            }
            this.time = dbObject.GetInt("time", 0);
            var HaspowerupcostObj = dbObject.GetBool("powerup_cost_is_null");
            if(HaspowerupcostObj == true && HaspowerupcostObj != null)
            {
                if (this.powerup_cost != null)
                {
                    this.powerup_cost = null;
                }
            }
            else
            {
                if (dbObject.Contains("powerup_cost"))
                {
                    if (this.powerup_cost == null)
                    {
                        this.powerup_cost = new Bundle();
                    }
                    this.powerup_cost.FromDatabaseObject(dbObject.GetObject("powerup_cost"));
                }
            }
            // auto_cost follows the same three-way rule as cost: a true flag clears it, a present
            // key fills it, and a missing key leaves it unchanged.
            var HasautocostObj = dbObject.GetBool("auto_cost_is_null");
            if(HasautocostObj == true && HasautocostObj != null)
            {
                if (this.auto_cost != null)
                {
                    this.auto_cost = null;
                }
            }
            else
            {
                if (dbObject.Contains("auto_cost"))
                {
                    if (this.auto_cost == null)
                    {
                        this.auto_cost = new Bundle();
                    }
                    this.auto_cost.FromDatabaseObject(dbObject.GetObject("auto_cost"));
                }
            }

        }

        #endregion

        #region Compare

        public override bool Equals(System.Object other)
        {
            Upgrade otherItem = other as Upgrade;
            bool isEqual = true;
            if (otherItem == null)
                return false;
  
            isEqual &= this.id.Equals(otherItem.id);
            isEqual &= this.unit_id.Equals(otherItem.unit_id);
            isEqual &= this.level.Equals(otherItem.level);
            // A null cost matches only a null cost on the other side. A set cost defers to
            // Bundle.Equals, which is passed otherItem.cost even when that is null.
            if(this.cost!= null)
            {
                isEqual &= this.cost.Equals(otherItem.cost);
            }
            else
            {
                isEqual &= otherItem.cost == null;
            }
            isEqual &= this.time.Equals(otherItem.time);
            if(this.powerup_cost!= null)
            {
                isEqual &= this.powerup_cost.Equals(otherItem.powerup_cost);
            }
            else
            {
                isEqual &= otherItem.powerup_cost == null;
            }
            if(this.auto_cost!= null)
            {
                isEqual &= this.auto_cost.Equals(otherItem.auto_cost);
            }
            else
            {
                isEqual &= otherItem.auto_cost == null;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            int foldHash = 13;
            // Each step multiplies the running value by 7 and adds the next field's hash, and a
            // null cost adds 0. For example, with level 3 and a running value h, the step gives
            // h*7 + 3, since an int hashes to itself.
            foldHash = foldHash * 7 + this.id.GetHashCode();
            foldHash = foldHash * 7 + this.unit_id.GetHashCode();
            foldHash = foldHash * 7 + this.level.GetHashCode();
            foldHash = foldHash * 7 + (this.cost == null ? 0 : this.cost.GetHashCode());
            foldHash = foldHash * 7 + this.time.GetHashCode();
            foldHash = foldHash * 7 + (this.powerup_cost == null ? 0 : this.powerup_cost.GetHashCode());
            foldHash = foldHash * 7 + (this.auto_cost == null ? 0 : this.auto_cost.GetHashCode());

            return foldHash;
        }
        #endregion

        #region Copy

        /// <summary>
        /// Returns a deep copy of the instance of this type.
        /// Warning: May be very slow.
        /// </summary>
        public Upgrade Copy()
        {
            // Serializing and then parsing into a new Upgrade gives fresh Bundle instances for
            // every non-null cost, because the new instance starts with all costs null.
            var message = Message.Create("Upgrade");
            Serialize(message);
            var instance = new Upgrade();
            uint offset = 0;
            instance.ParseFromMessage(message, ref offset);
            return instance;
        }

        #endregion

}

    #endregion

}
