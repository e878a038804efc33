/*
 * Keeps nested key-value records. DatabaseObject maps string keys to values, DatabaseArray holds
 * an ordered list, and either may contain the other. Writers store enums as ints. Readers convert
 * the stored value with the invariant culture on every read, so one stored value can be read as
 * several types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Persistence
{
	public class DatabaseObject
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public DatabaseObject Set(string key, object value)
		{
			// Set overwrites an existing key and returns this, so calls can be chained.
			values[key] = value is Enum ? Convert.ToInt32(value) : value;
			return this;
		}

		public bool Contains(string key)
		{
			return values.ContainsKey(key);
		}

		private object Get(string key)
		{
			object value;
			// TryGetValue leaves value null for a missing key, so every getter treats a missing
			// key and a key set to null the same way.
			values.TryGetValue(key, out value);
			return value;
		}

		public int? GetInt(string key)
		{
			object value = Get(key);
			// The nullable form tells an absent key from a present one; the two-argument overload
			// falls back with ??. A value that can't be converted, such as the string "x", throws
			// instead of giving the default.
			return value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public int GetInt(string key, int defaultValue)
		{
			return GetInt(key) ?? defaultValue;
		}

		public long GetLong(string key, long defaultValue)
		{
			object value = Get(key);
			return value == null ? defaultValue : Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}

		public float GetFloat(string key, float defaultValue)
		{
			object value = Get(key);
			return value == null ? defaultValue : Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public double GetDouble(string key, double defaultValue)
		{
			object value = Get(key);
			return value == null ? defaultValue : Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public bool? GetBool(string key)
		{
			object value = Get(key);
			return value == null ? (bool?)null : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public bool GetBool(string key, bool defaultValue)
		{
			return GetBool(key) ?? defaultValue;
		}

		public string GetString(string key, string defaultValue)
		{
			object value = Get(key);
			return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public DateTime GetDateTime(string key, DateTime defaultValue)
		{
			object value = Get(key);
			return value == null ? defaultValue : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
		}

		public DatabaseArray GetArray(string key)
		{
			// as gives null both when the key is missing and when it holds some other type.
			return Get(key) as DatabaseArray;
		}

		public DatabaseObject GetObject(string key)
		{
			return Get(key) as DatabaseObject;
		}

		public override string ToString()
		{
			// Values use their own ToString, so nested objects and arrays print recursively.
			return "{" + string.Join(", ", values.Select(kv => kv.Key + ": " + kv.Value).ToArray()) + "}";
		}
	}

	public class DatabaseArray : IEnumerable<object>
	{
		private readonly List<object> values = new List<object>();

		public DatabaseArray Add(object value)
		{
			values.Add(value is Enum ? Convert.ToInt32(value) : value);
			return this;
		}

		public int GetInt(int index)
		{
			// Array getters have no default: an index out of range throws. Convert reads a null
			// element as 0 or false, while GetString returns null for it.
			return Convert.ToInt32(values[index], CultureInfo.InvariantCulture);
		}

		public float GetFloat(int index)
		{
			return Convert.ToSingle(values[index], CultureInfo.InvariantCulture);
		}

		public bool GetBool(int index)
		{
			return Convert.ToBoolean(values[index], CultureInfo.InvariantCulture);
		}

		public string GetString(int index)
		{
			object value = values[index];
			return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public DatabaseObject GetObject(int index)
		{
			return values[index] as DatabaseObject;
		}

		/// <summary>
		/// This enumerator is what lets callers count the elements with LINQ Count().
		/// </summary>
		public IEnumerator<object> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return values.GetEnumerator();
		}

		public override string ToString()
		{
			return "[" + string.Join(", ", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray()) + "]";
		}
	}
}
