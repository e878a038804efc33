/*
 * Holds a summoner's pending spawn frames, its tier and a list of StatModifier entries, and
 * converts all of it to and from a Message and a DatabaseObject. Both lists are written as a count
 * followed by their elements, and each modifier writes its own six slots inline. Parsing therefore
 * walks a single offset through the spawn frames, the tier and every modifier in turn. Copy
 * round-trips through a Message, which builds new StatModifier objects, and Equals compares both
 * lists element by element.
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
    public class SummonerComponentState
    {
        public List<int> nextFrameSpawn = new List<int>();
        public int tier;
        public List<StatModifier> modifiers = new List<StatModifier>();

        public SummonerComponentState() {
        }

        public void Serialize(Message message)
        {
            // Layout example: spawn frames [10, 20] and one modifier give slot 0 = 2, slots 1–2 =
            // 10 and 20, slot 3 = tier, slot 4 = 1, then slots 5–10 for the modifier, eleven slots
            // in all.
            message.Add(nextFrameSpawn == null ? 0 : (int)nextFrameSpawn.Count());
            if (nextFrameSpawn != null)
            for (int i = 0; i < nextFrameSpawn.Count; i++)
            {
                int e = nextFrameSpawn[i];
                    message.Add(e);
            }
            message.Add(tier);
            message.Add(modifiers == null ? 0 : (int)modifiers.Count());
            if (modifiers != null)
            for (int i = 0; i < modifiers.Count; i++)
            {
                StatModifier e = modifiers[i];
                    e.Serialize(message);
            }
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Because offset is passed by ref into each StatModifier, it points just past the last
        /// modifier when the call returns. In the example above it ends at 11 when starting from 0.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            int nextFrameSpawnCount = message.GetInt(offset++);
            if (nextFrameSpawn == null) { nextFrameSpawn = new System.Collections.Generic.List<int>(); } else { nextFrameSpawn.Clear(); }
            for (uint i = 0; i < nextFrameSpawnCount; i++)
            {
                if (nextFrameSpawn.Count > i) { nextFrameSpawn[(int)i] = message.GetInt(offset++); } else { nextFrameSpawn.Add(message.GetInt(offset++)); }
            }
            // Tier sits between the two lists, so it can only be read after all spawn frames have
            // been consumed.
            tier = message.GetInt(offset++);
            int modifiersCount = message.GetInt(offset++);
            // The existing list is emptied, so the loop below always creates a new StatModifier
            // for each entry rather than reusing an old one.
            if (modifiers == null) { modifiers = new System.Collections.Generic.List<StatModifier>(); } else { modifiers.Clear(); }
            for (uint i = 0; i < modifiersCount; i++)
            {
                StatModifier toParseStatModifier = null;
                if (modifiers.Count > i) { toParseStatModifier = modifiers[(int)i]; } else { toParseStatModifier = new StatModifier(); modifiers.Add(toParseStatModifier); }
                toParseStatModifier.ParseFromMessage(message, ref offset);
            }
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            DatabaseArray nextFrameSpawnObject = new DatabaseArray();
            this.nextFrameSpawn.ForEach(o =>
            {
                nextFrameSpawnObject.Add(o);
            });
            dbObject.Set("nextFrameSpawn", nextFrameSpawnObject);
            dbObject.Set("tier", tier);
            DatabaseArray modifiersObject = new DatabaseArray();
            // Each modifier is stored as a nested DatabaseObject, which FromDatabaseObject turns
            // back into a new StatModifier via GetObject.
            this.modifiers.ForEach(o =>
            {
                modifiersObject.Add(o.ToDatabaseObject());
            });
            dbObject.Set("modifiers", modifiersObject);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            {
                var dbArray = dbObject.GetArray("nextFrameSpawn");
                if (dbArray != null)
                {
                    for (var i = 0; i < dbArray.Count(); i++)
                    {
                        this.nextFrameSpawn.Add(dbArray.GetInt(i));
                    }
                }
            }
            this.tier = dbObject.GetInt("tier", 0);
            {
                var dbArray = dbObject.GetArray("modifiers");
                if (dbArray != null)
                {
                    for (var i = 0; i < dbArray.Count(); i++)
                    {
                        StatModifier item = new StatModifier();
                        item.FromDatabaseObject(dbArray.GetObject(i));
                        this.modifiers.Add(item);
                    }
                }
            }
        }

        override public bool Equals(object other)
        {
            SummonerComponentState o = other as SummonerComponentState;
            if (o is SummonerComponentState)
            {
                // Modifiers compare with SequenceEqual, which calls StatModifier.Equals on each
                // pair. Two lists holding distinct but field-equal modifiers are therefore equal.
                return false
                        || !this.nextFrameSpawn.SequenceEqual(o.nextFrameSpawn)
                        || !this.tier.Equals(o.tier)
                        || !this.modifiers.SequenceEqual(o.modifiers)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + this.nextFrameSpawn.GetHashCode();
            hash = (hash * 7) + this.tier.GetHashCode();
            hash = (hash * 7) + this.modifiers.GetHashCode();
            return hash;
        }

        public SummonerComponentState Copy()
        {
            Message msg = Message.Create("SummonerComponentState");
            this.Serialize(msg);
            SummonerComponentState res = new SummonerComponentState();
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
