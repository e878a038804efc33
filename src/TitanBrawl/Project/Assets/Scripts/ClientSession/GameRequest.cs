/*
 * Protobuf contracts for a request and a reply, each a type string plus a parameter list, where a
 * parameter holds one primitive in whichever optional field matches its runtime type.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace game
{
	[ProtoContract]
	public class GameParameter
	{
		[ProtoMember(1)] public int? intValue;
		[ProtoMember(2)] public long? longValue;
		[ProtoMember(3)] public float? floatValue;
		[ProtoMember(4)] public double? doubleValue;
		[ProtoMember(5)] public bool? boolValue;
		[ProtoMember(6)] public string stringValue;

		/// <summary>
		/// A value of any other type, or null, gives a parameter with every field empty, whose
		/// Value is then null.
		/// </summary>
		public static GameParameter From(object value)
		{
			var p = new GameParameter();
			if (value is int) p.intValue = (int)value;
			else if (value is long) p.longValue = (long)value;
			else if (value is float) p.floatValue = (float)value;
			else if (value is double) p.doubleValue = (double)value;
			else if (value is bool) p.boolValue = (bool)value;
			else if (value is string) p.stringValue = (string)value;
			return p;
		}

		public object Value
		{
			get
			{
				// Fields are read in a fixed order, so a parameter with several fields set reports
				// the first one, for example intValue before stringValue.
				if (intValue.HasValue) return intValue.Value;
				if (longValue.HasValue) return longValue.Value;
				if (floatValue.HasValue) return floatValue.Value;
				if (doubleValue.HasValue) return doubleValue.Value;
				if (boolValue.HasValue) return boolValue.Value;
				return stringValue;
			}
		}
	}

	[ProtoContract]
	public class GameRequest
	{
		[ProtoMember(1)] public string type = string.Empty;
		[ProtoMember(2)] public List<GameParameter> parameters = new List<GameParameter>();
	}

	[ProtoContract]
	public class GameReply
	{
		[ProtoMember(1)] public string type = string.Empty;
		[ProtoMember(2)] public List<GameParameter> parameters = new List<GameParameter>();
	}
}
