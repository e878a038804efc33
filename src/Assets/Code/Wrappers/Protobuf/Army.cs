/*
 * Holds an army as an ordered list of hero names and converts it to and from a positional Message
 * and a database object. In a Message the army is a count followed by one string per hero. Copy
 * round-trips through that form to build a separate list. Equality and hashing both depend on hero
 * order.
 */
using System.Collections.Generic;
using System.Linq;

namespace ServiceMessages
{
	public class Army
	{
		public List<string> heroes = new List<string>();

		public Army()
		{
		}

		public void Serialize(Message message)
		{
			// A null list is written as count 0, so parsing it back gives an empty list, not null.
			message.Add(heroes == null ? 0 : heroes.Count);
			if (heroes != null)
			{
				foreach (string o in heroes)
				{
					message.Add(o);
				}
			}
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			// Offset moves past every slot read, so parsing can go on after the army; from 0 with
			// two heroes it ends at 3.
			int heroesCount = message.GetInt(offset++);
			if (heroes == null) heroes = new List<string>();
			else heroes.Clear();
			for (uint i = 0; i < heroesCount; i++)
			{
				heroes.Add(message.GetString(offset++));
			}
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			var heroes = new Persistence.DatabaseArray();
			this.heroes.ForEach(o => heroes.Add(o));
			dbObject.Set("heroes", heroes);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Heroes are appended to the current list; a missing array leaves it unchanged.
			var heroes = dbObject.GetArray("heroes");
			if (heroes != null)
			{
				for (int i = 0; i < heroes.Count(); i++)
				{
					this.heroes.Add(heroes.GetString(i));
				}
			}
		}

		public override bool Equals(object other)
		{
			var val = other as Army;
			if (val == null)
				return false;
			return heroes.SequenceEqual(val.heroes);
		}

		public override int GetHashCode()
		{
			int hash = 13;
			// The fold starts at 13 and computes h*7 plus each name's hash, so the same names in
			// another order usually hash differently, in line with SequenceEqual.
			hash = heroes.Aggregate(hash, (h, o) => (h * 7) + (o == null ? 0 : o.GetHashCode()));
			return hash;
		}

		public Army Copy()
		{
			var message = Message.Create("Army");
			Serialize(message);
			var newObj = new Army();
			uint offset = 0;
			newObj.ParseFromMessage(message, ref offset);
			return newObj;
		}
	}
}
