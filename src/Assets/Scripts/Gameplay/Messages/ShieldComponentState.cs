/*
 * Snapshot of a shield's cooldown and shield amount, converted to and from a positional Message
 * and a keyed DatabaseObject, with value equality over both fields. The two floats are written and
 * read in the same order, cooldown first, advancing the caller's offset.
 */
using Persistence;
using ServiceMessages;

namespace Messages
{
    public class ShieldComponentState
    {
        public float cooldown;
        public float shield;

        public ShieldComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add(cooldown);
            message.Add(shield);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            cooldown = message.GetFloat(offset++);
            shield = message.GetFloat(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("cooldown", cooldown);
            dbObject.Set("shield", shield);
            return dbObject;
        }

        /// <summary>
        /// Missing keys read as 0, so an empty object gives no cooldown and no shield.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.cooldown = dbObject.GetFloat("cooldown", 0f);
            this.shield = dbObject.GetFloat("shield", 0f);
        }

        override public bool Equals(object other)
        {
            ShieldComponentState o = other as ShieldComponentState;
            return o != null && this.cooldown.Equals(o.cooldown) && this.shield.Equals(o.shield);
        }

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + this.cooldown.GetHashCode();
            hash = (hash * 7) + this.shield.GetHashCode();
            return hash;
        }
    }
}
