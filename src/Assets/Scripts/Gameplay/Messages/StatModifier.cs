/*
 * Describes a stat modifier made of a power id, a field name, a sum, a factor, a time and flags.
 * It converts to and from a positional Message and a keyed DatabaseObject. SummonerComponentState
 * serializes lists of these inline, so the six message slots here form part of that larger layout.
 */
using System;
using Common;
using Persistence;
using ServiceMessages;
using UnityEngine;

namespace Messages
{
    public class StatModifier
    {
        public float sum;
        public float factor;
        public float time;
        public StatModifierFlags flags;
        /// <summary>
        /// Both strings start as empty rather than null; Equals and GetHashCode call instance
        /// methods on them.
        /// </summary>
        public string powerId = string.Empty;
        public string @field = string.Empty;

        public StatModifier() {
        }

        public void Serialize(Message message)
        {
            // The two strings are written first, ahead of the floats, an order that differs from
            // the field declarations. ParseFromMessage must read in this order, not declaration
            // order.
            message.Add(powerId);
            message.Add(@field);
            message.Add(sum);
            message.Add(factor);
            message.Add(time);
            message.Add((int) flags);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            powerId = message.GetString(offset++);
            @field = message.GetString(offset++);
            sum = message.GetFloat(offset++);
            factor = message.GetFloat(offset++);
            time = message.GetFloat(offset++);
            // The flags are restored by a plain int cast, so any int value round-trips unchanged,
            // whether or not it names a single member.
            flags = (StatModifierFlags) message.GetInt(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("powerId", powerId);
            dbObject.Set("field", @field);
            dbObject.Set("sum", sum);
            dbObject.Set("factor", factor);
            dbObject.Set("time", time);
            dbObject.Set("flags", (int) flags);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.powerId = dbObject.GetString("powerId", string.Empty);
            // Stored under the key "field" without the @, because the @ only marks the identifier
            // in C# and is not part of the name.
            this.@field = dbObject.GetString("field", string.Empty);
            this.sum = dbObject.GetFloat("sum", 0f);
            this.factor = dbObject.GetFloat("factor", 0f);
            this.time = dbObject.GetFloat("time", 0f);
            this.flags = (StatModifierFlags) (int) dbObject.GetInt("flags");
        }

        override public bool Equals(object other)
        {
            StatModifier o = other as StatModifier;
            if (o is StatModifier)
            {
                return false
                        || !this.powerId.Equals(o.powerId)
                        || !this.@field.Equals(o.@field)
                        || !this.sum.Equals(o.sum)
                        || !this.factor.Equals(o.factor)
                        || !this.time.Equals(o.time)
                        || !this.flags.Equals(o.flags)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + this.powerId.GetHashCode();
            hash = (hash * 7) + this.@field.GetHashCode();
            hash = (hash * 7) + this.sum.GetHashCode();
            hash = (hash * 7) + this.factor.GetHashCode();
            hash = (hash * 7) + this.time.GetHashCode();
            hash = (hash * 7) + this.flags.GetHashCode();
            return hash;
        }

        public StatModifier Copy()
        {
            Message msg = Message.Create("StatModifier");
            this.Serialize(msg);
            StatModifier res = new StatModifier();
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
