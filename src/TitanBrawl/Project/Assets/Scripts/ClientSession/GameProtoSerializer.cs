/*
 * Passes objects to and from streams through protobuf-net's default runtime type model and adds no
 * settings of its own.
 */
using System;
using System.IO;
using ProtoBuf.Meta;

namespace game
{
	public class GameProtoSerializer
	{
		public void Serialize(Stream dest, object value)
		{
			RuntimeTypeModel.Default.Serialize(dest, value);
		}

		public object Deserialize(Stream source, object value, Type type)
		{
			return RuntimeTypeModel.Default.Deserialize(source, value, type);
		}
	}
}
