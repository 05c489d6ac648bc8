/*
 * Static wrapper around one shared SaveDataSerializer that turns objects into byte arrays and back
 * through memory streams. Serializing rejects a null object, and both deserialize overloads reject
 * null bytes. When the serializer throws during deserialization, the length of the data and the
 * index where any trailing zero bytes begin are logged before the exception is rethrown. The
 * generic overload casts its result to T, while the Type overload returns an object for callers
 * that know the type only at runtime.
 */
using ProtoBuf;
using UnityEngine;
using System;
using System.IO;
using SaveDataSerializer;

namespace QuateVia.ValtaNix.serialization {
    //An interface for protobuf serialization
    public static class ProtoSerializer {
        /// <summary>
        /// A single instance is created once and used by every method here; it is also exposed
        /// through Serializer.
        /// </summary>
        static SaveDataSerializer.SaveDataSerializer _serializer=new SaveDataSerializer.SaveDataSerializer();
        
        public static SaveDataSerializer.SaveDataSerializer Serializer{
            get{
                return _serializer;
            }
        }
     
        public static byte[] SerializeProtoObject<T> (T obj) {
            if (obj == null) {
                throw new System.InvalidOperationException ("Trying to serialize a null object of type " + typeof (T));
            }

            byte[] data;

            using (MemoryStream ms = new MemoryStream ()) {
                _serializer.Serialize (ms, obj);
                data = ms.ToArray ();
            }

            if (data == null) {
                throw new ProtoException ("Failed to serialize " + obj);
            }

            return data;
        }

        public static T DeserializeProtoObject<T> (byte[] bytes) {
            if (bytes == null) {
                throw new ProtoException ("Trying to deserialize null data");
            }

            using (MemoryStream ms = new MemoryStream (bytes,0,bytes.Length)) {
            	
                try {
                    // Passing null as the second argument supplies no existing instance, so a new
                    // one is built from the stream.
                    return (T) _serializer.Deserialize(ms, null, typeof(T));
                } catch (Exception e) {
                	SendByteErrorInfo(bytes);
                    throw e;//rethrow now
                }
            }
        }

        /*
        Deserialize directly by the type given so I don't need to
        cast customized types individually for some reason
        */
        public static System.Object DeserializeProtoObject (byte[] bytes, System.Type type) {
            if (bytes == null) {
                throw new ProtoException ("Trying to deserialize null data");
            }

            using (MemoryStream ms = new MemoryStream (bytes)) {
                try {
                    return _serializer.Deserialize(ms, null, type);
                } catch (Exception e) {
                	SendByteErrorInfo(bytes);
                    throw e;//throw again
                }
            }
        }

        /*
        Log the data length and the index from which
        the data consists of trailing zeroes
        */
        static void SendByteErrorInfo(byte[] bytes){
        	// Stays -1 when the array is empty or its last byte is non-zero. Example: for {5, 0,
        	// 0} the backward scan sets start to 2, then to 1, and stops at the 5, so index 1 is
        	// logged.
        	int start = -1;
        	//check backwards
            for (int i=bytes.Length-1;i>=0;--i) {
                byte value = bytes[i];
                if (value == 0) {
                    start = i;
                } else {
                    break;
                }
            }
            
            UnityEngine.Debug.LogError(String.Format("DeserializeProtoObject failed, data length was {0}, zeroes since index {1}", bytes.Length, start));
        }
    }

}
