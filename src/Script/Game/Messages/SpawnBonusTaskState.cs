/*
 * The changing part of a spawn task: time left, task state, lane and horizontal position. It takes
 * four message slots in a fixed order, with state as an int, and ParseFromMessage moves the offset
 * past all four. Its database keys are flat, so SpawnBonusTask can merge them into its own record;
 * missing keys read back as zero.
 */
using Common;
using ServiceMessages;

namespace Messages
{
	public class SpawnBonusTaskState
	{
		public float timeLeft;
		public TaskState state;
		public int lane;
		public float posx;

		public SpawnBonusTaskState() { }

		public void Serialize(Message message)
		{
			message.Add(timeLeft);
			message.Add((int)state);
			message.Add(lane);
			message.Add(posx);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			timeLeft = message.GetFloat(offset++);
			state = (TaskState)message.GetInt(offset++);
			lane = message.GetInt(offset++);
			posx = message.GetFloat(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("timeLeft", timeLeft);
			dbObject.Set("state", (int)state);
			dbObject.Set("lane", lane);
			dbObject.Set("posx", posx);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			timeLeft = dbObject.GetFloat("timeLeft", 0f);
			state = (TaskState)dbObject.GetInt("state", 0);
			lane = dbObject.GetInt("lane", 0);
			posx = dbObject.GetFloat("posx", 0f);
		}

		public override bool Equals(object other)
		{
			SpawnBonusTaskState o = other as SpawnBonusTaskState;
			if(o == null) return false;
			// float.Equals treats NaN as equal to NaN, unlike ==, so a NaN time or position still
			// compares equal.
			return timeLeft.Equals(o.timeLeft) && state.Equals(o.state) && lane.Equals(o.lane) && posx.Equals(o.posx);
		}

		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + timeLeft.GetHashCode();
			hash = (hash * 7) + state.GetHashCode();
			hash = (hash * 7) + lane.GetHashCode();
			hash = (hash * 7) + posx.GetHashCode();
			return hash;
		}
	}
}
