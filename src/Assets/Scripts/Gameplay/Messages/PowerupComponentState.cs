/*
 * Stores a powerup component's state and converts it to and from a Message and a DatabaseObject.
 * The state covers the enum state, player, frame counters, depth, repeat count, current powerup, a
 * die-after flag and a list of target ids. The message layout is nine fixed slots, then a count,
 * then that many target ints, so the reader must consume exactly what Serialize wrote. Copy relies
 * on that round trip, and Equals compares targets element by element.
 */
using System;
using Common;
using Persistence;
using ServiceMessages;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Messages
{
    public class PowerupComponentState
    {
        public PowerupComponent.State state;
        public int playerId;
        public int nextStateFrame;
        public int nextCooldownFrame;
        public int noReturnFrame;
        public int depth;
        public int repeatCount;
        public PowerType currentPowerup;
        public bool mustDieAfterPowerup;
        /// <summary>
        /// ToDatabaseObject and Equals call into targets directly, so they depend on it being
        /// non-null. Serialize instead writes a count of 0 when it is null.
        /// </summary>
        public List<int> targets = new List<int>();

        public PowerupComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add((int)state);
            message.Add(playerId);
            message.Add(nextStateFrame);
            message.Add(nextCooldownFrame);
            message.Add(noReturnFrame);
            message.Add(depth);
            message.Add(repeatCount);
            message.Add((int)currentPowerup);
            message.Add(mustDieAfterPowerup);
            // The count prefix tells the reader how many target slots follow, and a null list is
            // written the same as an empty one. Example: targets [4, 9] adds slots 2, 4, 9 after
            // the nine fixed fields, 12 slots in all.
            message.Add(targets == null ? 0 : (int)targets.Count());
            if (targets != null)
            for (int i = 0; i < targets.Count; i++)
            {
                int e = targets[i];
                    message.Add(e);
            }
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            state = (PowerupComponent.State) message.GetInt(offset++);
            playerId = message.GetInt(offset++);
            nextStateFrame = message.GetInt(offset++);
            nextCooldownFrame = message.GetInt(offset++);
            noReturnFrame = message.GetInt(offset++);
            depth = message.GetInt(offset++);
            repeatCount = message.GetInt(offset++);
            currentPowerup = (PowerType) message.GetInt(offset++);
            // Read as a boolean to match the bool Add in Serialize; each slot must be read with
            // the type it was written with.
            mustDieAfterPowerup = message.GetBoolean(offset++);
            int targetsCount = message.GetInt(offset++);
            // The list is reused rather than replaced, so anyone holding a reference to targets
            // sees the new contents. It is emptied first so stale targets do not survive.
            if (targets == null) { targets = new System.Collections.Generic.List<int>(); } else { targets.Clear(); }
            // With a count of 0, or a negative count, the loop does not run and targets stays
            // empty.
            for (uint i = 0; i < targetsCount; i++)
            {
                if (targets.Count > i) { targets[(int)i] = message.GetInt(offset++); } else { targets.Add(message.GetInt(offset++)); }
            }
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("state", (int) state);
            dbObject.Set("playerId", playerId);
            dbObject.Set("nextStateFrame", nextStateFrame);
            dbObject.Set("nextCooldownFrame", nextCooldownFrame);
            dbObject.Set("noReturnFrame", noReturnFrame);
            dbObject.Set("depth", depth);
            dbObject.Set("repeatCount", repeatCount);
            dbObject.Set("currentPowerup", (int) currentPowerup);
            dbObject.Set("mustDieAfterPowerup", mustDieAfterPowerup);
            DatabaseArray targetsObject = new DatabaseArray();
            // Targets go into a DatabaseArray in list order, which FromDatabaseObject reads back
            // by index.
            this.targets.ForEach(o =>
            {
                targetsObject.Add(o);
            });
            dbObject.Set("targets", targetsObject);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.state = (PowerupComponent.State) (int) dbObject.GetInt("state");
            this.playerId = dbObject.GetInt("playerId", 0);
            this.nextStateFrame = dbObject.GetInt("nextStateFrame", 0);
            this.nextCooldownFrame = dbObject.GetInt("nextCooldownFrame", 0);
            this.noReturnFrame = dbObject.GetInt("noReturnFrame", 0);
            this.depth = dbObject.GetInt("depth", 0);
            this.repeatCount = dbObject.GetInt("repeatCount", 0);
            this.currentPowerup = (PowerType) (int) dbObject.GetInt("currentPowerup");
            this.mustDieAfterPowerup = dbObject.GetBool("mustDieAfterPowerup", false);
            {
                // A missing targets array leaves the list as it was. Entries that are found are
                // appended with Add.
                var dbArray = dbObject.GetArray("targets");
                if (dbArray != null)
                {
                    for (var i = 0; i < dbArray.Count(); i++)
                    {
                        this.targets.Add(dbArray.GetInt(i));
                    }
                }
            }
        }

        override public bool Equals(object other)
        {
            PowerupComponentState o = other as PowerupComponentState;
            if (o is PowerupComponentState)
            {
                // Targets are compared with SequenceEqual, so order and length matter: [1, 2] and
                // [2, 1] are not equal.
                return false
                        || !this.state.Equals(o.state)
                        || !this.playerId.Equals(o.playerId)
                        || !this.nextStateFrame.Equals(o.nextStateFrame)
                        || !this.nextCooldownFrame.Equals(o.nextCooldownFrame)
                        || !this.noReturnFrame.Equals(o.noReturnFrame)
                        || !this.depth.Equals(o.depth)
                        || !this.repeatCount.Equals(o.repeatCount)
                        || !this.currentPowerup.Equals(o.currentPowerup)
                        || !this.mustDieAfterPowerup.Equals(o.mustDieAfterPowerup)
                        || !this.targets.SequenceEqual(o.targets)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + this.state.GetHashCode();
            hash = (hash * 7) + this.playerId.GetHashCode();
            hash = (hash * 7) + this.nextStateFrame.GetHashCode();
            hash = (hash * 7) + this.nextCooldownFrame.GetHashCode();
            hash = (hash * 7) + this.noReturnFrame.GetHashCode();
            hash = (hash * 7) + this.depth.GetHashCode();
            hash = (hash * 7) + this.repeatCount.GetHashCode();
            hash = (hash * 7) + this.currentPowerup.GetHashCode();
            hash = (hash * 7) + this.mustDieAfterPowerup.GetHashCode();
            hash = (hash * 7) + this.targets.GetHashCode();
            return hash;
        }

        public PowerupComponentState Copy()
        {
            Message msg = Message.Create("PowerupComponentState");
            this.Serialize(msg);
            PowerupComponentState res = new PowerupComponentState();
            // Going through a fresh Message yields a new targets list, so changes to the copy's
            // targets do not reach this instance.
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
