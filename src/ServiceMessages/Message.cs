/*
 * Holds a message type and an ordered list of simple values, written with Add and read back by
 * position with the typed getters. A Message can be built from parameters, from a GameReply, or
 * from a byte-keyed dictionary laid out as ToHashtable writes it: key 0 is the type and key 1 is
 * the value array. It can be turned into a GameRequest or into such a Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using game;

namespace ServiceMessages
{
	public class Message
	{
		private const byte TypeKey = 0;
		private const byte ValuesKey = 1;

		private readonly List<object> values = new List<object>();

		public string Type { get; private set; }

		public Message(string type, params object[] parameters)
		{
			Type = type;
			foreach (object p in parameters)
			{
				Add(p);
			}
		}

		public Message(GameReply reply) : this(reply.type)
		{
			foreach (GameParameter p in reply.parameters)
			{
				// Reply values are appended as they are, without the enum conversion and type
				// check in Add.
				values.Add(p.Value);
			}
		}

		public static Message Create(string type, params object[] parameters)
		{
			return new Message(type, parameters);
		}

		public static Message Create(Dictionary<byte, object> parameters)
		{
			// A missing key or a wrong type throws. The values go back through Add, so enums
			// become ints and unsupported types are rejected again.
			return new Message((string)parameters[TypeKey], (object[])parameters[ValuesKey]);
		}

		public void Add(object value)
		{
			if (value is Enum)
			{
				value = Convert.ToInt32(value);
			}
			// Enums were turned into ints just above, so they pass here; null is stored as well.
			if (value != null && !(value is int || value is long || value is float || value is double || value is bool || value is string))
			{
				throw new ArgumentException("Message " + Type + " can't hold a " + value.GetType().Name);
			}
			values.Add(value);
		}

		public int Count()
		{
			return values.Count;
		}

		public int GetInt(uint index)
		{
			// Getters convert whatever is stored with the invariant culture, so a stored "12"
			// reads as 12 and a long in range reads as an int. An index past the end throws.
			return Convert.ToInt32(values[(int)index], CultureInfo.InvariantCulture);
		}

		public long GetLong(uint index)
		{
			return Convert.ToInt64(values[(int)index], CultureInfo.InvariantCulture);
		}

		public float GetFloat(uint index)
		{
			return Convert.ToSingle(values[(int)index], CultureInfo.InvariantCulture);
		}

		public double GetDouble(uint index)
		{
			return Convert.ToDouble(values[(int)index], CultureInfo.InvariantCulture);
		}

		public bool GetBoolean(uint index)
		{
			return Convert.ToBoolean(values[(int)index], CultureInfo.InvariantCulture);
		}

		public string GetString(uint index)
		{
			object value = values[(int)index];
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public GameRequest ToGameRequest()
		{
			var request = new GameRequest();
			request.type = Type;
			request.parameters.AddRange(values.Select(GameParameter.From));
			return request;
		}

		public Hashtable ToHashtable()
		{
			var table = new Hashtable();
			table[TypeKey] = Type;
			table[ValuesKey] = values.ToArray();
			return table;
		}
	}
}
