/*
 * Holds two ints and a float and maps them to three consecutive Message slots and to three named
 * database keys. Copy round-trips the values through a Message.
 */
using ServiceMessages;

namespace Messages
{
	public class MinionSpawnInitialize
	{
		public int startingLane;
		public int startingPoolAmount;
		public float startingAutoCooldown;

		public MinionSpawnInitialize() { }

		public void Serialize(Message message)
		{
			// Three slots in this order. ParseFromMessage reads them back as int, int, float, so
			// reordering either side shifts every value.
			message.Add(startingLane);
			message.Add(startingPoolAmount);
			message.Add(startingAutoCooldown);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			startingLane = message.GetInt(offset++);
			startingPoolAmount = message.GetInt(offset++);
			startingAutoCooldown = message.GetFloat(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("startingLane", startingLane);
			dbObject.Set("startingPoolAmount", startingPoolAmount);
			dbObject.Set("startingAutoCooldown", startingAutoCooldown);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Absent keys default to 0 or 0.0f.
			startingLane = dbObject.GetInt("startingLane", 0);
			startingPoolAmount = dbObject.GetInt("startingPoolAmount", 0);
			startingAutoCooldown = dbObject.GetFloat("startingAutoCooldown", 0.0f);
		}

		public override bool Equals(object other)
		{
			MinionSpawnInitialize ot = other as MinionSpawnInitialize;
			if(ot == null) return false;
			return (startingLane.Equals(ot.startingLane) && startingPoolAmount.Equals(ot.startingPoolAmount) && startingAutoCooldown.Equals(ot.startingAutoCooldown));
		}

		public override int GetHashCode()
		{
			// Example: startingLane 1 and startingPoolAmount 5 give 13*7+1 = 92, then 92*7+5 =
			// 649, before the cooldown's hash is added the same way.
			int hash = 13;
			hash = (hash * 7) + this.startingLane.GetHashCode();
			hash = (hash * 7) + this.startingPoolAmount.GetHashCode();
			hash = (hash * 7) + this.startingAutoCooldown.GetHashCode();
			return hash;
		}

        public MinionSpawnInitialize Copy()
        {
            var message = Message.Create(typeof(MinionSpawnInitialize).Name);
            Serialize(message);
            var result = new MinionSpawnInitialize();
            uint offset = 0;
            result.ParseFromMessage(message, ref offset);
            return result;
        }
	}
}
