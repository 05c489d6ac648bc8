/*
 * Extends BinaryWriter and BinaryReader so that vectors and short, int and char arrays can
 * round-trip through a stream. Each Write method has a Read counterpart, and the reads must come
 * in the same order as the writes. An array is stored as an Int16 count followed by its elements,
 * and a null array is written as a count of zero.
 */
using System.IO;
using UnityEngine;

public static class BinaryWriterExtensions {

	public static void Write (this BinaryWriter writer, Vector3 v) {
		writer.Write (v.x);
		writer.Write (v.y);
		writer.Write (v.z);
	}

	public static Vector3 ReadVector3 (this BinaryReader reader) {
		float x = reader.ReadSingle ();
		float y = reader.ReadSingle ();
		float z = reader.ReadSingle ();

		return new Vector3 (x, y, z);
	}

	/// <summary>
	/// A null array and an empty one both write a count of 0, and both read back as null. The count
	/// is cast to short, so only lengths up to 32767 keep their value.
	/// </summary>
	public static void WriteArr (this BinaryWriter writer, char[] arr) {
		if (arr == null) {
			writer.Write ((short) 0);
		} else {
			writer.Write ((short) arr.Length);
			// BinaryWriter.Write(char[]) encodes the characters with the writer's encoding, so
			// ReadChars returns the same characters only when the reader uses a matching encoding.
			writer.Write (arr);
		}
	}
	
	public static void WriteArr (this BinaryWriter writer, short[] arr) {
		if (arr == null) {
			writer.Write ((short) 0);
		} else {
			writer.Write ((short) arr.Length);
			foreach (var i in arr) {
				writer.Write (i);
			}
		}
	}
	
	public static void WriteArr (this BinaryWriter writer, int[] arr) {
		if (arr == null) {
			writer.Write ((short) 0);
		} else {
			writer.Write ((short) arr.Length);
			foreach (var i in arr) {
				writer.Write (i);
			}
		}
	}

	public static char[] ReadCharArr (this BinaryReader reader) {
		short length = reader.ReadInt16 ();
		// A count of zero or below returns null rather than an empty array.
		if (length > 0)
			return reader.ReadChars (length);
		return null;
	}
	
	public static short[] ReadShortArr (this BinaryReader reader) {
		short length = reader.ReadInt16 ();
		if (length > 0) {
			short[] arr = new short[length];
			for (var i = 0; i < length; i++) {
				arr [i] = reader.ReadInt16 ();
			}
			return arr;
		}
		return null;
	}
	
	
	public static int[] ReadIntArr (this BinaryReader reader) {
		short length = reader.ReadInt16 ();
		if (length > 0) {
			int[] arr = new int[length];
			for (var i = 0; i < length; i++) {
				arr [i] = reader.ReadInt32 ();
			}
				
			return arr;
		}
		return null;
	}

}
