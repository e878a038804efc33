/*
 * One player's command: frame, player, button, key, lane, position, agent and target units, and a
 * from-server flag. It moves through messages as nine values in a fixed order, and through
 * database objects by field name.
 */
using Common;
using ServiceMessages;

namespace Messages
{
	public class PlayerCommand
	{
		/// <summary>
		/// Battle.InjectCommand overwrites playerId and frame after parsing a player's message.
		/// </summary>
		public int frame;
		public int playerId;
		public GameButton buttonId;
		public int key;
		public int laneId;
		public float posx;
		public int agentUnitId;
		public int targetUnitId;
		public bool fromServer;

		public PlayerCommand() { }

		public void Serialize(Message message)
		{
			message.Add(frame);
			message.Add(playerId);
			message.Add((int)buttonId);
			message.Add(key);
			message.Add(laneId);
			message.Add(posx);
			message.Add(agentUnitId);
			message.Add(targetUnitId);
			message.Add(fromServer);
		}

		public void ParseFromMessage(Message message)
		{
			// Reads from the message's first value.
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Must match Serialize's order; offset ends nine past where it began.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			frame = message.GetInt(offset++);
			playerId = message.GetInt(offset++);
			// The button is sent as its int value and cast back, so any int round-trips.
			buttonId = (GameButton)message.GetInt(offset++);
			key = message.GetInt(offset++);
			laneId = message.GetInt(offset++);
			posx = message.GetFloat(offset++);
			agentUnitId = message.GetInt(offset++);
			targetUnitId = message.GetInt(offset++);
			fromServer = message.GetBoolean(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("frame", frame);
			dbObject.Set("playerId", playerId);
			dbObject.Set("buttonId", (int)buttonId);
			dbObject.Set("key", key);
			dbObject.Set("laneId", laneId);
			dbObject.Set("posx", posx);
			dbObject.Set("agentUnitId", agentUnitId);
			dbObject.Set("targetUnitId", targetUnitId);
			dbObject.Set("fromServer", fromServer);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Missing keys give 0 or false, so buttonId becomes (GameButton)0.
			frame = dbObject.GetInt("frame", 0);
			playerId = dbObject.GetInt("playerId", 0);
			buttonId = (GameButton)dbObject.GetInt("buttonId", 0);
			key = dbObject.GetInt("key", 0);
			laneId = dbObject.GetInt("laneId", 0);
			posx = dbObject.GetFloat("posx", 0f);
			agentUnitId = dbObject.GetInt("agentUnitId", 0);
			targetUnitId = dbObject.GetInt("targetUnitId", 0);
			fromServer = dbObject.GetBool("fromServer", false);
		}
	}
}
