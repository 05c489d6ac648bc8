/*
 * Builds the binary request for the Grapho server. Callers queue typed parameters with the public
 * AddParameter overloads, or replace one with SetParameter, and then call GetPacket to serialize
 * them. Each queued value is stored with a type tag in two parallel lists. GetPacket walks those
 * lists in order, writes each value through the private AddParameter overload for its tag, and
 * then prepends the version, flags and command bytes. Multi-byte numbers are written big-endian,
 * and the parameter body is gzipped when it exceeds 50 bytes; GraphoResponsePacket reads the same
 * tags and flag on the way back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

namespace QuateVia.connection
{
    /// <summary>
    /// Packet and parameter structure:
    ///		Protocol Version (1 byte)
    ///		Flags (1 byte, GZIP_FLAG when the data is compressed)
    ///		Command Type (1 byte)
    ///		Data (byte[], gzipped if the flag is set)
    ///			Paramater1 {	(one or more ranked in order)
    ///				TYPE (1 byte)
    ///				LENGTH (if applicable)
    ///				DATA (mandatory)
    ///			}
    ///			.
    ///			.
    ///			ParamaterN {
    ///			}
    /// </summary>
    public class GraphoRequestPacket
    {
        private readonly GraphoServerCommands commandType;
        /// <summary>
        /// Parallel with parameterTypes: index i of both lists describes the same parameter, so
        /// every add must push to both lists.
        /// </summary>
        private List<object> parameters = new List<object>();
        private List<byte> parameterTypes = new List<byte>();

        public GraphoRequestPacket(GraphoServerCommands commandType) { 
            this.commandType = commandType;
        }

        /// <summary>
        /// Only set by GetPacket, so it holds the version of the last packet built, or 0 before
        /// any.
        /// </summary>
        public int protocolVersion { get; private set; } 

        public GraphoServerCommands GetCommand() { 
            return this.commandType;
        }

        /// <summary>
        /// Can be called more than once; each call serializes all queued parameters again from
        /// scratch.
        /// </summary>
        public byte[] GetPacket(int protocolVersion)
        {
            MemoryStream parameterStream = new MemoryStream();

            BinaryWriter parameterBytes = new BinaryWriter(parameterStream);

            for (int iter = 0;iter < parameters.Count;iter++)
            {
                object parameter = parameters[iter];

                // The tag decides the cast; the public adders always store each tag with a value
                // of the matching type, so the unboxing casts line up.
                switch (parameterTypes[iter])
                {
                    case dataTypeInteger:
                        AddParameter(parameterBytes, (int)parameter);
                        break;
                    case dataTypeFloat:
                        AddParameter(parameterBytes, (float)parameter);
                        break;
                    case dataTypeString:
                        AddParameter(parameterBytes, (string)parameter);
                        break;
                    case dataTypeBinary:
                        AddParameter(parameterBytes, (byte[])parameter);
                        break;
                    case dataTypeBoolean:
                        AddParameter(parameterBytes, (bool)parameter);
                        break;
                    case dataTypeLong:
                        AddParameter(parameterBytes, (long)parameter);
                        break;
                    case dataTypeDate:
                        AddParameter(parameterBytes, (DateTime)parameter);
                        break;
                    case dataTypeByte:
                        AddParameter(parameterBytes, (byte)parameter);
                        break;
                    default: 
                        Debug.LogError("Unknown packet data type " + parameter.GetType());
                        break;
                }
            }

            // Closing the writer also closes parameterStream, but MemoryStream.ToArray still
            // returns its contents after it is closed.
            this.protocolVersion = protocolVersion;
            parameterBytes.Close();

            using( MemoryStream ms = new MemoryStream ())
			{
				using( BinaryWriter bw = new BinaryWriter( ms ) )
				{
                    bw.Write((byte)protocolVersion);

                    byte[] bytes = parameterStream.ToArray();

                    // The threshold applies to the uncompressed parameter bytes only, not to the
                    // three header bytes.
                    var isGzipped = bytes.Length > 50; //has to be at least 50 bytes for compression benefit

                    byte flags = 0;

                    if (isGzipped) {
                        flags |= GZIP_FLAG;
                    }

                    bw.Write(flags);

                    // Header order is version, flags, command, one byte each; the body follows
                    // with no length prefix and runs to the end of the packet.
                    bw.Write((byte)commandType);
                    
                    if (isGzipped) { 
                        bytes =  compression.GZipTool.CompressGZip(bytes);
                    }

                    bw.Write(bytes);
					bw.Flush();
					return ms.ToArray();
				}
			}
        }

        /// <summary>
        /// Type tags written before each parameter on the wire; GraphoResponsePacket switches on
        /// the same values, and 0x04 is not used.
        /// </summary>
        private const byte dataTypeInteger = 0x01;
        private const byte dataTypeFloat = 0x02;
        private const byte dataTypeString = 0x03;
        private const byte dataTypeBinary = 0x05;
        private const byte dataTypeBoolean = 0x06;
        private const byte dataTypeLong = 0x07;
        private const byte dataTypeDate = 0x08;
        private const byte dataTypeByte = 0x09;

        /// <summary>
        /// Bit 0 of the flags byte; public so the response side can test the same bit.
        /// </summary>
        public const byte GZIP_FLAG = 0x01;

        private void AddDataBytes(BinaryWriter parameterStream, params byte[] bytes)
        {
            parameterStream.Write(bytes);
        }

        private void AddParameter(BinaryWriter parameterStream, string value)
        {
            // A null string is sent as an empty one: the tag, a length of 0 and no bytes.
            if(value == null) { 
                value = string.Empty;
            }

            try
            {
                byte[] textBytes = null;
                AddDataBytes(parameterStream, dataTypeString);
                textBytes = System.Text.Encoding.UTF8.GetBytes(value);
                // The length is the UTF-8 byte count, not the char count, written as a 4-byte
                // big-endian int. Example: "ab" becomes 03 00 00 00 02 61 62.
                parameterStream.Write(IPAddress.HostToNetworkOrder(textBytes.Length));
                AddDataBytes(parameterStream, textBytes);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void AddParameter(BinaryWriter parameterStream, long value)
        {
            AddDataBytes(parameterStream, dataTypeLong);
            parameterStream.Write(IPAddress.HostToNetworkOrder(value));
        }

        private void AddParameter(BinaryWriter parameterStream, DateTime value)
        {
            AddDataBytes(parameterStream, dataTypeDate);
            // Sent as milliseconds since 1970-01-01 UTC in 8 big-endian bytes, so one second past
            // the epoch is sent as 1000.
            long millisecondsLong = GraphoResponsePacket.ConvertDateTimeToJavaMilliSecond(value);
            parameterStream.Write(IPAddress.HostToNetworkOrder(millisecondsLong));
        }

        private void AddParameter(BinaryWriter parameterStream, int value)
        {
            AddDataBytes(parameterStream, dataTypeInteger); 
            // Example: 5 becomes 01 00 00 00 05.
            parameterStream.Write(IPAddress.HostToNetworkOrder(value));
        }

        private void AddParameter(BinaryWriter parameterStream, float value)
        {
            AddDataBytes(parameterStream, dataTypeFloat);
            byte[] floatBytes = BitConverter.GetBytes(value);
            // BitConverter gives bytes in machine order; on little-endian hardware, reversing them
            // gives big-endian order to match the other numeric fields.
            Array.Reverse(floatBytes);
            AddDataBytes(parameterStream, floatBytes);
        }

        private void AddParameter(BinaryWriter parameterStream, byte[] value)
        {
            // Null and empty arrays are both sent as the tag plus a length of 0, so the receiver
            // cannot tell them apart.
            if (value == null || value.Length <= 0)
            {
                AddDataBytes(parameterStream, dataTypeBinary);
                parameterStream.Write(IPAddress.HostToNetworkOrder(0));
                return;
            }

            AddDataBytes(parameterStream, dataTypeBinary);
            parameterStream.Write(IPAddress.HostToNetworkOrder(value.Length));
            parameterStream.Write(value);
        }

        private void AddParameter(BinaryWriter parameterStream, bool value)
        {
            AddDataBytes(parameterStream, dataTypeBoolean);
            if (value)
            {
                // A boolean takes one byte after the tag, 1 or 0.
                AddDataBytes(parameterStream, 0x01); //true
            }
            else
            {
                AddDataBytes(parameterStream, 0x00); //false
            }
        }

        private void AddParameter(BinaryWriter parameterStream, byte value)
        {
            AddDataBytes(parameterStream, dataTypeByte);
            AddDataBytes(parameterStream, value);
        }

        /// <summary>
        /// Overwrites an existing slot, so index must be below the number of parameters already
        /// added; the list indexer throws otherwise.
        /// </summary>
        public void SetParameter(int index, string value)
        {
            parameters[index] = value;
            parameterTypes[index] = dataTypeString;
        }

        /// <summary>
        /// The order of calls is the order on the wire. A null value is stored as null here and
        /// later sent as an empty string.
        /// </summary>
        public void AddParameter(string value)
        {
            parameterTypes.Add(dataTypeString);
            parameters.Add(value);
        }

        public void AddParameter(long value)
        {
            parameterTypes.Add(dataTypeLong);
            parameters.Add(value);
        }

        public void AddParameter(DateTime value)
        {
            parameterTypes.Add(dataTypeDate);
            parameters.Add(value);
        }

        public void AddParameter(int value) { 
            parameterTypes.Add(dataTypeInteger); 
            parameters.Add(value);
        } 

        public void AddParameter(float value)
        {
            parameterTypes.Add(dataTypeFloat);
            parameters.Add(value);
        }

        public void AddParameter(byte[] value)
        {
            parameterTypes.Add(dataTypeBinary);
            parameters.Add(value);
        }

        public void AddParameter(bool value) { 
            parameterTypes.Add(dataTypeBoolean);
            parameters.Add(value);
        }

        public void AddParameter(byte value)
        {
            parameterTypes.Add(dataTypeByte);
            parameters.Add(value);
        }
    }
}
