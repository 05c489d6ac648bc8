/*
 * Parses a binary server reply into a status code and an ordered list of typed values. The
 * constructor reads three header bytes (protocol version, flags and status). It gunzips the rest
 * if the flag asks for it, then calls readParameter until the data runs out. Each call reads a
 * one-byte type tag and its big-endian value, then appends the value to parameters. Callers then
 * take the values in wire order through HasMoreParameters and GetNextParameter, which share the
 * parameterReadIndex cursor.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using GraphoGame.dataexport;
using QuateVia.compression;

namespace QuateVia.connection {
	/// <summary>
	/// GraphoServerResponse [[[ 1byte protocol-version ] [ 1byte bit flags (first bit: gzip compression) ] [ 1byte serverResult ] [ parameters ]]]
	/// </summary>
	public class GraphoResponsePacket {
		public GraphoStatusCode serverResult;
		List<object> parameters = new List<object>();
		int parameterReadIndex = 0;
		/// <summary>
		/// The command. NOTE: Client only, not really given by server.
		/// </summary>
		GraphoServerCommands command;

		/// <summary>
		/// On null or empty input it returns early: serverResult keeps its default value and the
		/// packet has no parameters.
		/// </summary>
		public GraphoResponsePacket(byte[] bytes, GraphoServerCommands command, int expectedProtocolVersion)
		{
			this.command = command;

			if(bytes == null || bytes.Length <= 0)
			{
				Debug.LogError("No data in response! Command: " + command);
				return;
			}

			using (MemoryStream memStream = new MemoryStream(bytes, 0, bytes.Length))

			using (BinaryReader br = new BinaryReader(memStream))
			{
				byte protocolVer = br.ReadByte();
				// A version mismatch is only logged; parsing goes on.
				if(expectedProtocolVersion != protocolVer)
				{
					Debug.LogWarning(string.Format("Local protocol version {0} greater than server {1}. This may indicate that the server is really messed up, or that the user has hit a firewall.", expectedProtocolVersion, protocolVer));
				}

				byte bitFlagStorage = br.ReadByte(); //NOTE! first bit of this is compression bit
				// Only bit 0 is tested, so a flags byte of 0x03 still means compressed.
				bool gzipCompressed = ( (bitFlagStorage & 1) == 1 );

				serverResult = (GraphoStatusCode) br.ReadByte();

				// Everything after the three header bytes is parameter data; a 20-byte response
				// gives 17 bytes.
				int toRead = (int)(bytes.Length - br.BaseStream.Position);
				byte[] parameterData = br.ReadBytes(toRead);

				if(gzipCompressed)
				{
					parameterData = GZipTool.UncompressBytesGZip(parameterData);
				}

				using (MemoryStream parameterMemStream = new MemoryStream(parameterData, 0, parameterData.Length))
				using (BinaryReader parameterReader = new BinaryReader(parameterMemStream))
				{
					while(parameterReader.BaseStream.Position < parameterReader.BaseStream.Length)
					{
						readParameter(parameterReader);
					}
				}
			}
		}

		private void readParameter(BinaryReader parameterData)
		{
			byte paramType = parameterData.ReadByte();
			switch (paramType)
			{
			case 1: // int
				// BinaryReader reads little-endian, so on a little-endian host HostToNetworkOrder
				// swaps the bytes and yields the big-endian wire value.
				parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt32()));
				break;
			case 2: // float
				byte[] floatBytes = parameterData.ReadBytes(4);
				// BitConverter reads in host order, so the bytes are reversed first to read the
				// big-endian wire float on a little-endian host.
				Array.Reverse (floatBytes); // convert big endian to little endian
				float floatFromBytes = BitConverter.ToSingle(floatBytes, 0);
				parameters.Add(floatFromBytes);
				break;
			case 3: // string
				// The length is checked before ReadBytes, so a negative or oversized prefix throws
				// instead of yielding a short string.
				int length = checkLength(parameterData, IPAddress.HostToNetworkOrder(parameterData.ReadInt32()));

				byte[] stringContent = parameterData.ReadBytes(length);
				string stringFromBytes = Encoding.UTF8.GetString(stringContent);
				parameters.Add(stringFromBytes);
				break;
			case 5: // byte array
				int byteArrayLength = checkLength(parameterData, IPAddress.HostToNetworkOrder(parameterData.ReadInt32()));
				
				byte[] byteArray = parameterData.ReadBytes(byteArrayLength);
				parameters.Add(byteArray);
				break;
			case 6: // bool
				byte boolByte = parameterData.ReadByte();
				if(boolByte == 0x00)
				{
					parameters.Add(false);
				}
				else
				{
					parameters.Add(true);
				}
				break;
			case 7: // long
				parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt64()));
				break;
			case 8: // date time
				long javaMS = IPAddress.HostToNetworkOrder(parameterData.ReadInt64());
				DateTime time = ConvertJavaMilliSecondToDateTime(javaMS);
				parameters.Add(time);
				break;
			case 9: // byte
				byte paramByte = parameterData.ReadByte();
				parameters.Add(paramByte);
				break;
			// An unknown tag is only logged; nothing more is read for that entry.
			default:
				Debug.LogError("Unknown parameter type in server response: " + paramType + " - parameters: " + parameters.Count + " serverResult: " + serverResult + " command: " + command);
				break;
			}
		}

		/// <summary>
		/// Throws when the length is negative or exceeds the bytes left. With 10 bytes remaining, a
		/// length of 12 throws.
		/// </summary>
		private static int checkLength(BinaryReader reader, int length)
		{
			long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
			if(length < 0 || length > remaining)
			{
				throw new EndOfStreamException("Invalid parameter length in server response: " + length);
			}
			return length;
		}

		public static DateTime ConvertJavaMilliSecondToDateTime(long javaMS)
		{
			DateTime UnixEpoch = new DateTime(1970,1,1,0,0,0, DateTimeKind.Utc);
			// 1000 ms becomes 10,000,000 ticks, which gives 1970-01-01 00:00:01 UTC.
			DateTime output = UnixEpoch.Add(new TimeSpan(javaMS*TimeSpan.TicksPerMillisecond));
			return output;
		}

		public static long ConvertDateTimeToJavaMilliSecond(DateTime time)
		{
			DateTime UnixEpoch = new DateTime(1970,1,1,0,0,0, DateTimeKind.Utc);
			// The integer division drops sub-millisecond ticks.
			long javaMS = time.Subtract(UnixEpoch).Ticks/TimeSpan.TicksPerMillisecond;
			return javaMS;
		}

		internal bool HasMoreParameters
		{
			get
			{
				return (parameterReadIndex < parameters.Count);
			}
		}

		/// <summary>
		/// Past the end it returns default(T). The cast unboxes, so T must match the stored type
		/// exactly; reading an int parameter as long throws InvalidCastException.
		/// </summary>
		internal T GetNextParameter<T>()
		{ 
			if(HasMoreParameters)
			{
				object result = parameters[parameterReadIndex];
				parameterReadIndex++;
				return (T) result;
			}
			return default(T);
		}
	}
}
