/*
 * Parses a server reply into a status code and an ordered list of typed values. The constructor
 * reads three header bytes (protocol version, flags, status), gunzips the rest when the flag is
 * set, and decodes tagged parameters until the body ends. It uses the same tags and big-endian
 * layout as GraphoRequestPacket. IsValid is true only when bytes were present, the version matched
 * and every tag was known. Callers then read values in server order with GetNextParameter,
 * checking HasMoreParameters, and both packet classes use the static helpers to convert between
 * DateTime and milliseconds since 1970 UTC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

namespace QuateVia.connection
{
    public class GraphoResponsePacket
    {
        /// <summary>
        /// Keeps its default, NoConnection (0), when the response was empty.
        /// </summary>
        public GraphoStatusCode serverResult;
        private List<object> parameters = new List<object>();
        /// <summary>
        /// Cursor into parameters for GetNextParameter; it only ever moves forward.
        /// </summary>
        private int parameterReadIndex = 0;
        private GraphoServerCommands command;
        /// <summary>
        /// Cleared by a version mismatch or an unknown tag; copied into IsValid at the end of
        /// construction.
        /// </summary>
        private bool dataHasNoErrors = true;
   
        public GraphoResponsePacket(byte[] bytes, GraphoServerCommands command, int expectedProtocolVersion) { 
           
            this.command = command;
            this.IsValid = false;
            this.dataHasNoErrors = true;

            if(bytes == null
                || bytes.Length <= 0)
            {
                Debug.LogError("No data in response! Command: " + command);
                // Returns with IsValid false and no parameters.
                return;
            }

            using(MemoryStream packetData = new MemoryStream(bytes, 0, bytes.Length))
            {
                using(BinaryReader packetReader = new BinaryReader(packetData))
                {
                    byte protocolVersion = packetReader.ReadByte();

                    if(expectedProtocolVersion != protocolVersion)
                    {
                        Debug.LogWarning(string.Format("Local protocol version {0} greater than server {1}. This may indicate that the server is really messed up, or that the user has hit a firewall.", expectedProtocolVersion, protocolVersion)); 
                        // A mismatch does not stop parsing; the values are still decoded, but
                        // IsValid ends up false.
                        dataHasNoErrors = false;
                    }

                    var headerFlags = packetReader.ReadByte();

                    bool dataIsGzipped = (headerFlags & GraphoRequestPacket.GZIP_FLAG) == GraphoRequestPacket.GZIP_FLAG;

                    // Here the third header byte is the status, where a request carries the
                    // command; a byte with no matching name still casts without error.
                    serverResult = (GraphoStatusCode)packetReader.ReadByte(); 
                    //the rest of the data holds the parameters, gzipped if the flag is set.
                    long remainingBytes = bytes.Length - packetReader.BaseStream.Position;
                    // The remainder is the whole parameter body, which has no length prefix.
                    byte[] gzipData = packetReader.ReadBytes((int)remainingBytes);

                    if (dataIsGzipped) {
                        gzipData = compression.GZipTool.UncompressBytesGZip(gzipData);
                    }

                    using (MemoryStream parameterStream = new MemoryStream(gzipData, 0, gzipData.Length)) {

                        using (BinaryReader parameterReader = new BinaryReader(parameterStream)) {

                            // Each readParameter call consumes one tag and its data.
                            while (parameterReader.BaseStream.Position < parameterReader.BaseStream.Length) {

                                readParameter(parameterReader);
                            }
                        }
                    }
                }
            }

            this.IsValid = dataHasNoErrors;
        }

        public bool IsValid { get; private set;}

        private void readParameter(BinaryReader parameterData)
        {
            byte type = parameterData.ReadByte();

            switch (type)
            {
                case 0x01:
                    // HostToNetworkOrder also converts back, because swapping the byte order twice
                    // restores it; on little-endian hardware it turns the big-endian wire int into
                    // the local value.
                    parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt32()));
                    break;
                case 0x02:
                    // Four bytes of a big-endian float, reversed back to machine order the same
                    // way the request side reversed them.
                    byte[] floatBytes = parameterData.ReadBytes(4); //sizeof int
                    Array.Reverse(floatBytes);
                    float floatValue = BitConverter.ToSingle(floatBytes, 0);
                    parameters.Add(floatValue);
                    break;
                case 0x03:
                    int length1 = IPAddress.HostToNetworkOrder(parameterData.ReadInt32());
                    // The length counts UTF-8 bytes; ReadBytes returns fewer bytes if the body
                    // ends early.
                    byte[] strBytes = parameterData.ReadBytes(length1);
                    string s = Encoding.UTF8.GetString(strBytes);
                    parameters.Add(s);
                    break;
                case 0x05:
                    int length2 = IPAddress.HostToNetworkOrder(parameterData.ReadInt32());
                    byte[] byteArray = parameterData.ReadBytes(length2);
                    parameters.Add(byteArray);
                    break;
                case 0x06:
                    byte tempByte = parameterData.ReadByte();

                    // Any nonzero byte reads as true.
                    if (tempByte == 0x00)
                    {
                        parameters.Add(false);
                    }
                    else
                    {
                        parameters.Add(true);
                    }
                    break;
                case 0x07:
                    parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt64()));
                    break;
                case 0x08:
                    long milliseconds = IPAddress.HostToNetworkOrder(parameterData.ReadInt64());
                    DateTime dt = ConvertJavaMilliSecondToDateTime(milliseconds);
                    parameters.Add(dt);
                    break;
                case 0x09:
                    byte b = parameterData.ReadByte();
                    parameters.Add(b);
                    break;
                default:
                    Debug.LogError("Unknown parameter type in server response: " + type + " - parameters: " + this.parameters.Count + " serverResult: " + this.serverResult + " command: " + this.command);
                    // An unknown tag has no known length; the packet is marked invalid, and the
                    // loop carries on reading from the next byte.
                    dataHasNoErrors = false;
                    break;
            }
        }

        public static DateTime ConvertJavaMilliSecondToDateTime(long javaMS)
        {
            DateTime unixEpoch = new System.DateTime(1970, 1, 1, 0,0,0,DateTimeKind.Utc);
            // Example: 1000 becomes 1970-01-01 00:00:01 with Kind Utc.
            return unixEpoch.Add(new System.TimeSpan(javaMS * TimeSpan.TicksPerMillisecond));
        }

        public static long ConvertDateTimeToJavaMilliSecond(DateTime time)
        {
            DateTime unixEpoch = new System.DateTime(1970, 1, 1, 0,0,0,DateTimeKind.Utc);
            // Integer division drops sub-millisecond ticks, so 15000 ticks (1.5 ms) gives 1.
            return time.Subtract(unixEpoch).Ticks / TimeSpan.TicksPerMillisecond;
        }

        public bool HasMoreParameters {
            get {
                return parameterReadIndex < parameters.Count;
            }
        }

        /// <summary>
        /// Values come back in the order the server wrote them, so calls must follow that order.
        /// Unboxing needs the exact type, so asking for long on a stored int throws
        /// InvalidCastException; past the end it returns default(T) instead of throwing.
        /// </summary>
        public T GetNextParameter<T>() {

            if (HasMoreParameters)
            {
                var nextParameter = parameters[parameterReadIndex];
                parameterReadIndex++;
                return (T)nextParameter;
            }

            return default(T);
        }
    }
}
