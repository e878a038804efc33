/*
 * Snapshot of a mover's state value, retreat flag and optional ShoveState, converted to and from a
 * positional Message and a keyed DatabaseObject. The nested ShoveState is written inline after a
 * presence flag, so message parsing must read that flag first and then hand the same offset on to
 * ShoveState.
 */
using Common;
using Persistence;
using ServiceMessages;

namespace Messages
{
    public class MoveComponentState
    {
        public MoveComponent.State state;
        public bool retreating;
        public ShoveState shoveState;

        public MoveComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add((int) state);
            message.Add(retreating);
            // The flag tells the reader whether ShoveState's entries follow; without it every
            // later offset would shift.
            if (shoveState != null) { message.Add(true); shoveState.Serialize(message); } else { message.Add(false); }
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            state = (MoveComponent.State) message.GetInt(offset++);
            retreating = message.GetBoolean(offset++);
            if (message.GetBoolean(offset++))
            {
                // Reuses an existing ShoveState instead of allocating one, so a previously parsed
                // object is overwritten in place.
                if (shoveState == null) { shoveState = new ShoveState(); }
                shoveState.ParseFromMessage(message, ref offset);
            }
            else
            {
                shoveState = null;
            }
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("state", (int) state);
            dbObject.Set("retreating", retreating);
            dbObject.Set("shoveState_is_null", shoveState == null);
            if (shoveState != null) { dbObject.Set("shoveState", shoveState.ToDatabaseObject()); }
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            this.state = (MoveComponent.State) dbObject.GetInt("state", 0);
            this.retreating = dbObject.GetBool("retreating", false);
            // GetBool without a default yields a nullable, and a missing marker counts as not
            // null. When the marker is absent and there is no shoveState key, the current
            // shoveState is left unchanged.
            if (dbObject.GetBool("shoveState_is_null") ?? false)
            { this.shoveState = null; }
            else if (dbObject.Contains("shoveState")) {
                if (this.shoveState == null) { this.shoveState = new ShoveState(); }
                this.shoveState.FromDatabaseObject(dbObject.GetObject("shoveState"));
            }
        }

        override public bool Equals(object other)
        {
            MoveComponentState o = other as MoveComponentState;
            return o != null && this.state.Equals(o.state) && this.retreating.Equals(o.retreating)
                && (this.shoveState == null ? o.shoveState == null : this.shoveState.Equals(o.shoveState));
        }

        public override int GetHashCode()
        {
            var hash = 13;
            hash = (hash * 7) + this.state.GetHashCode();
            hash = (hash * 7) + this.retreating.GetHashCode();
            hash = (hash * 7) + (this.shoveState == null ? 0 : this.shoveState.GetHashCode());
            return hash;
        }
    }
}
