/*
 * Snapshot of a list of StatModifiers, converted to and from a positional Message and a
 * DatabaseObject array, with order-sensitive equality. In the message the count comes first and
 * then each modifier's own entries, so parsing reads the count and lets each modifier advance the
 * shared offset.
 */
using System.Collections.Generic;
using System.Linq;
using Persistence;
using ServiceMessages;

namespace Messages
{
    public class StatsComponentState
    {
        public List<StatModifier> modifiers = new List<StatModifier>();

        public StatsComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add(modifiers.Count);
            foreach (StatModifier o in modifiers)
            {
                o.Serialize(message);
            }
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            modifiers.Clear();
            // A count of zero or below reads no modifiers and leaves the list empty.
            for (int i = message.GetInt(offset++); i > 0; i--)
            {
                StatModifier o = new StatModifier();
                o.ParseFromMessage(message, ref offset);
                modifiers.Add(o);
            }
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            DatabaseArray modifiers = new DatabaseArray();
            this.modifiers.ForEach(o => modifiers.Add(o.ToDatabaseObject()));
            dbObject.Set("modifiers", modifiers);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.modifiers.Clear();
            // A missing modifiers array leaves the list empty rather than failing.
            DatabaseArray modifiers = dbObject.GetArray("modifiers");
            if (modifiers != null) {
                for (int i = 0; i < modifiers.Count(); i++) {
                    StatModifier o = new StatModifier();
                    o.FromDatabaseObject(modifiers.GetObject(i));
                    this.modifiers.Add(o);
                }
            }
        }

        override public bool Equals(object other)
        {
            StatsComponentState o = other as StatsComponentState;
            return o != null && this.modifiers.SequenceEqual(o.modifiers);
        }

        public override int GetHashCode()
        {
            var hash = 13;
            // Hashes only the count. This stays consistent with Equals, since equal lists have
            // equal counts, but any two lists of the same length collide.
            hash = (hash * 7) + this.modifiers.Count.GetHashCode();
            return hash;
        }
    }
}
