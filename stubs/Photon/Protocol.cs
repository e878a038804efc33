// Stand-in for the Photon wire protocol (ExitGames.Client.Photon.Protocol): operations, responses and events as length-prefixed frames over TCP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    public class OperationRequest
    {
        public byte OperationCode;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }

    public static class Protocol
    {
        public const byte RequestFrame = 1;
        public const byte ResponseFrame = 2;
        public const byte EventFrame = 3;

        public static void WriteRequest(Stream stream, OperationRequest request)
        {
            Write(stream, RequestFrame, request.OperationCode, 0, request.Parameters);
        }

        public static void WriteResponse(Stream stream, OperationResponse response)
        {
            Write(stream, ResponseFrame, response.OperationCode, response.ReturnCode, response.Parameters);
        }

        public static void WriteEvent(Stream stream, EventData ev)
        {
            Write(stream, EventFrame, ev.Code, 0, ev.Parameters);
        }

        /// <summary>Reads one frame: an OperationRequest, OperationResponse or EventData; null when the stream ends.</summary>
        public static object Read(Stream stream)
        {
            byte[] size = ReadExactly(stream, 4);
            if (size == null)
            {
                return null;
            }
            byte[] body = ReadExactly(stream, BitConverter.ToInt32(size, 0));
            if (body == null)
            {
                return null;
            }
            BinaryReader reader = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
            byte kind = reader.ReadByte();
            byte code = reader.ReadByte();
            short returnCode = reader.ReadInt16();
            Dictionary<byte, object> parameters = (Dictionary<byte, object>)ReadValue(reader);
            switch (kind)
            {
                case RequestFrame:
                    return new OperationRequest { OperationCode = code, Parameters = parameters };
                case ResponseFrame:
                    return new OperationResponse { OperationCode = code, ReturnCode = returnCode, Parameters = parameters };
                default:
                    return new EventData { Code = code, Parameters = parameters };
            }
        }

        static void Write(Stream stream, byte kind, byte code, short returnCode, Dictionary<byte, object> parameters)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body, Encoding.UTF8);
            writer.Write(kind);
            writer.Write(code);
            writer.Write(returnCode);
            WriteValue(writer, parameters);
            writer.Flush();
            byte[] frame = new byte[4 + body.Length];
            BitConverter.GetBytes((int)body.Length).CopyTo(frame, 0);
            body.ToArray().CopyTo(frame, 4);
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
            }
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Any value outside these tags throws, so byte[], int[] and custom types, which the Photon
        /// protocol can carry, cannot be sent through this stub.
        /// </summary>
        static void WriteValue(BinaryWriter writer, object value)
        {
            if (value == null) { writer.Write('n'); }
            else if (value is bool) { writer.Write('o'); writer.Write((bool)value); }
            else if (value is byte) { writer.Write('b'); writer.Write((byte)value); }
            else if (value is short) { writer.Write('k'); writer.Write((short)value); }
            else if (value is int) { writer.Write('i'); writer.Write((int)value); }
            else if (value is long) { writer.Write('l'); writer.Write((long)value); }
            else if (value is float) { writer.Write('f'); writer.Write((float)value); }
            else if (value is double) { writer.Write('d'); writer.Write((double)value); }
            else if (value is string) { writer.Write('s'); writer.Write((string)value); }
            else if (value is Dictionary<byte, object>)
            {
                Dictionary<byte, object> table = (Dictionary<byte, object>)value;
                writer.Write('D');
                writer.Write(table.Count);
                foreach (KeyValuePair<byte, object> kv in table)
                {
                    writer.Write(kv.Key);
                    WriteValue(writer, kv.Value);
                }
            }
            else if (value is IDictionary)
            {
                IDictionary table = (IDictionary)value;
                writer.Write('h');
                writer.Write(table.Count);
                foreach (DictionaryEntry kv in table)
                {
                    WriteValue(writer, kv.Key);
                    WriteValue(writer, kv.Value);
                }
            }
            else if (value is string[])
            {
                string[] items = (string[])value;
                writer.Write('a');
                writer.Write(items.Length);
                foreach (string item in items)
                {
                    writer.Write(item);
                }
            }
            else if (value is object[])
            {
                object[] items = (object[])value;
                writer.Write('z');
                writer.Write(items.Length);
                foreach (object item in items)
                {
                    WriteValue(writer, item);
                }
            }
            else
            {
                throw new ArgumentException("Photon can't carry a " + value.GetType().Name);
            }
        }

        static object ReadValue(BinaryReader reader)
        {
            char tag = reader.ReadChar();
            switch (tag)
            {
                case 'n': return null;
                case 'o': return reader.ReadBoolean();
                case 'b': return reader.ReadByte();
                case 'k': return reader.ReadInt16();
                case 'i': return reader.ReadInt32();
                case 'l': return reader.ReadInt64();
                case 'f': return reader.ReadSingle();
                case 'd': return reader.ReadDouble();
                case 's': return reader.ReadString();
                case 'D':
                    {
                        int count = reader.ReadInt32();
                        Dictionary<byte, object> table = new Dictionary<byte, object>();
                        for (int i = 0; i < count; i++)
                        {
                            byte key = reader.ReadByte();
                            table[key] = ReadValue(reader);
                        }
                        return table;
                    }
                case 'h':
                    {
                        int count = reader.ReadInt32();
                        Hashtable table = new Hashtable();
                        for (int i = 0; i < count; i++)
                        {
                            object key = ReadValue(reader);
                            table[key] = ReadValue(reader);
                        }
                        return table;
                    }
                case 'a':
                    {
                        string[] items = new string[reader.ReadInt32()];
                        for (int i = 0; i < items.Length; i++)
                        {
                            items[i] = reader.ReadString();
                        }
                        return items;
                    }
                default:
                    {
                        object[] items = new object[reader.ReadInt32()];
                        for (int i = 0; i < items.Length; i++)
                        {
                            items[i] = ReadValue(reader);
                        }
                        return items;
                    }
            }
        }
    }
}
