/*
 * Records the last tier number for a tier component as a single int, moved through one Message
 * slot or one database key, with value equality and a copy.
 */
using System;
using Common;
using Persistence;
using ServiceMessages;
using UnityEngine;

namespace Messages
{
    public class TierComponentState
    {
        public int lastTier;

        public TierComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add(lastTier);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            // One slot is consumed, so offset ends one past its starting value.
            lastTier = message.GetInt(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("lastTier", lastTier);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            // A missing lastTier key loads as 0, the same value a new instance starts with.
            this.lastTier = dbObject.GetInt("lastTier", 0);
        }

        override public bool Equals(object other)
        {
            TierComponentState o = other as TierComponentState;
            if (o is TierComponentState)
            {
                // Two distinct instances with the same lastTier are equal, and GetHashCode gives
                // them the same hash.
                return false
                        || !this.lastTier.Equals(o.lastTier)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // With lastTier 2 the hash is 13 × 7 + 2 = 93.
            var hash = 13;
            hash = (hash * 7) + this.lastTier.GetHashCode();
            return hash;
        }

        public TierComponentState Copy()
        {
            Message msg = Message.Create("TierComponentState");
            this.Serialize(msg);
            TierComponentState res = new TierComponentState();
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
