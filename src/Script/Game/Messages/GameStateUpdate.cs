/*
 * Holds a battle's state at one frame: the frame, the factory state, and four lists of units,
 * fractioned attacks, traps and spawn bonus tasks. In a message the two ints come first, followed
 * by each list as a count and its elements, in a fixed order. Parsing reads them back in the same
 * way. The state also converts to a database object and compares by value.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;

namespace Messages
{
	public class GameStateUpdate
	{
		public int frame;
		public int factoryState;
		public List<GameObjectState> units = new List<GameObjectState>();
		public List<FractionedAttackState> fractionedAttacks = new List<FractionedAttackState>();
		public List<TrapState> traps = new List<TrapState>();
		public List<SpawnBonusTaskState> spawnBonusTasks = new List<SpawnBonusTaskState>();

		public GameStateUpdate() { }

		public void Serialize(Message message)
		{
			message.Add(frame);
			message.Add(factoryState);
			// A null list writes count 0 and no elements, which parses back as an empty list.
			message.Add(units == null ? 0 : units.Count);
			if(units != null) foreach(GameObjectState o in units) o.Serialize(message);
			message.Add(fractionedAttacks == null ? 0 : fractionedAttacks.Count);
			if(fractionedAttacks != null) foreach(FractionedAttackState o in fractionedAttacks) o.Serialize(message);
			message.Add(traps == null ? 0 : traps.Count);
			if(traps != null) foreach(TrapState o in traps) o.Serialize(message);
			message.Add(spawnBonusTasks == null ? 0 : spawnBonusTasks.Count);
			if(spawnBonusTasks != null) foreach(SpawnBonusTaskState o in spawnBonusTasks) o.Serialize(message);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// For example, 2 units, 0 attacks, 1 trap and 0 tasks are read as frame, factoryState, 2
		/// and two unit records, 0, 1 and one trap record, then 0. Each element's ParseFromMessage
		/// moves offset past that element.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			frame = message.GetInt(offset++);
			factoryState = message.GetInt(offset++);
			// Each list is replaced, not appended to.
			units = new List<GameObjectState>();
			for(int i = message.GetInt(offset++); i > 0; i--)
			{
				var o = new GameObjectState();
				o.ParseFromMessage(message, ref offset);
				units.Add(o);
			}
			fractionedAttacks = new List<FractionedAttackState>();
			for(int i = message.GetInt(offset++); i > 0; i--)
			{
				var o = new FractionedAttackState();
				o.ParseFromMessage(message, ref offset);
				fractionedAttacks.Add(o);
			}
			traps = new List<TrapState>();
			for(int i = message.GetInt(offset++); i > 0; i--)
			{
				var o = new TrapState();
				o.ParseFromMessage(message, ref offset);
				traps.Add(o);
			}
			spawnBonusTasks = new List<SpawnBonusTaskState>();
			for(int i = message.GetInt(offset++); i > 0; i--)
			{
				var o = new SpawnBonusTaskState();
				o.ParseFromMessage(message, ref offset);
				spawnBonusTasks.Add(o);
			}
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("frame", frame);
			dbObject.Set("factoryState", factoryState);
			// The locals share the fields' names, so the fields are reached through this.
			var units = new Persistence.DatabaseArray();
			this.units.ForEach(o => units.Add(o.ToDatabaseObject()));
			dbObject.Set("units", units);
			var fractionedAttacks = new Persistence.DatabaseArray();
			this.fractionedAttacks.ForEach(o => fractionedAttacks.Add(o.ToDatabaseObject()));
			dbObject.Set("fractionedAttacks", fractionedAttacks);
			var traps = new Persistence.DatabaseArray();
			this.traps.ForEach(o => traps.Add(o.ToDatabaseObject()));
			dbObject.Set("traps", traps);
			var spawnBonusTasks = new Persistence.DatabaseArray();
			this.spawnBonusTasks.ForEach(o => spawnBonusTasks.Add(o.ToDatabaseObject()));
			dbObject.Set("spawnBonusTasks", spawnBonusTasks);
			return dbObject;
		}

		public override bool Equals(object other)
		{
			GameStateUpdate o = other as GameStateUpdate;
			if(o == null) return false;
			// Lists count as equal only when they hold the same elements in the same order, each
			// compared by its own Equals.
			return frame.Equals(o.frame) && factoryState.Equals(o.factoryState) && units.SequenceEqual(o.units)
				&& fractionedAttacks.SequenceEqual(o.fractionedAttacks) && traps.SequenceEqual(o.traps)
				&& spawnBonusTasks.SequenceEqual(o.spawnBonusTasks);
		}

		public override int GetHashCode()
		{
			// Only frame and factoryState are hashed. Equal states still get equal hashes, and
			// states that differ only in their lists share a hash.
			int hash = 13;
			hash = (hash * 7) + frame.GetHashCode();
			hash = (hash * 7) + factoryState.GetHashCode();
			return hash;
		}
	}
}
