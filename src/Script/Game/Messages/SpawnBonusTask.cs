/*
 * A bonus spawn task split into fixed settings (description, originalTime, normalDist, deviation)
 * and a changing part that GetState and SetState copy to and from a SpawnBonusTaskState. On the
 * wire it is a description-present flag, the description when present, the three settings, then
 * the state's four slots. In the database the state's keys sit at the top level of the task's own
 * record, beside the setting keys. Equality and hashing cover both parts.
 */
using Common;
using ServiceMessages;

namespace Messages
{
	public class SpawnBonusTask
	{
		public UnitDescription description;
		public float originalTime;
		public float timeLeft;
		public bool normalDist;
		public float deviation;
		public TaskState state;
		public int lane;
		public float posx;

		public SpawnBonusTask() { }

		public SpawnBonusTaskState GetState()
		{
			var s = new SpawnBonusTaskState();
			s.timeLeft = timeLeft;
			s.state = state;
			s.lane = lane;
			s.posx = posx;
			return s;
		}

		public void SetState(SpawnBonusTaskState s)
		{
			timeLeft = s.timeLeft;
			state = s.state;
			lane = s.lane;
			posx = s.posx;
		}

		public void Serialize(Message message)
		{
			if(description != null)
			{
				message.Add(true);
				description.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			message.Add(originalTime);
			message.Add(normalDist);
			message.Add(deviation);
			GetState().Serialize(message);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// With a false flag the description already held is kept.
			if(message.GetBoolean(offset++))
			{
				if(description == null) description = new UnitDescription();
				description.ParseFromMessage(message, ref offset);
			}
			originalTime = message.GetFloat(offset++);
			normalDist = message.GetBoolean(offset++);
			deviation = message.GetFloat(offset++);
			var s = new SpawnBonusTaskState();
			s.ParseFromMessage(message, ref offset);
			SetState(s);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			// The state's keys (timeLeft, state, lane, posx) share this record, so setting keys
			// must not reuse those names.
			var dbObject = GetState().ToDatabaseObject();
			dbObject.Set("description_is_null", description == null);
			if(description != null)
			{
				dbObject.Set("description", description.ToDatabaseObject());
			}
			dbObject.Set("originalTime", originalTime);
			dbObject.Set("normalDist", normalDist);
			dbObject.Set("deviation", deviation);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// When the null marker isn't true and no description record exists, the description
			// already held is kept.
			if(dbObject.GetBool("description_is_null") == true)
			{
				description = null;
			}
			else if(dbObject.Contains("description"))
			{
				if(description == null) description = new UnitDescription();
				description.FromDatabaseObject(dbObject.GetObject("description"));
			}
			originalTime = dbObject.GetFloat("originalTime", 0f);
			normalDist = dbObject.GetBool("normalDist", false);
			deviation = dbObject.GetFloat("deviation", 0f);
			var s = new SpawnBonusTaskState();
			// The state is read back from the same flat record it was written into.
			s.FromDatabaseObject(dbObject);
			SetState(s);
		}

		public override bool Equals(object other)
		{
			SpawnBonusTask o = other as SpawnBonusTask;
			if(o == null) return false;
			// Comparing GetState copies compares the four state fields through
			// SpawnBonusTaskState.Equals.
			return (description == null ? o.description == null : description.Equals(o.description)) && originalTime.Equals(o.originalTime)
				&& normalDist.Equals(o.normalDist) && deviation.Equals(o.deviation) && GetState().Equals(o.GetState());
		}

		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + (description == null ? 0 : description.GetHashCode());
			hash = (hash * 7) + originalTime.GetHashCode();
			hash = (hash * 7) + normalDist.GetHashCode();
			hash = (hash * 7) + deviation.GetHashCode();
			hash = (hash * 7) + GetState().GetHashCode();
			return hash;
		}
	}
}
