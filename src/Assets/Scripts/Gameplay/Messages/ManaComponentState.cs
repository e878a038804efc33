/*
 * Carries mana, super charge and mana reload multiplier, converting them to and from a positional
 * Message and a keyed DatabaseObject. It also gives value equality and a copy made by
 * round-tripping through a Message. The three floats occupy three message slots in the order
 * Serialize writes them, and ParseFromMessage reads them back in that same order.
 */
using System;
using Common;
using Persistence;
using ServiceMessages;
using UnityEngine;

namespace Messages
{
    public class ManaComponentState
    {
        public float mana;
        public float superCharge;
        public float manaReloadMultiplier;

        public ManaComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add(mana);
            message.Add(superCharge);
            message.Add(manaReloadMultiplier);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            mana = message.GetFloat(offset++);
            superCharge = message.GetFloat(offset++);
            manaReloadMultiplier = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("mana", mana);
            dbObject.Set("superCharge", superCharge);
            dbObject.Set("manaReloadMultiplier", manaReloadMultiplier);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            // A missing key falls back to 0f, so a record saved without a field loads with that
            // value at zero, including the multiplier.
            this.mana = dbObject.GetFloat("mana", 0f);
            this.superCharge = dbObject.GetFloat("superCharge", 0f);
            this.manaReloadMultiplier = dbObject.GetFloat("manaReloadMultiplier", 0f);
        }

        override public bool Equals(object other)
        {
            ManaComponentState o = other as ManaComponentState;
            // as yields null for a null or differently typed argument, so the is test fails and
            // the method returns false.
            if (o is ManaComponentState)
            {
                return false
                        || !this.mana.Equals(o.mana)
                        || !this.superCharge.Equals(o.superCharge)
                        || !this.manaReloadMultiplier.Equals(o.manaReloadMultiplier)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Each step multiplies by 7 and adds the next field's hash, so the same values stored
            // in a different field order give a different hash.
            var hash = 13;
            hash = (hash * 7) + this.mana.GetHashCode();
            hash = (hash * 7) + this.superCharge.GetHashCode();
            hash = (hash * 7) + this.manaReloadMultiplier.GetHashCode();
            return hash;
        }

        public ManaComponentState Copy()
        {
            Message msg = Message.Create("ManaComponentState");
            this.Serialize(msg);
            ManaComponentState res = new ManaComponentState();
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
