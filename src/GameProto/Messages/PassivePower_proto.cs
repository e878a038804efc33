// Auto generated Message
using Persistence;
using ServiceMessages;
using System;
using System.Linq;
namespace Messages
{
public class PassivePower
{
	/// <summary>
	/// Strings start empty rather than null, so Equals and GetHashCode can call methods on them on
	/// a freshly constructed instance.
	/// </summary>
	public string id = string.Empty;
	public string trigger = string.Empty;
	public System.Collections.Generic.List<string> attacker_tags = new System.Collections.Generic.List<string>();
	public System.Collections.Generic.List<string> enemy_tags = new System.Collections.Generic.List<string>();
	public string effect = string.Empty;
	public System.Collections.Generic.List<string> parameters = new System.Collections.Generic.List<string>();
	public string tidName = string.Empty;
	public PassivePower()
	{
	}
	/// <summary>
	/// Fields are written in a fixed order that ParseFromMessage reads back entry by entry. Each
	/// list goes out as its count followed by one entry per element. A null list is written as
	/// count 0, so it comes back as an empty list rather than null.
	/// </summary>
	public void Serialize(Message message)
	{
		message.Add(id);
		message.Add(trigger);
		message.Add(attacker_tags == null ? 0 : attacker_tags.Count());
		if (attacker_tags != null)
		{
			foreach (string c in attacker_tags)
			{
				message.Add(c);
			}
		}
		message.Add(enemy_tags == null ? 0 : enemy_tags.Count());
		if (enemy_tags != null)
		{
			foreach (string c in enemy_tags)
			{
				message.Add(c);
			}
		}
		message.Add(effect);
		message.Add(parameters == null ? 0 : parameters.Count());
		if (parameters != null)
		{
			foreach (string c in parameters)
			{
				message.Add(c);
			}
		}
		message.Add(tidName);
	}
	/// <summary>
	/// Starts reading at the first entry of the message.
	/// </summary>
	public void ParseFromMessage(Message message)
	{
		uint m = 0;
		ParseFromMessage(message, ref m);
	}
	/// <summary>
	/// Reads from offset onward and leaves offset just past the last entry it consumed. This lets a
	/// caller keep reading further fields from the same message. Each list is reused if present,
	/// cleared, and refilled from its stored count.
	/// </summary>
	public void ParseFromMessage(Message message, ref uint offset)
	{
		id = message.GetString(offset++);
		trigger = message.GetString(offset++);
		var tmpattacker_tagsLength = message.GetInt(offset++);
		if (attacker_tags == null)
		{
			attacker_tags = new System.Collections.Generic.List<string>();
		}
		else
		{
			attacker_tags.Clear();
		}
		// Inside the loop, the loop variable id hides the id field, so id here is the element
		// index.
		for (uint id = 0; id < tmpattacker_tagsLength; id++)
		{
			if (attacker_tags.Count > id)
			{
				attacker_tags[(int)id] =  message.GetString(offset++);
			}
			else
			{
				attacker_tags.Add(message.GetString(offset++));
			}
		}
		var tmpenemy_tagsLength = message.GetInt(offset++);
		if (enemy_tags == null)
		{
			enemy_tags = new System.Collections.Generic.List<string>();
		}
		else
		{
			enemy_tags.Clear();
		}
		for (uint id = 0; id < tmpenemy_tagsLength; id++)
		{
			if (enemy_tags.Count > id)
			{
				enemy_tags[(int)id] =  message.GetString(offset++);
			}
			else
			{
				enemy_tags.Add(message.GetString(offset++));
			}
		}
		effect = message.GetString(offset++);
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
		tidName = message.GetString(offset++);
	}
	/// <summary>
	/// Locals named like the list fields hide them, which is why the lists are read through this.
	/// </summary>
	public DatabaseObject ToDatabaseObject()
	{
		var obj = new DatabaseObject();
		obj.Set("id", id);
		obj.Set("trigger", trigger);
		var attacker_tags = new DatabaseArray();
		this.attacker_tags.ForEach(o => attacker_tags.Add(o));
		obj.Set("attacker_tags", attacker_tags);
		var enemy_tags = new DatabaseArray();
		this.enemy_tags.ForEach(o => enemy_tags.Add(o));
		obj.Set("enemy_tags", enemy_tags);
		obj.Set("effect", effect);
		var parameters = new DatabaseArray();
		this.parameters.ForEach(o => parameters.Add(o));
		obj.Set("parameters", parameters);
		obj.Set("tidName", tidName);
		return obj;
	}
	/// <summary>
	/// Missing string keys fall back to empty strings, and missing arrays leave the lists as they
	/// are. Unlike ParseFromMessage, the lists are not cleared first, so elements are appended to
	/// whatever they already hold.
	/// </summary>
	public void FromDatabaseObject(DatabaseObject dbObject)
	{
		id = dbObject.GetString("id", string.Empty);
		trigger = dbObject.GetString("trigger", string.Empty);
		var attacker_tags = dbObject.GetArray("attacker_tags");
		if (attacker_tags != null)
		{
			for (int id = 0; id < attacker_tags.Count(); id++)
			{
				this.attacker_tags.Add(attacker_tags.GetString(id));
			}
		}
		var enemy_tags = dbObject.GetArray("enemy_tags");
		if (enemy_tags != null)
		{
			for (int id = 0; id < enemy_tags.Count(); id++)
			{
				this.enemy_tags.Add(enemy_tags.GetString(id));
			}
		}
		effect = dbObject.GetString("effect", string.Empty);
		var parameters = dbObject.GetArray("parameters");
		if (parameters != null)
		{
			for (int id = 0; id < parameters.Count(); id++)
			{
				this.parameters.Add(parameters.GetString(id));
			}
		}
		tidName = dbObject.GetString("tidName", string.Empty);
	}
	public override bool Equals(object other)
	{
		var val = other as PassivePower;
		if (val == null)
		{
			return false;
		}
		// Strings compare by value and lists element by element in order, so two powers with the
		// same tags in a different order are not equal.
		return id.Equals(val.id)
			&& trigger.Equals(val.trigger)
			&& attacker_tags.SequenceEqual(val.attacker_tags)
			&& enemy_tags.SequenceEqual(val.enemy_tags)
			&& effect.Equals(val.effect)
			&& parameters.SequenceEqual(val.parameters)
			&& tidName.Equals(val.tidName);
	}
	public override int GetHashCode()
	{
		// Starts at 13 and folds in each field as ret * 7 + hash; for example, after id the value
		// is 91 + id.GetHashCode(). The arithmetic wraps on overflow unless the project compiles
		// with overflow checking. Lists contribute the hash of the List object itself.
		var ret = 13;
		ret = (ret * 7) + id.GetHashCode();
		ret = (ret * 7) + trigger.GetHashCode();
		ret = (ret * 7) + attacker_tags.GetHashCode();
		ret = (ret * 7) + enemy_tags.GetHashCode();
		ret = (ret * 7) + effect.GetHashCode();
		ret = (ret * 7) + parameters.GetHashCode();
		ret = (ret * 7) + tidName.GetHashCode();
		return ret;
	}
	public PassivePower Copy()
	{
		// Makes a deep copy by writing this instance into a fresh message and parsing it into a
		// new instance, so the copy owns new lists.
		var message = Message.Create("PassivePower");
		Serialize(message);
		var ret = new PassivePower();
		uint offset = 0;
		ret.ParseFromMessage(message, ref offset);
		return ret;
	}
}
}
