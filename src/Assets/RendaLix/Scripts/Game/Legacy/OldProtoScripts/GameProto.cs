/*
 * Plain data classes that carry game state in two forms: a positional Message, and a keyed
 * DatabaseObject. Each class also supplies value equality, a matching hash and a deep copy.
 * Serialize appends fields in a fixed order, and ParseFromMessage reads them back in that same
 * order from an offset it advances, so the two methods must stay matched field by field and type
 * by type. GameObjectState nests the component states: it writes a presence flag before each one
 * and passes one shared offset down, so each nested parse resumes exactly where the previous one
 * stopped. Copy is a Message round trip, so a copy holds exactly what Serialize writes.
 */
using System;
using ServiceMessages;
using Persistence;

namespace Messages
{
	/// <summary>
	/// Five numeric fields carried in both forms; the order in which Serialize writes them is the
	/// whole message format for this type.
	/// </summary>
	public class MinionSpawnerState
	{
		public int tierNum;
		public int lane;
		public float autoCooldown;
		public float poolCooldown;
		public int poolAmount;
		
		public MinionSpawnerState()
		{}
		
		/// <summary>
		/// Appends five slots after whatever the message already holds, in declaration order: int,
		/// int, float, float, int; a reader must consume them with the same getters in the same
		/// order.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(this.tierNum);
			message.Add(this.lane);
			message.Add(this.autoCooldown);
			message.Add(this.poolCooldown);
			message.Add(this.poolAmount);
		}
		
		/// <summary>
		/// Entry point for a message that holds only this object: parsing starts at slot 0, and the
		/// advanced offset is thrown away.
		/// </summary>
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		
		/// <summary>
		/// Reads five slots starting at offset and leaves offset just past them, so an offset of 4
		/// going in comes out as 9; that is what lets a containing parser such as GameObjectState
		/// carry on with its next field.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			// Post-increment reads the current slot and then moves on, so each line consumes
			// exactly one slot.
			this.tierNum = message.GetInt(offset++);
			this.lane = message.GetInt(offset++);
			this.autoCooldown = message.GetFloat(offset++);
			this.poolCooldown = message.GetFloat(offset++);
			this.poolAmount = message.GetInt(offset++);
		}
		
		/// <summary>
		/// Stores each field under its own name, so unlike the message form the key order carries
		/// no meaning here.
		/// </summary>
		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("tierNum", this.tierNum);
			dbObject.Set("lane", this.lane);
			dbObject.Set("autoCooldown", this.autoCooldown);
			dbObject.Set("poolCooldown", this.poolCooldown);
			dbObject.Set("poolAmount", this.poolAmount);
			return dbObject;
		}
		
		/// <summary>
		/// Every missing key falls back to 0, so a partial record loads with zeros instead of
		/// failing.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.tierNum = dbObject.GetInt("tierNum", 0);
			this.lane = dbObject.GetInt("lane", 0);
			this.autoCooldown = dbObject.GetFloat("autoCooldown", 0);
			this.poolCooldown = dbObject.GetFloat("poolCooldown", 0);
			this.poolAmount = dbObject.GetInt("poolAmount", 0);
		}
		
		/// <summary>
		/// Value equality field by field; a null argument, or one that is not this type, gives
		/// false. float.Equals treats NaN as equal to NaN, unlike the == operator.
		/// </summary>
		public override bool Equals(object other)
		{
			MinionSpawnerState o = other as MinionSpawnerState;
			if (o == null) return false;
			return this.tierNum.Equals(o.tierNum) && this.lane.Equals(o.lane) && this.autoCooldown.Equals(o.autoCooldown) && this.poolCooldown.Equals(o.poolCooldown) && this.poolAmount.Equals(o.poolAmount);
		}
		
		/// <summary>
		/// Starts at 13 and folds each field in as hash * 7 + fieldHash, wrapping silently on int
		/// overflow. With every field 0 the result is 13 * 7^5 = 218491. Equal objects produce
		/// equal hashes because the same fields feed both methods.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.tierNum.GetHashCode();
			hash = (hash * 7) + this.lane.GetHashCode();
			hash = (hash * 7) + this.autoCooldown.GetHashCode();
			hash = (hash * 7) + this.poolCooldown.GetHashCode();
			hash = (hash * 7) + this.poolAmount.GetHashCode();
			return hash;
		}
		
		/// <summary>
		/// Deep copy made by serializing into a fresh Message and parsing that back into a new
		/// instance from slot 0. A field left out of Serialize would come back at its default in
		/// the copy.
		/// </summary>
		public MinionSpawnerState Copy()
		{
			Message copyMsg = Message.Create("MinionSpawnerState");
			this.Serialize(copyMsg);
			MinionSpawnerState copyObj = new MinionSpawnerState();
			uint offset = 0;
			copyObj.ParseFromMessage(copyMsg, ref offset);
			return copyObj;
		}
	}
	
	/// <summary>
	/// Three float fields, following the same two-form pattern as MinionSpawnerState.
	/// </summary>
	public class LivingComponentState
	{
		public float health;
		public float evasionTime;
		public float stunCooldown;
		
		public LivingComponentState()
		{}
		
		/// <summary>
		/// Writes three float slots; ParseFromMessage must read three floats back in this exact
		/// order.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(this.health);
			message.Add(this.evasionTime);
			message.Add(this.stunCooldown);
		}
		
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		
		/// <summary>
		/// Consumes three slots, so the offset advances by 3; an offset of 10 going in leaves 13.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.health = message.GetFloat(offset++);
			this.evasionTime = message.GetFloat(offset++);
			this.stunCooldown = message.GetFloat(offset++);
		}
		
		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("health", this.health);
			dbObject.Set("evasionTime", this.evasionTime);
			dbObject.Set("stunCooldown", this.stunCooldown);
			return dbObject;
		}
		
		/// <summary>
		/// Missing keys default to 0, so a record without "health" loads with health 0.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.health = dbObject.GetFloat("health", 0);
			this.evasionTime = dbObject.GetFloat("evasionTime", 0);
			this.stunCooldown = dbObject.GetFloat("stunCooldown", 0);
		}
		
		/// <summary>
		/// NaN compares equal to NaN here because float.Equals is used rather than ==.
		/// </summary>
		public override bool Equals(object other)
		{
			LivingComponentState o = other as LivingComponentState;
			if (o == null) return false;
			return this.health.Equals(o.health) && this.evasionTime.Equals(o.evasionTime) && this.stunCooldown.Equals(o.stunCooldown);
		}
		
		/// <summary>
		/// With all three fields 0 the hash is 13 * 7^3 = 4459.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.health.GetHashCode();
			hash = (hash * 7) + this.evasionTime.GetHashCode();
			hash = (hash * 7) + this.stunCooldown.GetHashCode();
			return hash;
		}
		
		/// <summary>
		/// Same Message round trip as the other Copy methods; the result shares no reference with
		/// this instance.
		/// </summary>
		public LivingComponentState Copy()
		{
			Message copyMsg = Message.Create("LivingComponentState");
			this.Serialize(copyMsg);
			LivingComponentState copyObj = new LivingComponentState();
			uint offset = 0;
			copyObj.ParseFromMessage(copyMsg, ref offset);
			return copyObj;
		}
	}
	
	/// <summary>
	/// One boolean, one int and two floats; the boolean comes first in both the message and the
	/// parse.
	/// </summary>
	public class BonusComponentState
	{
		public bool claimed;
		public int claimerId;
		public float value1;
		public float value2;
		
		public BonusComponentState()
		{}
		
		/// <summary>
		/// Slot types run bool, int, float, float, and ParseFromMessage must call GetBoolean,
		/// GetInt, GetFloat, GetFloat in that same order or the values will be misread.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(this.claimed);
			message.Add(this.claimerId);
			message.Add(this.value1);
			message.Add(this.value2);
		}
		
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		
		/// <summary>
		/// Consumes four slots and leaves offset just past value2.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.claimed = message.GetBoolean(offset++);
			this.claimerId = message.GetInt(offset++);
			this.value1 = message.GetFloat(offset++);
			this.value2 = message.GetFloat(offset++);
		}
		
		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("claimed", this.claimed);
			dbObject.Set("claimerId", this.claimerId);
			dbObject.Set("value1", this.value1);
			dbObject.Set("value2", this.value2);
			return dbObject;
		}
		
		/// <summary>
		/// claimed defaults to false and the numeric fields default to 0 when their keys are
		/// absent.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.claimed = dbObject.GetBool("claimed", false);
			this.claimerId = dbObject.GetInt("claimerId", 0);
			this.value1 = dbObject.GetFloat("value1", 0);
			this.value2 = dbObject.GetFloat("value2", 0);
		}
		
		public override bool Equals(object other)
		{
			BonusComponentState o = other as BonusComponentState;
			if (o == null) return false;
			return this.claimed.Equals(o.claimed) && this.claimerId.Equals(o.claimerId) && this.value1.Equals(o.value1) && this.value2.Equals(o.value2);
		}
		
		/// <summary>
		/// bool hashes as 1 for true and 0 for false. With claimed true and the other fields 0:
		/// 13*7 = 91, plus 1 gives 92, and three more multiplications by 7 give 31556.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.claimed.GetHashCode();
			hash = (hash * 7) + this.claimerId.GetHashCode();
			hash = (hash * 7) + this.value1.GetHashCode();
			hash = (hash * 7) + this.value2.GetHashCode();
			return hash;
		}
		
		/// <summary>
		/// Deep copy via the message form, like the other classes.
		/// </summary>
		public BonusComponentState Copy()
		{
			Message copyMsg = Message.Create("BonusComponentState");
			this.Serialize(copyMsg);
			BonusComponentState copyObj = new BonusComponentState();
			uint offset = 0;
			copyObj.ParseFromMessage(copyMsg, ref offset);
			return copyObj;
		}
	}
	
	/// <summary>
	/// Four scalar fields plus fourteen component states. Each component may be null, and null
	/// means the object has no such component; every method below checks each one for null before
	/// using it.
	/// </summary>
	public class GameObjectState
	{
		public int id;
		public int groupId;
		public float posx;
		public int lane;
		public LivingComponentState livingState;
		public AttackComponentState attackState;
		public SummonerComponentState summonerState;
		public MinionSpawnerState minionSpawnerState;
		public PowerupComponentState powerupState;
		public ManaComponentState manaState;
		public ProjectileComponentState projectileState;
		public ShieldComponentState shieldState;
		public StatsComponentState statsState;
		public AutomaticComponentState automaticState;
		public MoveComponentState moveState;
		public ScoreComponentState scoreState;
		public TierComponentState tierState;
		public BonusComponentState bonusState;
		
		public GameObjectState()
		{}
		
		/// <summary>
		/// After the four scalars, each component is written as a boolean presence flag followed,
		/// only when the flag is true, by that component's own slots. For example, an object with
		/// only livingState set takes 4 + 1 + 3 + 13 = 21 slots.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(this.id);
			message.Add(this.groupId);
			message.Add(this.posx);
			message.Add(this.lane);
			// These fourteen lines fix the component order; ParseFromMessage reads the flags in
			// exactly this order, so reordering either side breaks parsing.
			if (this.livingState != null) { message.Add(true); this.livingState.Serialize(message); } else { message.Add(false); }
			if (this.attackState != null) { message.Add(true); this.attackState.Serialize(message); } else { message.Add(false); }
			if (this.summonerState != null) { message.Add(true); this.summonerState.Serialize(message); } else { message.Add(false); }
			if (this.minionSpawnerState != null) { message.Add(true); this.minionSpawnerState.Serialize(message); } else { message.Add(false); }
			if (this.powerupState != null) { message.Add(true); this.powerupState.Serialize(message); } else { message.Add(false); }
			if (this.manaState != null) { message.Add(true); this.manaState.Serialize(message); } else { message.Add(false); }
			if (this.projectileState != null) { message.Add(true); this.projectileState.Serialize(message); } else { message.Add(false); }
			if (this.shieldState != null) { message.Add(true); this.shieldState.Serialize(message); } else { message.Add(false); }
			if (this.statsState != null) { message.Add(true); this.statsState.Serialize(message); } else { message.Add(false); }
			if (this.automaticState != null) { message.Add(true); this.automaticState.Serialize(message); } else { message.Add(false); }
			if (this.moveState != null) { message.Add(true); this.moveState.Serialize(message); } else { message.Add(false); }
			if (this.scoreState != null) { message.Add(true); this.scoreState.Serialize(message); } else { message.Add(false); }
			if (this.tierState != null) { message.Add(true); this.tierState.Serialize(message); } else { message.Add(false); }
			if (this.bonusState != null) { message.Add(true); this.bonusState.Serialize(message); } else { message.Add(false); }
		}
		
		/// <summary>
		/// Parses a message that starts with this object at slot 0; use the ref overload when the
		/// object sits inside a larger message.
		/// </summary>
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		
		/// <summary>
		/// Reads the four scalars, then for each component reads a flag and, when it is true,
		/// parses that component using the same ref offset, so the next flag is read right after
		/// the component's last slot. A false flag leaves the existing field untouched rather than
		/// setting it to null; only a freshly constructed object, as in Copy, is guaranteed to end
		/// up with null there.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.id = message.GetInt(offset++);
			this.groupId = message.GetInt(offset++);
			this.posx = message.GetFloat(offset++);
			this.lane = message.GetInt(offset++);
			if (message.GetBoolean(offset++))
			{
				// Reuses an existing component instance when there is one, so references held
				// elsewhere to that instance see the new values.
				if (this.livingState == null) { this.livingState = new LivingComponentState(); }
				this.livingState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.attackState == null) { this.attackState = new AttackComponentState(); }
				// However many slots the attack state's parser consumes, the shared offset moves
				// past them before the summoner flag is read.
				this.attackState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.summonerState == null) { this.summonerState = new SummonerComponentState(); }
				this.summonerState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.minionSpawnerState == null) { this.minionSpawnerState = new MinionSpawnerState(); }
				this.minionSpawnerState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.powerupState == null) { this.powerupState = new PowerupComponentState(); }
				this.powerupState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.manaState == null) { this.manaState = new ManaComponentState(); }
				this.manaState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.projectileState == null) { this.projectileState = new ProjectileComponentState(); }
				this.projectileState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.shieldState == null) { this.shieldState = new ShieldComponentState(); }
				this.shieldState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.statsState == null) { this.statsState = new StatsComponentState(); }
				this.statsState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.automaticState == null) { this.automaticState = new AutomaticComponentState(); }
				this.automaticState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.moveState == null) { this.moveState = new MoveComponentState(); }
				this.moveState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.scoreState == null) { this.scoreState = new ScoreComponentState(); }
				this.scoreState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.tierState == null) { this.tierState = new TierComponentState(); }
				this.tierState.ParseFromMessage(message, ref offset);
			}
			if (message.GetBoolean(offset++))
			{
				if (this.bonusState == null) { this.bonusState = new BonusComponentState(); }
				this.bonusState.ParseFromMessage(message, ref offset);
			}
		}
		
		/// <summary>
		/// Writes a "&lt;name&gt;_is_null" boolean for every component, and the nested
		/// DatabaseObject under "&lt;name&gt;" only when the component is present. This gives a
		/// loader an explicit marker to clear a component, rather than relying on a missing key.
		/// </summary>
		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("id", this.id);
			dbObject.Set("groupId", this.groupId);
			dbObject.Set("posx", this.posx);
			dbObject.Set("lane", this.lane);
			dbObject.Set("livingState_is_null", (this.livingState == null));
			if (this.livingState != null)
			{ dbObject.Set("livingState", this.livingState.ToDatabaseObject()); }
			dbObject.Set("attackState_is_null", (this.attackState == null));
			if (this.attackState != null)
			{ dbObject.Set("attackState", this.attackState.ToDatabaseObject()); }
			dbObject.Set("summonerState_is_null", (this.summonerState == null));
			if (this.summonerState != null)
			{ dbObject.Set("summonerState", this.summonerState.ToDatabaseObject()); }
			dbObject.Set("minionSpawnerState_is_null", (this.minionSpawnerState == null));
			if (this.minionSpawnerState != null)
			{ dbObject.Set("minionSpawnerState", this.minionSpawnerState.ToDatabaseObject()); }
			dbObject.Set("powerupState_is_null", (this.powerupState == null));
			if (this.powerupState != null)
			{ dbObject.Set("powerupState", this.powerupState.ToDatabaseObject()); }
			dbObject.Set("manaState_is_null", (this.manaState == null));
			if (this.manaState != null)
			{ dbObject.Set("manaState", this.manaState.ToDatabaseObject()); }
			dbObject.Set("projectileState_is_null", (this.projectileState == null));
			if (this.projectileState != null)
			{ dbObject.Set("projectileState", this.projectileState.ToDatabaseObject()); }
			dbObject.Set("shieldState_is_null", (this.shieldState == null));
			if (this.shieldState != null)
			{ dbObject.Set("shieldState", this.shieldState.ToDatabaseObject()); }
			dbObject.Set("statsState_is_null", (this.statsState == null));
			if (this.statsState != null)
			{ dbObject.Set("statsState", this.statsState.ToDatabaseObject()); }
			dbObject.Set("automaticState_is_null", (this.automaticState == null));
			if (this.automaticState != null)
			{ dbObject.Set("automaticState", this.automaticState.ToDatabaseObject()); }
			dbObject.Set("moveState_is_null", (this.moveState == null));
			if (this.moveState != null)
			{ dbObject.Set("moveState", this.moveState.ToDatabaseObject()); }
			dbObject.Set("scoreState_is_null", (this.scoreState == null));
			if (this.scoreState != null)
			{ dbObject.Set("scoreState", this.scoreState.ToDatabaseObject()); }
			dbObject.Set("tierState_is_null", (this.tierState == null));
			if (this.tierState != null)
			{ dbObject.Set("tierState", this.tierState.ToDatabaseObject()); }
			dbObject.Set("bonusState_is_null", (this.bonusState == null));
			if (this.bonusState != null)
			{ dbObject.Set("bonusState", this.bonusState.ToDatabaseObject()); }
			return dbObject;
		}
		
		/// <summary>
		/// Missing scalar keys load as 0. For each component, a true "_is_null" flag sets the field
		/// to null. A false or missing flag loads the nested object into an existing or new
		/// instance, but only if the "&lt;name&gt;" key exists. If neither key is present the field
		/// keeps its current value.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.id = dbObject.GetInt("id", 0);
			this.groupId = dbObject.GetInt("groupId", 0);
			this.posx = dbObject.GetFloat("posx", 0);
			this.lane = dbObject.GetInt("lane", 0);
			// A missing flag is read as false through ??, so a record lacking the flag but holding
			// the nested object still loads it.
			bool livingState_is_null = dbObject.GetBool("livingState_is_null") ?? false;
			if (livingState_is_null)
			{ if (this.livingState != null) { this.livingState = null; } }
			else if (dbObject.Contains("livingState")) {
				if (this.livingState == null) { this.livingState = new LivingComponentState(); }
				this.livingState.FromDatabaseObject(dbObject.GetObject("livingState"));
			}
			bool attackState_is_null = dbObject.GetBool("attackState_is_null") ?? false;
			if (attackState_is_null)
			{ if (this.attackState != null) { this.attackState = null; } }
			else if (dbObject.Contains("attackState")) {
				if (this.attackState == null) { this.attackState = new AttackComponentState(); }
				this.attackState.FromDatabaseObject(dbObject.GetObject("attackState"));
			}
			bool summonerState_is_null = dbObject.GetBool("summonerState_is_null") ?? false;
			if (summonerState_is_null)
			{ if (this.summonerState != null) { this.summonerState = null; } }
			else if (dbObject.Contains("summonerState")) {
				if (this.summonerState == null) { this.summonerState = new SummonerComponentState(); }
				this.summonerState.FromDatabaseObject(dbObject.GetObject("summonerState"));
			}
			bool minionSpawnerState_is_null = dbObject.GetBool("minionSpawnerState_is_null") ?? false;
			if (minionSpawnerState_is_null)
			{ if (this.minionSpawnerState != null) { this.minionSpawnerState = null; } }
			else if (dbObject.Contains("minionSpawnerState")) {
				if (this.minionSpawnerState == null) { this.minionSpawnerState = new MinionSpawnerState(); }
				this.minionSpawnerState.FromDatabaseObject(dbObject.GetObject("minionSpawnerState"));
			}
			bool powerupState_is_null = dbObject.GetBool("powerupState_is_null") ?? false;
			if (powerupState_is_null)
			{ if (this.powerupState != null) { this.powerupState = null; } }
			else if (dbObject.Contains("powerupState")) {
				if (this.powerupState == null) { this.powerupState = new PowerupComponentState(); }
				this.powerupState.FromDatabaseObject(dbObject.GetObject("powerupState"));
			}
			bool manaState_is_null = dbObject.GetBool("manaState_is_null") ?? false;
			if (manaState_is_null)
			{ if (this.manaState != null) { this.manaState = null; } }
			else if (dbObject.Contains("manaState")) {
				if (this.manaState == null) { this.manaState = new ManaComponentState(); }
				this.manaState.FromDatabaseObject(dbObject.GetObject("manaState"));
			}
			bool projectileState_is_null = dbObject.GetBool("projectileState_is_null") ?? false;
			if (projectileState_is_null)
			{ if (this.projectileState != null) { this.projectileState = null; } }
			else if (dbObject.Contains("projectileState")) {
				if (this.projectileState == null) { this.projectileState = new ProjectileComponentState(); }
				this.projectileState.FromDatabaseObject(dbObject.GetObject("projectileState"));
			}
			bool shieldState_is_null = dbObject.GetBool("shieldState_is_null") ?? false;
			if (shieldState_is_null)
			{ if (this.shieldState != null) { this.shieldState = null; } }
			else if (dbObject.Contains("shieldState")) {
				if (this.shieldState == null) { this.shieldState = new ShieldComponentState(); }
				this.shieldState.FromDatabaseObject(dbObject.GetObject("shieldState"));
			}
			bool statsState_is_null = dbObject.GetBool("statsState_is_null") ?? false;
			if (statsState_is_null)
			{ if (this.statsState != null) { this.statsState = null; } }
			else if (dbObject.Contains("statsState")) {
				if (this.statsState == null) { this.statsState = new StatsComponentState(); }
				this.statsState.FromDatabaseObject(dbObject.GetObject("statsState"));
			}
			bool automaticState_is_null = dbObject.GetBool("automaticState_is_null") ?? false;
			if (automaticState_is_null)
			{ if (this.automaticState != null) { this.automaticState = null; } }
			else if (dbObject.Contains("automaticState")) {
				if (this.automaticState == null) { this.automaticState = new AutomaticComponentState(); }
				this.automaticState.FromDatabaseObject(dbObject.GetObject("automaticState"));
			}
			bool moveState_is_null = dbObject.GetBool("moveState_is_null") ?? false;
			if (moveState_is_null)
			{ if (this.moveState != null) { this.moveState = null; } }
			else if (dbObject.Contains("moveState")) {
				if (this.moveState == null) { this.moveState = new MoveComponentState(); }
				this.moveState.FromDatabaseObject(dbObject.GetObject("moveState"));
			}
			bool scoreState_is_null = dbObject.GetBool("scoreState_is_null") ?? false;
			if (scoreState_is_null)
			{ if (this.scoreState != null) { this.scoreState = null; } }
			else if (dbObject.Contains("scoreState")) {
				if (this.scoreState == null) { this.scoreState = new ScoreComponentState(); }
				this.scoreState.FromDatabaseObject(dbObject.GetObject("scoreState"));
			}
			bool tierState_is_null = dbObject.GetBool("tierState_is_null") ?? false;
			if (tierState_is_null)
			{ if (this.tierState != null) { this.tierState = null; } }
			else if (dbObject.Contains("tierState")) {
				if (this.tierState == null) { this.tierState = new TierComponentState(); }
				this.tierState.FromDatabaseObject(dbObject.GetObject("tierState"));
			}
			bool bonusState_is_null = dbObject.GetBool("bonusState_is_null") ?? false;
			if (bonusState_is_null)
			{ if (this.bonusState != null) { this.bonusState = null; } }
			else if (dbObject.Contains("bonusState")) {
				if (this.bonusState == null) { this.bonusState = new BonusComponentState(); }
				this.bonusState.FromDatabaseObject(dbObject.GetObject("bonusState"));
			}
		}
		
		/// <summary>
		/// A component that is null here matches only a null component on the other side. A
		/// non-null one defers to that component's own Equals; for the component classes shown
		/// here, that returns false when the other side is null.
		/// </summary>
		public override bool Equals(object other)
		{
			GameObjectState o = other as GameObjectState;
			if (o == null) return false;
			return this.id.Equals(o.id) && this.groupId.Equals(o.groupId) && this.posx.Equals(o.posx) && this.lane.Equals(o.lane) && ((this.livingState == null) ? (o.livingState == null) : this.livingState.Equals(o.livingState)) && ((this.attackState == null) ? (o.attackState == null) : this.attackState.Equals(o.attackState)) && ((this.summonerState == null) ? (o.summonerState == null) : this.summonerState.Equals(o.summonerState)) && ((this.minionSpawnerState == null) ? (o.minionSpawnerState == null) : this.minionSpawnerState.Equals(o.minionSpawnerState)) && ((this.powerupState == null) ? (o.powerupState == null) : this.powerupState.Equals(o.powerupState)) && ((this.manaState == null) ? (o.manaState == null) : this.manaState.Equals(o.manaState)) && ((this.projectileState == null) ? (o.projectileState == null) : this.projectileState.Equals(o.projectileState)) && ((this.shieldState == null) ? (o.shieldState == null) : this.shieldState.Equals(o.shieldState)) && ((this.statsState == null) ? (o.statsState == null) : this.statsState.Equals(o.statsState)) && ((this.automaticState == null) ? (o.automaticState == null) : this.automaticState.Equals(o.automaticState)) && ((this.moveState == null) ? (o.moveState == null) : this.moveState.Equals(o.moveState)) && ((this.scoreState == null) ? (o.scoreState == null) : this.scoreState.Equals(o.scoreState)) && ((this.tierState == null) ? (o.tierState == null) : this.tierState.Equals(o.tierState)) && ((this.bonusState == null) ? (o.bonusState == null) : this.bonusState.Equals(o.bonusState));
		}
		
		/// <summary>
		/// A null component contributes 0 before the next multiply, so an absent component and one
		/// whose hash happens to be 0 affect the result identically. With eighteen folds the
		/// product wraps around int silently.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.id.GetHashCode();
			hash = (hash * 7) + this.groupId.GetHashCode();
			hash = (hash * 7) + this.posx.GetHashCode();
			hash = (hash * 7) + this.lane.GetHashCode();
			// This uses the same null test as Equals, which keeps the hash consistent with
			// equality when components are missing.
			hash = (hash * 7) + ((this.livingState == null) ? 0 : this.livingState.GetHashCode());
			hash = (hash * 7) + ((this.attackState == null) ? 0 : this.attackState.GetHashCode());
			hash = (hash * 7) + ((this.summonerState == null) ? 0 : this.summonerState.GetHashCode());
			hash = (hash * 7) + ((this.minionSpawnerState == null) ? 0 : this.minionSpawnerState.GetHashCode());
			hash = (hash * 7) + ((this.powerupState == null) ? 0 : this.powerupState.GetHashCode());
			hash = (hash * 7) + ((this.manaState == null) ? 0 : this.manaState.GetHashCode());
			hash = (hash * 7) + ((this.projectileState == null) ? 0 : this.projectileState.GetHashCode());
			hash = (hash * 7) + ((this.shieldState == null) ? 0 : this.shieldState.GetHashCode());
			hash = (hash * 7) + ((this.statsState == null) ? 0 : this.statsState.GetHashCode());
			hash = (hash * 7) + ((this.automaticState == null) ? 0 : this.automaticState.GetHashCode());
			hash = (hash * 7) + ((this.moveState == null) ? 0 : this.moveState.GetHashCode());
			hash = (hash * 7) + ((this.scoreState == null) ? 0 : this.scoreState.GetHashCode());
			hash = (hash * 7) + ((this.tierState == null) ? 0 : this.tierState.GetHashCode());
			hash = (hash * 7) + ((this.bonusState == null) ? 0 : this.bonusState.GetHashCode());
			return hash;
		}
		
		/// <summary>
		/// Deep copy: every present component is re-parsed into a new instance, and absent ones
		/// stay null because the new object starts with all components null and a false flag leaves
		/// them as they are.
		/// </summary>
		public GameObjectState Copy()
		{
			Message copyMsg = Message.Create("GameObjectState");
			this.Serialize(copyMsg);
			GameObjectState copyObj = new GameObjectState();
			uint offset = 0;
			copyObj.ParseFromMessage(copyMsg, ref offset);
			return copyObj;
		}
	}
	
	/// <summary>
	/// Two float fields, the smallest state class here, with the same message and database pair.
	/// </summary>
	public class ShoveState
	{
		public float time;
		public float speed;
		
		public ShoveState()
		{}
		
		/// <summary>
		/// Two slots in the order time then speed; ParseFromMessage reads them in the same order.
		/// </summary>
		public void Serialize(Message message)
		{
			message.Add(this.time);
			message.Add(this.speed);
		}
		
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		
		/// <summary>
		/// Advances offset by 2, so an offset of 0 going in leaves 2.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			this.time = message.GetFloat(offset++);
			this.speed = message.GetFloat(offset++);
		}
		
		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("time", this.time);
			dbObject.Set("speed", this.speed);
			return dbObject;
		}
		
		/// <summary>
		/// Absent keys load as 0.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.time = dbObject.GetFloat("time", 0);
			this.speed = dbObject.GetFloat("speed", 0);
		}
		
		public override bool Equals(object other)
		{
			ShoveState o = other as ShoveState;
			if (o == null) return false;
			return this.time.Equals(o.time) && this.speed.Equals(o.speed);
		}
		
		/// <summary>
		/// With both fields 0 the hash is 13 * 7 * 7 = 637.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.time.GetHashCode();
			hash = (hash * 7) + this.speed.GetHashCode();
			return hash;
		}
		
		/// <summary>
		/// Round trip through a new Message, giving an instance independent of this one.
		/// </summary>
		public ShoveState Copy()
		{
			Message copyMsg = Message.Create("ShoveState");
			this.Serialize(copyMsg);
			ShoveState copyObj = new ShoveState();
			uint offset = 0;
			copyObj.ParseFromMessage(copyMsg, ref offset);
			return copyObj;
		}
	}
}
