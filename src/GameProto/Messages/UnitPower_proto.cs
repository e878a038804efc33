// Auto generated Message
using Persistence;
using ServiceMessages;
using System;
using System.Linq;
namespace Messages
{
public class UnitPower
{
	public string id = string.Empty;
	/// <summary>
	/// Enum fields default to the enum's zero value, and the nested objects below default to null.
	/// Both serialized forms record explicitly whether a nested object is null.
	/// </summary>
	public Common.PowerType type;
	public Influence influence;
	public Common.ActionType action;
	public Influence projectile_influence;
	public float charge;
	public float recover;
	public float cooldown;
	public float noReturn;
	public string trigger = string.Empty;
	public int cost;
	public System.Collections.Generic.List<string> parameters = new System.Collections.Generic.List<string>();
	public UnitDescription unitParameter;
	/// <summary>
	/// This is a nested power of the same type. Serialize, ToDatabaseObject, Equals, GetHashCode
	/// and Copy all recurse into it, so the chain has to end in null for them to finish.
	/// </summary>
	public UnitPower chainPower;
	public System.Collections.Generic.List<float> levels = new System.Collections.Generic.List<float>();
	public System.Collections.Generic.List<UnitPowerVisualStat> visualStats = new System.Collections.Generic.List<UnitPowerVisualStat>();
	public UnitPower()
	{
	}
	/// <summary>
	/// The write order is the wire layout that ParseFromMessage depends on. Enums go out as ints.
	/// Each nullable nested object is written as a true or false presence flag followed, when true,
	/// by its own fields inline in the same message. Lists are written as a count followed by their
	/// elements.
	/// </summary>
	public void Serialize(Message message)
	{
		message.Add(id);
		message.Add((int)type);
		if (influence!=null)
		{
			message.Add(true);
			influence.Serialize(message);
		}
		else
		{
			message.Add(false);
		}
		message.Add((int)action);
		if (projectile_influence!=null)
		{
			message.Add(true);
			projectile_influence.Serialize(message);
		}
		else
		{
			message.Add(false);
		}
		message.Add(charge);
		message.Add(recover);
		message.Add(cooldown);
		message.Add(noReturn);
		message.Add(trigger);
		message.Add(cost);
		message.Add(parameters == null ? 0 : parameters.Count());
		if (parameters != null)
		{
			foreach (string c in parameters)
			{
				message.Add(c);
			}
		}
		if (unitParameter!=null)
		{
			message.Add(true);
			unitParameter.Serialize(message);
		}
		else
		{
			message.Add(false);
		}
		if (chainPower!=null)
		{
			message.Add(true);
			chainPower.Serialize(message);
		}
		else
		{
			message.Add(false);
		}
		message.Add(levels == null ? 0 : levels.Count());
		if (levels != null)
		{
			foreach (float c in levels)
			{
				message.Add(c);
			}
		}
		// Each visual stat appends its own fields in sequence, with no per-element flag. The
		// reader relies on every element consuming exactly the entries its Serialize wrote.
		message.Add(visualStats == null ? 0 : visualStats.Count());
		if (visualStats != null)
		{
			foreach (UnitPowerVisualStat c in visualStats)
			{
				c.Serialize(message);
			}
		}
	}
	public void ParseFromMessage(Message message)
	{
		uint m = 0;
		ParseFromMessage(message, ref m);
	}
	/// <summary>
	/// Reads in the same order as Serialize and passes offset by reference through the nested
	/// objects. After it returns, offset points just past this power, including any chained powers
	/// and visual stats.
	/// </summary>
	public void ParseFromMessage(Message message, ref uint offset)
	{
		id = message.GetString(offset++);
		type = (Common.PowerType)message.GetInt(offset++);
		// When the flag is true, an existing influence is reused and overwritten in place. When it
		// is false, nothing is read, and any influence already on this instance is kept, not
		// cleared.
		if (message.GetBoolean(offset++))
		{
			if (influence == null)
			{
				influence = new Influence();
			}
			influence.ParseFromMessage(message, ref offset);
		}
		action = (Common.ActionType)message.GetInt(offset++);
		if (message.GetBoolean(offset++))
		{
			if (projectile_influence == null)
			{
				projectile_influence = new Influence();
			}
			projectile_influence.ParseFromMessage(message, ref offset);
		}
		charge = message.GetFloat(offset++);
		recover = message.GetFloat(offset++);
		cooldown = message.GetFloat(offset++);
		noReturn = message.GetFloat(offset++);
		trigger = message.GetString(offset++);
		cost = message.GetInt(offset++);
		var tmpparametersLength = message.GetInt(offset++);
		if (parameters == null)
		{
			parameters = new System.Collections.Generic.List<string>();
		}
		else
		{
			parameters.Clear();
		}
		for (uint id = 0; id < tmpparametersLength; id++)
		{
			if (parameters.Count > id)
			{
				parameters[(int)id] =  message.GetString(offset++);
			}
			else
			{
				parameters.Add(message.GetString(offset++));
			}
		}
		if (message.GetBoolean(offset++))
		{
			if (unitParameter == null)
			{
				unitParameter = new UnitDescription();
			}
			unitParameter.ParseFromMessage(message, ref offset);
		}
		if (message.GetBoolean(offset++))
		{
			if (chainPower == null)
			{
				chainPower = new UnitPower();
			}
			chainPower.ParseFromMessage(message, ref offset);
		}
		var tmplevelsLength = message.GetInt(offset++);
		if (levels == null)
		{
			levels = new System.Collections.Generic.List<float>();
		}
		else
		{
			levels.Clear();
		}
		for (uint id = 0; id < tmplevelsLength; id++)
		{
			if (levels.Count > id)
			{
				levels[(int)id] =  message.GetFloat(offset++);
			}
			else
			{
				levels.Add(message.GetFloat(offset++));
			}
		}
		var tmpvisualStatsLength = message.GetInt(offset++);
		if (visualStats == null)
		{
			visualStats = new System.Collections.Generic.List<UnitPowerVisualStat>();
		}
		else
		{
			visualStats.Clear();
		}
		// id2 holds the element being filled. Each element parses itself from the shared offset,
		// so a stat that reads a different number of entries than it wrote shifts every later
		// field.
		UnitPowerVisualStat id2;
		for (uint id = 0; id < tmpvisualStatsLength; id++)
		{
			id2 = null;
			if (visualStats.Count > id)
			{
				id2 = visualStats[(int)id];
			}
			else
			{
				id2 = new UnitPowerVisualStat();
				visualStats.Add(id2);
			}
			id2.ParseFromMessage(message, ref offset);
		}
	}
	/// <summary>
	/// Each nested object is stored under its name together with a companion name_is_null flag, and
	/// the object key is written only when the value is present. Enums are stored as ints, and
	/// lists as arrays, with visual stats stored as arrays of sub-objects.
	/// </summary>
	public DatabaseObject ToDatabaseObject()
	{
		var obj = new DatabaseObject();
		obj.Set("id", id);
		obj.Set("type", (int)type);
		obj.Set("influence_is_null", influence==null);
		if (influence != null)
		{
			obj.Set("influence", influence.ToDatabaseObject());
		}
		obj.Set("action", (int)action);
		obj.Set("projectile_influence_is_null", projectile_influence==null);
		if (projectile_influence != null)
		{
			obj.Set("projectile_influence", projectile_influence.ToDatabaseObject());
		}
		obj.Set("charge", charge);
		obj.Set("recover", recover);
		obj.Set("cooldown", cooldown);
		obj.Set("noReturn", noReturn);
		obj.Set("trigger", trigger);
		obj.Set("cost", cost);
		var parameters = new DatabaseArray();
		this.parameters.ForEach(o => parameters.Add(o));
		obj.Set("parameters", parameters);
		obj.Set("unitParameter_is_null", unitParameter==null);
		if (unitParameter != null)
		{
			obj.Set("unitParameter", unitParameter.ToDatabaseObject());
		}
		obj.Set("chainPower_is_null", chainPower==null);
		if (chainPower != null)
		{
			obj.Set("chainPower", chainPower.ToDatabaseObject());
		}
		var levels = new DatabaseArray();
		this.levels.ForEach(o => levels.Add(o));
		obj.Set("levels", levels);
		var visualStats = new DatabaseArray();
		this.visualStats.ForEach(o => visualStats.Add(o.ToDatabaseObject()));
		obj.Set("visualStats", visualStats);
		return obj;
	}
	public void FromDatabaseObject(DatabaseObject dbObject)
	{
		// tmpBool is compared against the nullable flags read in the blocks below.
		var tmpBool = true;
		id = dbObject.GetString("id", string.Empty);
		type = (Common.PowerType)dbObject.GetInt("type").Value;
		{
			var value_is_null = dbObject.GetBool("influence_is_null");
			// This is true only when the flag key exists and holds true, which sets influence to
			// null. A missing or false flag falls through to the object key: if that key is
			// present, it is loaded into the existing or a new Influence. If both keys are absent,
			// influence keeps its current value; for example, a record with neither
			// influence_is_null nor influence leaves an existing influence untouched.
			if (value_is_null == tmpBool && value_is_null.HasValue)
			{
				if (influence != null)
				{
					influence = null;
				}
			}
			else if (dbObject.Contains("influence"))
			{
				if (influence == null)
				{
					influence = new Influence();
				}
				influence.FromDatabaseObject(dbObject.GetObject("influence"));
			}
		}
		action = (Common.ActionType)dbObject.GetInt("action").Value;
		{
			var value_is_null = dbObject.GetBool("projectile_influence_is_null");
			if (value_is_null == tmpBool && value_is_null.HasValue)
			{
				if (projectile_influence != null)
				{
					projectile_influence = null;
				}
			}
			else if (dbObject.Contains("projectile_influence"))
			{
				if (projectile_influence == null)
				{
					projectile_influence = new Influence();
				}
				projectile_influence.FromDatabaseObject(dbObject.GetObject("projectile_influence"));
			}
		}
		// Missing numeric keys fall back to 0.
		charge = dbObject.GetFloat("charge", 0f);
		recover = dbObject.GetFloat("recover", 0f);
		cooldown = dbObject.GetFloat("cooldown", 0f);
		noReturn = dbObject.GetFloat("noReturn", 0f);
		trigger = dbObject.GetString("trigger", string.Empty);
		cost = dbObject.GetInt("cost", 0);
		// As with levels and visualStats below, items are appended without clearing, so loading
		// into a non-empty instance adds to its existing lists.
		var parameters = dbObject.GetArray("parameters");
		if (parameters != null)
		{
			for (int id = 0; id < parameters.Count(); id++)
			{
				this.parameters.Add(parameters.GetString(id));
			}
		}
		{
			var value_is_null = dbObject.GetBool("unitParameter_is_null");
			if (value_is_null == tmpBool && value_is_null.HasValue)
			{
				if (unitParameter != null)
				{
					unitParameter = null;
				}
			}
			else if (dbObject.Contains("unitParameter"))
			{
				if (unitParameter == null)
				{
					unitParameter = new UnitDescription();
				}
				unitParameter.FromDatabaseObject(dbObject.GetObject("unitParameter"));
			}
		}
		{
			var value_is_null = dbObject.GetBool("chainPower_is_null");
			if (value_is_null == tmpBool && value_is_null.HasValue)
			{
				if (chainPower != null)
				{
					chainPower = null;
				}
			}
			else if (dbObject.Contains("chainPower"))
			{
				if (chainPower == null)
				{
					chainPower = new UnitPower();
				}
				chainPower.FromDatabaseObject(dbObject.GetObject("chainPower"));
			}
		}
		var levels = dbObject.GetArray("levels");
		if (levels != null)
		{
			for (int id = 0; id < levels.Count(); id++)
			{
				this.levels.Add(levels.GetFloat(id));
			}
		}
		var visualStats = dbObject.GetArray("visualStats");
		if (visualStats!= null)
		{
			for (int id = 0; id < visualStats.Count(); id++)
			{
				var val = new UnitPowerVisualStat();
				val.FromDatabaseObject(visualStats.GetObject(id));
				this.visualStats.Add(val);
			}
		}
	}
	public override bool Equals(object other)
	{
		var val = other as UnitPower;
		if (val == null)
		{
			return false;
		}
		// Nested objects count as equal when both are null or the left one's Equals accepts the
		// right. Floats use float.Equals, under which NaN equals NaN. Lists compare element by
		// element in order, using the default equality comparer.
		return id.Equals(val.id)
			&& type.Equals(val.type)
			&& (influence == null ? val.influence == null : influence.Equals(val.influence))
			&& action.Equals(val.action)
			&& (projectile_influence == null ? val.projectile_influence == null : projectile_influence.Equals(val.projectile_influence))
			&& charge.Equals(val.charge)
			&& recover.Equals(val.recover)
			&& cooldown.Equals(val.cooldown)
			&& noReturn.Equals(val.noReturn)
			&& trigger.Equals(val.trigger)
			&& cost.Equals(val.cost)
			&& parameters.SequenceEqual(val.parameters)
			&& (unitParameter == null ? val.unitParameter == null : unitParameter.Equals(val.unitParameter))
			&& (chainPower == null ? val.chainPower == null : chainPower.Equals(val.chainPower))
			&& levels.SequenceEqual(val.levels)
			&& visualStats.SequenceEqual(val.visualStats);
	}
	public override int GetHashCode()
	{
		// Uses the same start of 13 and the same multiply-by-7 folding as the rest of the message
		// types. A null nested object contributes 0, and lists contribute the hash of the List
		// object itself.
		var ret = 13;
		ret = (ret * 7) + id.GetHashCode();
		ret = (ret * 7) + type.GetHashCode();
		ret = (ret * 7) + (influence == null ? 0 : influence.GetHashCode());
		ret = (ret * 7) + action.GetHashCode();
		ret = (ret * 7) + (projectile_influence == null ? 0 : projectile_influence.GetHashCode());
		ret = (ret * 7) + charge.GetHashCode();
		ret = (ret * 7) + recover.GetHashCode();
		ret = (ret * 7) + cooldown.GetHashCode();
		ret = (ret * 7) + noReturn.GetHashCode();
		ret = (ret * 7) + trigger.GetHashCode();
		ret = (ret * 7) + cost.GetHashCode();
		ret = (ret * 7) + parameters.GetHashCode();
		ret = (ret * 7) + (unitParameter == null ? 0 : unitParameter.GetHashCode());
		ret = (ret * 7) + (chainPower == null ? 0 : chainPower.GetHashCode());
		ret = (ret * 7) + levels.GetHashCode();
		ret = (ret * 7) + visualStats.GetHashCode();
		return ret;
	}
	public UnitPower Copy()
	{
		// Builds a deep copy by round-tripping through a fresh message. This yields new nested
		// influences, a new unit parameter, new chained powers and new visual stats, as far as the
		// chain goes.
		var message = Message.Create("UnitPower");
		Serialize(message);
		var ret = new UnitPower();
		uint offset = 0;
		ret.ParseFromMessage(message, ref offset);
		return ret;
	}
}
}
