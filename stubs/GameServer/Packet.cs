// Stand-in for the game's server: not its code. The packet format is the one that the game's
// GraphoRequestPacket writes and GraphoResponsePacket reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GameServerStandIn
{
    /// <summary>
    /// A packet: protocol version byte, flags byte (bit 1: the parameters are gzipped), command
    /// byte (a status byte in a reply), then the parameters, each a type byte and its big-endian
    /// value: 1 int, 2 float, 3 string (int length, UTF-8), 5 bytes (int length), 6 bool, 7 long,
    /// 8 date (long milliseconds since 1970 UTC), 9 byte.
    /// </summary>
    public class Packet
    {
        public const byte GzipFlag = 0x01;
        /// <summary>Parameter blocks longer than this are gzipped, as the game's client does.</summary>
        public const int GzipAbove = 50;

        public byte ProtocolVersion { get; set; }
        /// <summary>The command of a request, or the status of a reply.</summary>
        public byte Code { get; set; }
        public List<object> Parameters { get; } = new List<object>();

        private int readIndex;

        public static Packet Parse(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 3)
            {
                throw new InvalidDataException("A packet has at least three header bytes");
            }
            Packet packet = new Packet();
            packet.ProtocolVersion = bytes[0];
            byte flags = bytes[1];
            packet.Code = bytes[2];
            byte[] data = new byte[bytes.Length - 3];
            Array.Copy(bytes, 3, data, 0, data.Length);
            if ((flags & GzipFlag) != 0)
            {
                using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (MemoryStream plain = new MemoryStream())
                {
                    gzip.CopyTo(plain);
                    data = plain.ToArray();
                }
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    packet.Parameters.Add(ReadParameter(reader));
                }
            }
            return packet;
        }

        public byte[] ToBytes()
        {
            MemoryStream parameterStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(parameterStream, Encoding.UTF8, true))
            {
                foreach (object parameter in Parameters)
                {
                    WriteParameter(writer, parameter);
                }
            }
            byte[] data = parameterStream.ToArray();
            byte flags = 0;
            if (data.Length > GzipAbove)
            {
                flags |= GzipFlag;
                MemoryStream packed = new MemoryStream();
                using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                data = packed.ToArray();
            }
            byte[] bytes = new byte[data.Length + 3];
            bytes[0] = ProtocolVersion;
            bytes[1] = flags;
            bytes[2] = Code;
            Array.Copy(data, 0, bytes, 3, data.Length);
            return bytes;
        }

        public bool HasMore => readIndex < Parameters.Count;

        /// <summary>
        /// The next parameter as T; a missing parameter or one of another type throws
        /// InvalidDataException, which the server answers with UnknownFailure.
        /// </summary>
        public T Next<T>()
        {
            if (!HasMore)
            {
                throw new InvalidDataException("Missing parameter " + readIndex);
            }
            object value = Parameters[readIndex++];
            if (!(value is T))
            {
                throw new InvalidDataException("Parameter " + (readIndex - 1) + " is " + value.GetType().Name + ", not " + typeof(T).Name);
            }
            return (T)value;
        }

        public Packet Add(object value)
        {
            Parameters.Add(value);
            return this;
        }

        private static object ReadParameter(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 1:
                    return ReadBigEndianInt(reader);
                case 2:
                    byte[] floatBytes = reader.ReadBytes(4);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(floatBytes);
                    }
                    return BitConverter.ToSingle(floatBytes, 0);
                case 3:
                    return Encoding.UTF8.GetString(ReadBlock(reader));
                case 5:
                    return ReadBlock(reader);
                case 6:
                    return reader.ReadByte() != 0;
                case 7:
                    return ReadBigEndianLong(reader);
                case 8:
                    return DateTime.UnixEpoch.AddMilliseconds(ReadBigEndianLong(reader));
                case 9:
                    return reader.ReadByte();
                default:
                    throw new InvalidDataException("Unknown parameter type " + type);
            }
        }

        private static byte[] ReadBlock(BinaryReader reader)
        {
            int length = ReadBigEndianInt(reader);
            if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new InvalidDataException("Bad parameter length " + length);
            }
            return reader.ReadBytes(length);
        }

        private static int ReadBigEndianInt(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        private static long ReadBigEndianLong(BinaryReader reader)
        {
            long high = (uint)ReadBigEndianInt(reader);
            long low = (uint)ReadBigEndianInt(reader);
            return (high << 32) | low;
        }

        private static void WriteParameter(BinaryWriter writer, object value)
        {
            switch (value)
            {
                case int i:
                    writer.Write((byte)1);
                    WriteBigEndian(writer, i);
                    break;
                case float f:
                    writer.Write((byte)2);
                    byte[] floatBytes = BitConverter.GetBytes(f);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(floatBytes);
                    }
                    writer.Write(floatBytes);
                    break;
                case string s:
                    writer.Write((byte)3);
                    byte[] text = Encoding.UTF8.GetBytes(s);
                    WriteBigEndian(writer, text.Length);
                    writer.Write(text);
                    break;
                case byte[] bytes:
                    writer.Write((byte)5);
                    WriteBigEndian(writer, bytes.Length);
                    writer.Write(bytes);
                    break;
                case bool flag:
                    writer.Write((byte)6);
                    writer.Write((byte)(flag ? 1 : 0));
                    break;
                case long l:
                    writer.Write((byte)7);
                    WriteBigEndian(writer, l);
                    break;
                case DateTime time:
                    writer.Write((byte)8);
                    WriteBigEndian(writer, (long)(time.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds);
                    break;
                case byte b:
                    writer.Write((byte)9);
                    writer.Write(b);
                    break;
                default:
                    throw new ArgumentException("No packet type for " + (value == null ? "null" : value.GetType().Name));
            }
        }

        private static void WriteBigEndian(BinaryWriter writer, int value)
        {
            writer.Write((byte)(value >> 24));
            writer.Write((byte)(value >> 16));
            writer.Write((byte)(value >> 8));
            writer.Write((byte)value);
        }

        private static void WriteBigEndian(BinaryWriter writer, long value)
        {
            WriteBigEndian(writer, (int)(value >> 32));
            WriteBigEndian(writer, (int)value);
        }
    }
}
