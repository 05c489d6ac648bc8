/*
 * Pairs of helpers that write and read lists, byte arrays, vectors and quaternions in a fixed
 * binary layout for map object SaveData and LoadData. Each reader consumes exactly what its
 * matching writer produced, so callers must read values back in the order they wrote them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// Additional serialization operations for serializing map objects.. Note, use these for serialization, don't implement
    /// your own serialization operations unless extending the framework itself!
    /// 
    /// All data that needs to be saved should be written to the binary writer "writer" in SaveData method,
    /// and read back in the order it was written in LoadData method!
    /// </summary>
    public static class MapSerialization
    {
        public static void WriteIntList(BinaryWriter writer, List<int> list)
        {
            // The list layout is a 16-bit unsigned count followed by the elements, and every list
            // reader here expects that count width.
            writer.Write((ushort)list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                var num = list[i];
                writer.Write(num);
            }
        }

        public static List<int> ReadIntList(BinaryReader reader)
        {
            // A zero count gives an empty list, not null.
            var ret = new List<int>();
            var size = reader.ReadUInt16();
            for (int i = 0; i < size; i++)
            {
                var num = reader.ReadInt32();
                ret.Add(num);
            }
            return ret;
        }

        public static void WriteStringList(BinaryWriter writer, List<string> list)
        {
            writer.Write((ushort)list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                var str = list[i];
                // Each string uses BinaryWriter's length-prefixed encoding, which ReadString in
                // ReadStringList undoes.
                writer.Write(str);
            }
        }

        public static List<string> ReadStringList(BinaryReader reader)
        {
            var ret = new List<string>();
            var size = reader.ReadUInt16();
            for (int i = 0; i < size; i++)
            {
                var str = reader.ReadString();
                ret.Add(str);
            }
            return ret;
        }

        public static void WriteBoolList(BinaryWriter writer, List<bool> list)
        {
            writer.Write((ushort)list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                var bul = list[i];
                // Each bool is written as one byte.
                writer.Write(bul);
            }
        }

        public static List<bool> ReadBoolList(BinaryReader reader)
        {
            var ret = new List<bool>();
            var size = reader.ReadUInt16();
            for (int i = 0; i < size; i++)
            {
                var bul = reader.ReadBoolean();
                ret.Add(bul);
            }
            return ret;
        }

        public static void WriteBytesOrZero(BinaryWriter writer, byte[] data)
        {
            // The layout is a 32-bit length followed by the raw bytes. A null array writes only a
            // zero length.
            if (data != null)
            {
                // only write if present
                writer.Write(data.Length);
                writer.Write(data);
            }
            else {
                writer.Write(0);
            }
        }

        public static byte[] ReadBytesOrNull(BinaryReader reader)
        {
            // written earlier
            int len = reader.ReadInt32();
            // A zero length reads back as null, so an empty array written by WriteBytesOrZero
            // comes back as null, not as an empty array.
            if (len > 0)
            {   
                return reader.ReadBytes(len);
            }
            return null;
        }

        public static void WriteVector3(BinaryWriter writer, Vector3 v)
        {
            // Components are written x, y, z as 32-bit floats, twelve bytes per vector, the order
            // ReadVector3 reads them in.
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }

        public static Vector3 ReadVector3(BinaryReader reader)
        {
            float  x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            return new Vector3(x, y, z);
        }

        public static void WriteQuaternion(BinaryWriter writer, Quaternion q)
        {
            // Written in x, y, z, w order, sixteen bytes in all. ReadQuaternion passes them to the
            // constructor in the same order.
            writer.Write(q.x);
            writer.Write(q.y);
            writer.Write(q.z);
            writer.Write(q.w);
        }

        public static Quaternion ReadQuaternion(BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            float w = reader.ReadSingle();
            return new Quaternion(x, y, z, w);
        }
    }
}
