/*
 * Describes one tier's settings: a time, a spawn modifier name, a mana reload multiplier, and the
 * automatic and pool spawn cooldowns, size and step for minions. It converts to a positional
 * Message and a keyed DatabaseObject and provides value equality and a Message-based copy. The
 * Message form is seven fixed slots with no count prefix, so every Tier in a message has the same
 * size.
 */
using System;
using Common;
using Persistence;
using ServiceMessages;
using UnityEngine;

namespace Messages
{
    public class Tier
    {
        public int time;
        public string spawnModifier = string.Empty;
        public float manaReloadMultiplier;
        public float spawnMinionAutoCooldown;
        public float spawnMinionPoolCooldown;
        public int spawnMinionPoolSize;
        public int spawnMinionPoolStep;

        public Tier() {
        }

        public void Serialize(Message message)
        {
            message.Add(time);
            // The string occupies a single slot between the int time and the floats, and
            // ParseFromMessage reads it with GetString at the same position.
            message.Add(spawnModifier);
            message.Add(manaReloadMultiplier);
            message.Add(spawnMinionAutoCooldown);
            message.Add(spawnMinionPoolCooldown);
            message.Add(spawnMinionPoolSize);
            message.Add(spawnMinionPoolStep);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads slots offset through offset + 6 and moves offset on by seven. It mixes GetInt,
        /// GetString and GetFloat to mirror the types Serialize wrote.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            time = message.GetInt(offset++);
            spawnModifier = message.GetString(offset++);
            manaReloadMultiplier = message.GetFloat(offset++);
            spawnMinionAutoCooldown = message.GetFloat(offset++);
            spawnMinionPoolCooldown = message.GetFloat(offset++);
            spawnMinionPoolSize = message.GetInt(offset++);
            spawnMinionPoolStep = message.GetInt(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("time", time);
            dbObject.Set("spawnModifier", spawnModifier);
            dbObject.Set("manaReloadMultiplier", manaReloadMultiplier);
            dbObject.Set("spawnMinionAutoCooldown", spawnMinionAutoCooldown);
            dbObject.Set("spawnMinionPoolCooldown", spawnMinionPoolCooldown);
            dbObject.Set("spawnMinionPoolSize", spawnMinionPoolSize);
            dbObject.Set("spawnMinionPoolStep", spawnMinionPoolStep);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.time = dbObject.GetInt("time", 0);
            // Defaults mirror a fresh instance: an empty string for spawnModifier and zero for
            // each number. A record missing every key therefore loads like new Tier().
            this.spawnModifier = dbObject.GetString("spawnModifier", string.Empty);
            this.manaReloadMultiplier = dbObject.GetFloat("manaReloadMultiplier", 0f);
            this.spawnMinionAutoCooldown = dbObject.GetFloat("spawnMinionAutoCooldown", 0f);
            this.spawnMinionPoolCooldown = dbObject.GetFloat("spawnMinionPoolCooldown", 0f);
            this.spawnMinionPoolSize = dbObject.GetInt("spawnMinionPoolSize", 0);
            this.spawnMinionPoolStep = dbObject.GetInt("spawnMinionPoolStep", 0);
        }

        override public bool Equals(object other)
        {
            Tier o = other as Tier;
            if (o is Tier)
            {
                // Evaluation stops at the first differing field. The string is compared with
                // string Equals, which is ordinal, so case matters.
                return false
                        || !this.time.Equals(o.time)
                        || !this.spawnModifier.Equals(o.spawnModifier)
                        || !this.manaReloadMultiplier.Equals(o.manaReloadMultiplier)
                        || !this.spawnMinionAutoCooldown.Equals(o.spawnMinionAutoCooldown)
                        || !this.spawnMinionPoolCooldown.Equals(o.spawnMinionPoolCooldown)
                        || !this.spawnMinionPoolSize.Equals(o.spawnMinionPoolSize)
                        || !this.spawnMinionPoolStep.Equals(o.spawnMinionPoolStep)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + this.time.GetHashCode();
            hash = (hash * 7) + this.spawnModifier.GetHashCode();
            hash = (hash * 7) + this.manaReloadMultiplier.GetHashCode();
            hash = (hash * 7) + this.spawnMinionAutoCooldown.GetHashCode();
            hash = (hash * 7) + this.spawnMinionPoolCooldown.GetHashCode();
            hash = (hash * 7) + this.spawnMinionPoolSize.GetHashCode();
            hash = (hash * 7) + this.spawnMinionPoolStep.GetHashCode();
            return hash;
        }

        public Tier Copy()
        {
            Message msg = Message.Create("Tier");
            this.Serialize(msg);
            Tier res = new Tier();
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
