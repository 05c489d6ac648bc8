/*
 * Converts values to a tagged binary format and back. Each value starts with a one-byte DataType
 * tag chosen by GetDataType, followed by a payload whose layout the matching Write and Read cases
 * agree on. Most non-primitive payloads carry a length prefix, so an empty or null payload is
 * stored as just a zero count. Lists and dictionaries reuse the tag of their first element, or
 * first key and value, for every entry and nest through the same Write and Read pair.
 * Grapho-serializable objects are rebuilt from a stored ID byte, protobuf objects from a stored
 * type name, and enums and other objects go through BinaryFormatter limited by SavedTypesBinder.
 */
using ProtoBuf;
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using QuateVia.adaptation;
using QuateVia.files;
using System.Collections.Generic;

namespace QuateVia.ValtaNix.serialization 
{
    public static class DataTypeExtensions 
    {
        public delegate T DeserializeDelegate<T>(byte[] data);

		/// <summary>
		/// The order of the tests decides the tag. byte[] is tested before ICollection so raw bytes
		/// are not stored as an array, and ItemCase is tested before Enum so it is stored as a BYTE
		/// and comes back from Read as a plain byte value. A null value fails every is test and
		/// then throws on GetType in the protobuf test.
		/// </summary>
		public static DataType GetDataType(this object val)
		{
			if (val is byte[]) 
                return DataType.RAW_BYTES;
            else if (val is IGraphoSerializable)
				return DataType.GRAPHO_SERIALIZABLE;
            else if (val is ICustomSerializable)
                return DataType.CUSTOM;
            else if (val is byte) 
                return DataType.BYTE;
			else if (val is bool)
				return DataType.BOOL;
			else if (val is int)
				return DataType.INT;
			else if (val is short)
				return DataType.SHORT;
			else if (val is long)
				return DataType.LONG;
			else if (val is float)
				return DataType.FLOAT;
			else if (val is double)
				return DataType.DOUBLE;
			else if (val is string)
				return DataType.STRING;
            else if (val is ItemCase)
                return DataType.BYTE;
			else if (val is Enum)
				return DataType.ENUM;
			else if (val is ICollection) {
				// Arrays also implement IList, so this test has to come first, or arrays would be
				// tagged LIST and come back as List<T>.
				if (val.GetType().IsArray)
					return DataType.ARRAY;
				if (val is IList)
					return DataType.LIST;
				// Any other ICollection, such as a Queue<T>, reaches the throw below.
				if (val is IDictionary)
					return DataType.DICTIONARY;
				else
					throw new NotImplementedException("Collection type " + val.GetType() + " not supported");
			}
			else if (ProtoSerializer.Serializer.CanSerialize(val.GetType()))
			{
				// Tested last, so a type that also passes an earlier test is stored in that
				// earlier format instead.
				return DataType.PROTOBUF;
			}
			else
				return DataType.OTHER_OBJECT;
		}
	}

	public static class GraphoSerializer 
    {
        /// <summary>
        /// Maps the ID byte stored with each grapho-serializable payload back to the type that Read
        /// instantiates. A null result tells Read to skip the data, and an ID with no case throws.
        /// </summary>
        public static Type GetSerializableType(GraphoSerializableID id)
        {
            switch(id)
            {
                case GraphoSerializableID.PlayerInventory :
                    return typeof(PlayerInventory);
                case GraphoSerializableID.ShopInventoryProgress :
                    // Read logs and returns null for data stored under this ID instead of building
                    // an object.
                    return null;//obsolete over with
                case GraphoSerializableID.Player :
                    return typeof(player.Player);
                case GraphoSerializableID.PlayerProgress :
                    return typeof(player.PlayerProgress);
                case GraphoSerializableID.PlayedLevels:
                    return typeof(Analysis.PlayedLevels);
                case GraphoSerializableID.AnalysisData:
                    return typeof(Analysis.AnalysisData);
                case GraphoSerializableID.AvatarSettings :
                    return typeof(avatar.PlayerAvatarSettings);
                case GraphoSerializableID.StickerBook:
                    return typeof(StickerBook);
                case GraphoSerializableID.PlayerGroup :
                    return typeof(player.PlayerGroup);
                case GraphoSerializableID.PlayerProgressOverview :
                    return typeof(player.ProgressOverview);
                case GraphoSerializableID.PlayerAlerts :
                    return typeof(player.alerts.PlayerAlerts);
                case GraphoSerializableID.AdventureState:
                    return typeof(adventuremap.serialization.AdventureState);
            }
            throw new NotImplementedException(id + " not implemented");
        }

		/// <summary>
		/// The tag comes from the runtime type, so Deserialize&lt;T&gt; needs a T the stored value
		/// can be cast to. For example, a stored int comes back as a boxed int, and asking for long
		/// throws InvalidCastException.
		/// </summary>
		public static byte[] Serialize(object o)
		{
            DataType datatype = o.GetDataType();
			return Serialize(datatype, o);
		}

		//get serialized
		private static byte[] Serialize(DataType dataType, object val)
        {
            // The output is one tag byte and then the payload. Elements inside lists and
            // dictionaries don't repeat this per-element tag.
            using(MemoryStream ms = new MemoryStream()) 
            {
                using(BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write((byte)dataType);
                    Write(writer, dataType, val);
                }
                // MemoryStream.ToArray still works after the writer's disposal closes the stream,
                // which is why it can come after the inner using block.
                return ms.ToArray(); 
            }
        }

        /// <summary>
        /// Read returns null for empty payloads and skipped types, and these become default(T):
        /// null for reference types, 0 for an int.
        /// </summary>
        public static T Deserialize<T>(byte[] data)
        {
            using(MemoryStream ms = new MemoryStream(data, 0, data.Length))
            {
                using(BinaryReader reader = new BinaryReader(ms))
                {
                    DataType dataType = (DataType)reader.ReadByte();
                    object val = Read(reader, dataType);
                    if (val == null)
                        return default(T);
                    else
                        return (T)val;
                }
            }
        }

		/// <summary>
		/// The layout is an Int32 count, one tag byte taken from the first element, then each
		/// element's payload written with that tag. A null or empty list returns null, which the
		/// callers store as a zero length.
		/// </summary>
		private static byte[] SerializeList(IList list)
		{
			if (list == null || list.Count <= 0)
				return null;

            using(MemoryStream stream = new MemoryStream())
            {
                using(BinaryWriter writer = new BinaryWriter(stream))
                {
                    //first write count
                    writer.Write(list.Count);
                    
                    DataType type = list[0].GetDataType();
                    writer.Write((byte)type);
                    foreach(var val in list)
                    {
                        var dt = Serialize(val);
                        Write(writer, type, val);
                    }
                    writer.Flush();
                }
                return stream.ToArray();
            }
		}

		/// <summary>
		/// The list's element type comes from the runtime type of the first non-null value read, so
		/// a List&lt;object&gt; holding ints comes back as a List&lt;int&gt;. Null values are
		/// dropped, and an entry whose read throws is logged and skipped. The result is null when
		/// nothing non-null was read.
		/// </summary>
		private static IList DeserializeList(byte[] bytes)
		{
			IList list = null;
			using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
            {
                using(BinaryReader reader = new BinaryReader(ms))
                {
                    //first is number of items
                    int count = reader.ReadInt32();
                    DataType type = (DataType)reader.ReadByte();
                    for(int i = 0; i < count; ++i)
                    {
                        try
                        {
                            object val = Read(reader, type);
                            if (val != null)
                            {
                                if (list == null)
                                {
                                    // Builds List<T> for the element type by reflection, because
                                    // the type is only known once the first value has been read.
                                    Type listType = typeof(System.Collections.Generic.List<>);
                                    Type[] typeArgs = { val.GetType() };
                                    Type constructedType = listType.MakeGenericType(typeArgs);
                                    list = Activator.CreateInstance(constructedType) as IList;
                                }
                                list.Add(val);
                            }
                        }
                        catch(Exception ex)
                        {
                            UnityEngine.Debug.LogException(ex);
                        }
                    }
                }
            }
			return list;
		}

		/// <summary>
		/// The layout is an Int32 count, a key tag and a value tag taken from the first pair the
		/// enumerator yields, then each key and value payload. A null or empty dictionary returns
		/// null.
		/// </summary>
		private static byte[] SerializeDictionary(IDictionary dict)
		{
			if (dict == null || dict.Count <= 0)
				return null;

            using(MemoryStream stream = new MemoryStream())
            {
                using(BinaryWriter writer = new BinaryWriter(stream))
                {
                    //first write count
                    writer.Write(dict.Count);
                    
                    var enumerator = dict.Keys.GetEnumerator();
                    // Count was checked to be at least 1 above, so MoveNext lands on an entry
                    // before Current is read.
                    enumerator.MoveNext();
                    object keySample = enumerator.Current;
                    object valueSample = dict[keySample];

					DataType keyType = keySample.GetDataType();
					DataType valType = valueSample.GetDataType();

                    writer.Write((byte)keyType);
                    writer.Write((byte)valType);
                                    
                    foreach(var key in dict.Keys)
                    {
                        var val = dict[key];
                        Write(writer, keyType, key);
                        Write(writer, valType, val);
                    }

                    writer.Flush();
                }
                return stream.ToArray();
            }
		}

		/// <summary>
		/// A pair with a null key or a null value is dropped. The Dictionary&lt;K,V&gt; type comes
		/// from the first pair kept.
		/// </summary>
		private static IDictionary DeserializeDictionary(byte[] bytes)
		{
			IDictionary dict = null;
			using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
            {
                using(BinaryReader reader = new BinaryReader(ms))
                {
                    //first is number of items
                    int count = reader.ReadInt32();

                    DataType keyType = (DataType)reader.ReadByte();
                    DataType valType = (DataType)reader.ReadByte();

                    for(int i = 0; i < count; ++i)
                    {
                        try
                        {
                            object key = Read(reader, keyType);
                            object val = Read(reader, valType);
                            if (key != null && val != null)
                            {
                                if (dict == null)
                                {
                                    Type dictionaryType = typeof(System.Collections.Generic.Dictionary<,>);
                                    Type[] typeArgs = { key.GetType(), val.GetType() };
                                    Type constructedType = dictionaryType.MakeGenericType(typeArgs);
                                    dict = Activator.CreateInstance(constructedType) as IDictionary;
                                }
                                // The indexer is used instead of Add, so a repeated key overwrites
                                // the earlier value instead of throwing.
                                dict[key] = val;
                            }
                        }
                        catch(Exception ex)
                        {
                            UnityEngine.Debug.LogException(ex);
                        }
                    }
                }
            }
			return dict;
		}

		/// <summary>
		/// Reads an Int32 byte length and then the blob. A length of 0 returns defaultValue, which
		/// is null when called from Read, so an empty list comes back as null.
		/// </summary>
		public static IList ReadList(BinaryReader reader, IList defaultValue = null)
		{
			int bytesCount = reader.ReadInt32();
			if (bytesCount > 0)
			{
				byte[] bytes = reader.ReadBytes(bytesCount);
				return DeserializeList(bytes);
			}
			else
				return defaultValue;
		}

		/// <summary>
		/// Same framing as ReadList, with the blob parsed by DeserializeDictionary.
		/// </summary>
		public static IDictionary ReadDictionary(BinaryReader reader, IDictionary defaultValue = null)
		{
			int bytesCount = reader.ReadInt32();
			if (bytesCount > 0) 
            {
				byte[] bytes = reader.ReadBytes(bytesCount);
				return DeserializeDictionary(bytes);
			}
			else
				return defaultValue;
		}

		/// <summary>
		/// Writes the blob's byte length and then the blob. A null or empty list becomes a single
		/// Int32 zero, matching what ReadList checks for.
		/// </summary>
		public static void WriteList(BinaryWriter writer, IList list)
		{
			int count = 0;
			byte[] bytes = SerializeList(list);
			if (bytes != null && bytes.Length > 0)
				count = bytes.Length;
			writer.Write(count);
			if (count > 0)
				writer.Write(bytes);
		}

		public static void WriteDictionary(BinaryWriter writer, IDictionary dict)
		{
			int count = 0;
			byte[] bytes = SerializeDictionary(dict);
			if (bytes != null && bytes.Length > 0)
				count = bytes.Length;
			writer.Write(count);
			if (count > 0)
				writer.Write(bytes);
		}

		/// <summary>
		/// Read a value from BinaryReader
		/// </summary>
		/// <param name="reader">BinaryReader</param>
		/// <param name="dataType">Expected data type</param>
		/// <returns>Deserialized object</returns>
		public static object Read(BinaryReader reader, DataType dataType)
        {
			object val = null;
			// Each case must consume exactly the bytes its matching Write case produced, because
			// later values are read from wherever this one stops.
			switch (dataType)
			{
                case DataType.RAW_BYTES :
                    {
                        // A zero length leaves val null, so an empty byte array comes back as
                        // null.
                        int rawByteCount = reader.ReadInt32();
					    if (rawByteCount > 0)
					    {
						    byte[] bytes = reader.ReadBytes(rawByteCount);
						    val = bytes;
					    }
                    }
                    break;
				// ++ Base Values ++
				case DataType.BOOL:
					val = reader.ReadBoolean();
					break;
				case DataType.BYTE:
					val = reader.ReadByte();
					break;
				case DataType.FLOAT:
					val = reader.ReadSingle();
					break;
				case DataType.DOUBLE:
					val = reader.ReadDouble();
					break;
				case DataType.INT:
					val = reader.ReadInt32();
					break;
				case DataType.SHORT:
					val = reader.ReadInt16();
					break;
				case DataType.LONG:
					val = reader.ReadInt64();
					break;
				case DataType.STRING:
					val = reader.ReadString();
					break;
				// ++ Collection Types ++
				case DataType.LIST:
					val = ReadList(reader);
					break;
				case DataType.DICTIONARY:
					val = ReadDictionary(reader);
					break;
				// ++ Array Types ++
				case DataType.ARRAY :
					// The array's element type is the first element's runtime type. An empty array
					// comes back as null.
					IList list = ReadList(reader);
                    if (list != null && list.Count > 0)
                    {
					    Type arrayType = list[0].GetType();
					    Array array = Array.CreateInstance(arrayType, list.Count);
					    list.CopyTo(array, 0);
                        val = array;
                    }
					break;

				case DataType.GRAPHO_SERIALIZABLE:
					// The layout is an Int32 payload length, one ID byte, then the payload. The
					// length counts the payload only, not the ID byte.
					int byteCount = reader.ReadInt32();
					if (byteCount > 0)
					{
                        GraphoSerializableID id = (GraphoSerializableID)reader.ReadByte();
						byte[] bytes = reader.ReadBytes(byteCount);

                        Type type = GetSerializableType(id);

                        //[legacy] skip previously-serialized obsolete IGraphoSerializable objects
                        if (type == null) 
                        {
                            UnityEngine.Debug.Log("Read obsolete serialized data, skipping..");
                            // The payload bytes were already consumed above, so the stream stays
                            // aligned for whatever is read next.
                            return null;
                        }

                        var graphoSerializable = (IGraphoSerializable)Activator.CreateInstance(type);
                        graphoSerializable.Deserialize(bytes);
                        val = graphoSerializable;
					}
					break;

					case DataType.PROTOBUF :
                        int pbByteCount = reader.ReadInt32();
                        if (pbByteCount > 0)
                        {
							// The layout is an Int32 payload length, the type name as a string,
							// then the payload. Both are read before the type is resolved, so the
							// stream stays aligned when resolution fails.
							string pbClassName = reader.ReadString();
                            byte[] pbBytes = reader.ReadBytes(pbByteCount);

							var pbDataType = System.Type.GetType(pbClassName);
							if (pbDataType == null)
							{
								UnityEngine.Debug.LogError("Could not load protobuf type " + pbClassName);
								// Leaves the switch with val still null.
								break;
							}

							val = ProtoSerializer.DeserializeProtoObject(pbBytes, pbDataType);
                        }
					break;

                case DataType.CUSTOM :
                    // The layout is an Int32 payload length, one CustomSerializationType byte,
                    // then the payload. GetClass maps that byte to a class, which is built with
                    // Activator.CreateInstance before Deserialize is called on it.
                    int customByteCount = reader.ReadInt32();
					if (customByteCount > 0)
					{
                        var customType = (CustomSerializationType)reader.ReadByte();
						byte[] bytes = reader.ReadBytes(customByteCount);

						Type type = customType.GetClass();
						val = Activator.CreateInstance(type);
						((ICustomSerializable)val).Deserialize(bytes);
					}
                    break;
				case DataType.ENUM:
					// The enum payload length is a single byte, unlike the Int32 lengths
					// elsewhere, to match the byte cast in Write.
					int enumBytesCount = reader.ReadByte();
					if (enumBytesCount > 0)
					{
						byte[] bytes = reader.ReadBytes(enumBytesCount);
						val = DeserializeBinaryFormatter(bytes);
					}
					break;
				case DataType.OTHER_OBJECT:
					int otherBytesCount = reader.ReadInt32();
					if (otherBytesCount > 0)
					{
						byte[] bytes = reader.ReadBytes(otherBytesCount);
						val = DeserializeBinaryFormatter(bytes);
					}
					break;

				default:
					// A tag byte with no case throws, so the read stops there.
					throw new IOException("Unrecognized data type " + dataType);
			}
			return val;
		}

		/// <summary>
		/// Every case casts val, so dataType has to match val's runtime type. Serialize gets it
		/// from GetDataType, and collections use their first element's tag for all entries.
		/// </summary>
		public static void Write(BinaryWriter writer, DataType dataType, object val)
        {
			switch (dataType)
			{
				case DataType.RAW_BYTES :
                {
                    byte[] bytes = val as byte[];
                    // The layout is an Int32 length and then the bytes.
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                break;
				case DataType.BOOL:
					writer.Write((bool)val);
					break;
				case DataType.BYTE:
					writer.Write((byte)val);
					break;
				case DataType.FLOAT:
					writer.Write((float)val);
					break;
				case DataType.DOUBLE:
					writer.Write((double)val);
					break;
				case DataType.INT:
					writer.Write((int)val);
					break;
				case DataType.SHORT:
					writer.Write((short)val);
					break;
				case DataType.LONG:
					writer.Write((long)val);
					break;
				case DataType.STRING:
					writer.Write((string)val);
					break;
				case DataType.GRAPHO_SERIALIZABLE:
                    {
                        var graphoSerializable = (IGraphoSerializable)val;
                        byte[] bytes = graphoSerializable.Serialize(); 
                        int byteCount = 0;
                        if (bytes != null)
                            byteCount = bytes.Length;
                        // The count goes before the ID, so a zero-length payload writes only the
                        // count and Read doesn't expect an ID byte.
                        writer.Write(byteCount);
                        if (byteCount > 0)
                        {
                            GraphoSerializableID ID = graphoSerializable.GetSerializableID();
                            writer.Write((byte)ID);
                            writer.Write(bytes);
                        }
                    }
					break;

                case DataType.PROTOBUF:
                {
						byte[] data = ProtoSerializer.SerializeProtoObject(val);
                        int byteCount = 0;
                        if (data != null)
                            byteCount = data.Length;
                        writer.Write(byteCount);
                        if (byteCount > 0)
                        {
							// The assembly-qualified name lets Type.GetType in Read resolve types
							// from assemblies other than the calling one.
							string className = val.GetType().AssemblyQualifiedName;
                            writer.Write(className);
                            writer.Write(data);
                        }
                    }
                    break;

                case DataType.CUSTOM :
                    {
                        var custom = (ICustomSerializable)val;
                        var bytes = custom.Serialize(); 
                        int byteCount = 0;
                        if (bytes != null)
                            byteCount = bytes.Length;
                        writer.Write(byteCount);
                        if (byteCount > 0)
                        {
                            writer.Write((byte)custom.GetCustomSerializationType());
                            writer.Write(bytes);
                        }
                    }
                    break;
                // Collection blobs are framed by WriteBytes with the same Int32 length prefix that
                // ReadList and ReadDictionary expect.
                case DataType.LIST :
                    WriteBytes(writer, SerializeList(val as IList));
                    break;
                case DataType.DICTIONARY :
                    WriteBytes(writer, SerializeDictionary(val as IDictionary));
                    break;
                // Arrays are written exactly like lists. Only the ARRAY tag tells Read to copy the
                // list into an array.
                case DataType.ARRAY :
                    WriteBytes(writer, SerializeList(val as IList));
                    break;
                case DataType.ENUM :
                    {
						byte[] bytes = SerializeBinaryFormatter(val);
						int byteCount = 0;
						if (bytes != null)
							byteCount = bytes.Length;
						// The length is stored in one byte, which the ReadByte in Read's ENUM case
						// expects.
						writer.Write((byte)byteCount);
						if (byteCount > 0)
						{
							writer.Write(bytes);
						}
                    }
                    break;
                case DataType.OTHER_OBJECT :
                {
					byte[] bytes = SerializeBinaryFormatter(val);
					WriteBytes(writer, bytes);
				}	break;
			}
		}

		/// <summary>
		/// A null or empty blob becomes a single Int32 zero with no bytes after it.
		/// </summary>
		private static void WriteBytes(BinaryWriter writer, byte[] bytes)
		{
			int byteCount = 0;
			if (bytes != null)
				byteCount = bytes.Length;
			writer.Write(byteCount);
			if (byteCount > 0)
			{
				writer.Write(bytes);
			}
		}

		/// <summary>
		/// BinaryFormatter writes type names into its output, and DeserializeBinaryFormatter checks
		/// those names through SavedTypesBinder when reading them back.
		/// </summary>
		private static byte[] SerializeBinaryFormatter(object val)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(ms, val);
				return ms.ToArray();
			}
		}

		private static object DeserializeBinaryFormatter(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				// The binder is set before Deserialize, so every type named in the data is checked
				// while it is being bound.
				formatter.Binder = new SavedTypesBinder();
				return formatter.Deserialize(ms);
			}
		}

		/// <summary>
		/// Binds only the types that the game saves in this form: enums, primitives, strings, the
		/// game's own types, and arrays and generic collections of them. Any other type named in the
		/// data throws, so the data can't make objects of it.
		/// </summary>
		private sealed class SavedTypesBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Type.GetType returns null for a name it can't resolve, and that case throws the
				// same exception as a type that is not allowed.
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !IsSavedType(type))
					throw new System.Runtime.Serialization.SerializationException("Type not allowed in saved data: " + typeName);
				return type;
			}

			private static bool IsSavedType(Type type)
			{
				// Arrays are judged by their element type and generic collections by every type
				// argument. So Dictionary<string,int> passes, while List<System.IO.FileInfo> fails
				// because FileInfo is none of the allowed kinds.
				if (type.IsArray)
					return IsSavedType(type.GetElementType());
				if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
					return Array.TrueForAll(type.GetGenericArguments(), IsSavedType);
				// The game's own types are those in the same assembly as GraphoSerializer.
				return type.IsEnum || type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(GraphoSerializer).Assembly;
			}
		}

        public static void SerializeToBinaryFileAuto(object obj, FileInfo file)
        {
            // Uses FileOperations.DefaultFileFlags when the caller gives no flags.
            SerializeToBinaryFileAuto(obj, file, FileOperations.DefaultFileFlags);
        }

        public static void SerializeToBinaryFileAuto(object obj, FileInfo file, FileFlags flags)
        {
            // The whole tagged buffer is built in memory first and then handed to FileOperations
            // in one call.
            byte[] data = Serialize(obj);
            FileOperations.WriteBinaryFileAuto(data, file, flags);
        }

        public static T DeserializeBinaryFileAuto<T>(FileInfo file)
        {
            // Reads the file's whole contents, which must start with the tag byte that Serialize
            // writes.
            byte[] data = FileOperations.ReadBinaryFileBytesAuto(file);
            return Deserialize<T>(data);
        }
	}
}
