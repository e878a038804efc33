/*
 * Holds an attack component's cooldown, rate, state and enemy id and moves them between three
 * forms: a positional Message, a keyed DatabaseObject, and a copy. Serialize and ParseFromMessage
 * must keep the same field order, since the message carries no keys. The database form is keyed by
 * name, so it does not depend on order. Equals and GetHashCode both cover all four fields.
 */
using System;
using Common;
using Persistence;
using ServiceMessages;
using UnityEngine;

namespace Messages
{
    public class AttackComponentState
    {
        public float cooldown;
        public float attackRate;
        public AttackComponent.State state;
        public int enemyID;

        public AttackComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add(cooldown);
            message.Add(attackRate);
            // The enum travels as its int value, and ParseFromMessage casts it back without
            // checking that the value is a defined member.
            message.Add((int) state);
            message.Add(enemyID);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Reads four consecutive slots starting at offset and leaves offset four past where it
        /// began. A caller embedding this state in a larger message can therefore keep reading
        /// right after it.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            cooldown = message.GetFloat(offset++);
            attackRate = message.GetFloat(offset++);
            state = (AttackComponent.State) message.GetInt(offset++);
            enemyID = message.GetInt(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("cooldown", cooldown);
            dbObject.Set("attackRate", attackRate);
            dbObject.Set("state", (int) state);
            dbObject.Set("enemyID", enemyID);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.cooldown = dbObject.GetFloat("cooldown", 0f);
            this.attackRate = dbObject.GetFloat("attackRate", 0f);
            this.state = (AttackComponent.State) (int) dbObject.GetInt("state");
            this.enemyID = dbObject.GetInt("enemyID", 0);
        }

        override public bool Equals(object other)
        {
            AttackComponentState o = other as AttackComponentState;
            if (o is AttackComponentState)
            {
                // || binds tighter than ?:, so this returns true only when no field differs. Float
                // Equals treats two NaN values as equal, unlike ==.
                return false
                        || !this.cooldown.Equals(o.cooldown)
                        || !this.attackRate.Equals(o.attackRate)
                        || !this.state.Equals(o.state)
                        || !this.enemyID.Equals(o.enemyID)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + this.cooldown.GetHashCode();
            hash = (hash * 7) + this.attackRate.GetHashCode();
            hash = (hash * 7) + this.state.GetHashCode();
            hash = (hash * 7) + this.enemyID.GetHashCode();
            return hash;
        }

        public AttackComponentState Copy()
        {
            Message msg = Message.Create("AttackComponentState");
            this.Serialize(msg);
            AttackComponentState res = new AttackComponentState();
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
