/*
 * Snapshot of a component's cooldown, attack timer and attack flags, converted to and from a
 * positional Message and a keyed DatabaseObject, with value equality over every field. Serialize
 * and ParseFromMessage must list the six fields in the same order, since parsing reads by index
 * and advances the caller's shared offset. Adding a field means adding it to all six methods.
 */
using Persistence;
using ServiceMessages;

namespace Messages
{
    public class AutomaticComponentState
    {
        public float cooldown;
        public float timeSinceLastAttack;
        public bool attacked;
        public bool attack;
        public bool cooldownActive;
        public bool once;

        public AutomaticComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add(cooldown);
            message.Add(timeSinceLastAttack);
            message.Add(attacked);
            message.Add(attack);
            message.Add(cooldownActive);
            message.Add(once);
        }

        /// <summary>
        /// Reads six consecutive entries from offset and leaves offset just past them, so the next
        /// object in the same message can be parsed from there.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            cooldown = message.GetFloat(offset++);
            timeSinceLastAttack = message.GetFloat(offset++);
            attacked = message.GetBoolean(offset++);
            attack = message.GetBoolean(offset++);
            cooldownActive = message.GetBoolean(offset++);
            once = message.GetBoolean(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("cooldown", cooldown);
            dbObject.Set("timeSinceLastAttack", timeSinceLastAttack);
            dbObject.Set("attacked", attacked);
            dbObject.Set("attack", attack);
            dbObject.Set("cooldownActive", cooldownActive);
            dbObject.Set("once", once);
            return dbObject;
        }

        /// <summary>
        /// Missing keys fall back to zero and false rather than failing.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.cooldown = dbObject.GetFloat("cooldown", 0f);
            this.timeSinceLastAttack = dbObject.GetFloat("timeSinceLastAttack", 0f);
            this.attacked = dbObject.GetBool("attacked", false);
            this.attack = dbObject.GetBool("attack", false);
            this.cooldownActive = dbObject.GetBool("cooldownActive", false);
            this.once = dbObject.GetBool("once", false);
        }

        override public bool Equals(object other)
        {
            AutomaticComponentState o = other as AutomaticComponentState;
            // The float fields use Equals, under which NaN equals NaN, so two states holding NaN
            // timers still compare equal.
            return o != null
                && this.cooldown.Equals(o.cooldown)
                && this.timeSinceLastAttack.Equals(o.timeSinceLastAttack)
                && this.attacked.Equals(o.attacked)
                && this.attack.Equals(o.attack)
                && this.cooldownActive.Equals(o.cooldownActive)
                && this.once.Equals(o.once);
        }

        public override int GetHashCode()
        {
            var hash = 13;
            // Folds each field into the hash in turn with the 13 and 7 scheme; int arithmetic
            // wraps on overflow in the default unchecked context instead of throwing.
            hash = (hash * 7) + this.cooldown.GetHashCode();
            hash = (hash * 7) + this.timeSinceLastAttack.GetHashCode();
            hash = (hash * 7) + this.attacked.GetHashCode();
            hash = (hash * 7) + this.attack.GetHashCode();
            hash = (hash * 7) + this.cooldownActive.GetHashCode();
            hash = (hash * 7) + this.once.GetHashCode();
            return hash;
        }
    }
}
