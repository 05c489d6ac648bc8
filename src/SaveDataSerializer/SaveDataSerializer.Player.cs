/*
 * Converts player-related save data between objects and the protobuf wire format through
 * protobuf-net's low-level ProtoReader and ProtoWriter. Each Write walks an object's fields in
 * field-number order, and each Read loops over incoming field headers and fills the matching
 * member. Nested messages are framed with StartSubItem/EndSubItem, and the enclosing call hands
 * off to the overload for the nested type. A player progress record therefore writes and reads its
 * progress data entries and played-levels block through those overloads. Every Read creates its
 * target on demand, so a null object passed in still yields a populated or empty instance.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Player;
using ProtoBuf.Meta;
using ProtoBuf;


#pragma warning disable 1591, 0612
#pragma warning disable 618
namespace SaveDataSerializer {
public sealed partial class SaveDataSerializer : TypeModel
{
		#region Read ProtoAvatarSettings
		/// <summary>
		/// Fills or creates a ProtoAvatarSettings from the current message, which ends when
		/// ReadFieldHeader returns 0 at the end of the stream or sub-item. If an instance is passed
		/// in, values read here overwrite its scalar fields and are appended to its list.
		/// </summary>
		private static ProtoAvatarSettings Read(ProtoAvatarSettings obj, ProtoReader source)
		{
			int num;
			while ((num = source.ReadFieldHeader()) > 0)
			{
				switch (num)
				{
				case 1:
					// The object is created only when the first field arrives and is registered
					// with NoteObject so the reader can track it. Every case repeats this check
					// because any field number may come first.
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.playerID = source.ReadInt64();
					continue;
				case 2:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.gender = source.ReadByte();
					continue;
				case 3:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.hairColorPrefabID = source.ReadInt32();
					continue;
				case 4:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.skinColor = source.ReadInt32();
					continue;
				case 5:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.clothesColorPrefabID = source.ReadInt32();
					continue;
				case 6:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.pantsColorPrefabID = source.ReadInt32();
					continue;
				case 7:
				{
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					// Incoming items are appended to an existing equippedItems list rather than
					// replacing it, so reading into a pre-filled object merges the two. A new list
					// is created only when the member was null.
					List<int> list = obj.equippedItems;
					List<int> list2 = list;
					if (list == null)
					{
						list2 = new List<int>();
					}
					// Field 7 can arrive in either of two encodings. Unpacked, it is one varint
					// per header: [3, 7] is tag 56, 3, tag 56, 7, and TryReadFieldHeader keeps
					// consuming headers with the same field number. Packed, the header has wire
					// type String: [3, 7] is tag 58, length 2, bytes 3 and 7, and all values are
					// read inside one sub-item.
					if (source.WireType != WireType.String)
					{
						int fieldNumber = source.FieldNumber;
						do
						{
							list2.Add(source.ReadInt32());
						}
						while (source.TryReadFieldHeader(fieldNumber));
					}
					else
					{
						// HasSubValue keeps returning true until the packed block's declared
						// length has been consumed, and EndSubItem then restores the outer
						// message's position.
						SubItemToken token = ProtoReader.StartSubItem(source);
						while (ProtoReader.HasSubValue(WireType.Variant, source))
						{
							list2.Add(source.ReadInt32());
						}
						ProtoReader.EndSubItem(token, source);
					}
					// The member is assigned only when a new list was created, because items were
					// added in place when a list already existed.
					if (list2 != null && list2 != list)
					{
						obj.equippedItems = list2;
					}
					continue;
				}
				case 8:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.eyeColorPrefabID = source.ReadInt32();
					continue;
				case 9:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.newAvatarHeadModel = source.ReadByte();
					continue;
				case 10:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.newAvatarEarModel = source.ReadByte();
					continue;
				case 11:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.newAvatarBrowModel = source.ReadByte();
					continue;
				case 12:
					if (obj == null)
					{
						obj = new ProtoAvatarSettings();
						ProtoReader.NoteObject(obj, source);
					}
					obj.newAvatarSkinColorPrefabID = source.ReadInt32();
					continue;
				}
				// Field numbers with no case here are skipped with SkipField, so data carrying
				// unrecognised fields still loads. An object is still created first so that the
				// method never returns null.
				if (obj == null)
				{
					obj = new ProtoAvatarSettings();
					ProtoReader.NoteObject(obj, source);
				}
				source.SkipField();
			}
			// When the message has no fields at all, the loop never runs and a default instance is
			// returned.
			if (obj == null)
			{
				obj = new ProtoAvatarSettings();
				ProtoReader.NoteObject(obj, source);
			}
			return obj;
		}
		#endregion
		#region Write ProtoPlayer
		/// <summary>
		/// Serialises a ProtoPlayer field by field. playerID and gender are written
		/// unconditionally, while every other member is written only when it differs from its
		/// default of 0, null or false.
		/// </summary>
		private static void Write(ProtoPlayer obj, ProtoWriter dest)
		{
			// Only the exact ProtoPlayer type is accepted, and a derived instance causes
			// ThrowUnexpectedSubtype to throw before anything is written.
			if (obj.GetType() != typeof(ProtoPlayer))
			{
				TypeModel.ThrowUnexpectedSubtype(typeof(ProtoPlayer), obj.GetType());
			}
			long num = obj.playerID;
			// Field 1 with wire type Variant produces the tag byte (1 << 3) | 0 = 8, followed by
			// the varint-encoded value.
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt64(num, dest);
			string text = obj.playerName;
			if (text != null)
			{
				ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
				ProtoWriter.WriteString(text, dest);
			}
			byte b = obj.gender;
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
			ProtoWriter.WriteByte(b, dest);
			int num2 = obj.birthYear;
			// A zero birthYear is left out entirely. The reader then never sets the member, so it
			// keeps whatever value the target object already had, which is 0 on a fresh object.
			if (num2 != 0)
			{
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
				ProtoWriter.WriteInt32(num2, dest);
			}
			string text2 = obj.firstName;
			if (text2 != null)
			{
				ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
				ProtoWriter.WriteString(text2, dest);
			}
			string text3 = obj.surName;
			if (text3 != null)
			{
				ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
				ProtoWriter.WriteString(text3, dest);
			}
			string text4 = obj.birthPlace;
			if (text4 != null)
			{
				ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
				ProtoWriter.WriteString(text4, dest);
			}
			long num3 = obj.birthDate;
			if (num3 != 0)
			{
				ProtoWriter.WriteFieldHeader(8, WireType.Variant, dest);
				ProtoWriter.WriteInt64(num3, dest);
			}
			bool flag = obj.excludeFromAnalysis;
			// Booleans are written only when true, so false is represented by the absence of field
			// 9.
			if (flag)
			{
				ProtoWriter.WriteFieldHeader(9, WireType.Variant, dest);
				ProtoWriter.WriteBoolean(flag, dest);
			}
			long num4 = obj.timeStamp;
			if (num4 != 0)
			{
				ProtoWriter.WriteFieldHeader(10, WireType.Variant, dest);
				ProtoWriter.WriteInt64(num4, dest);
			}
			long num5 = obj.graphoPoints;
			if (num5 != 0)
			{
				ProtoWriter.WriteFieldHeader(11, WireType.Variant, dest);
				ProtoWriter.WriteInt64(num5, dest);
			}
			string text5 = obj.additionalText;
			if (text5 != null)
			{
				ProtoWriter.WriteFieldHeader(12, WireType.String, dest);
				ProtoWriter.WriteString(text5, dest);
			}
			long num6 = obj.created;
			if (num6 != 0)
			{
				ProtoWriter.WriteFieldHeader(13, WireType.Variant, dest);
				ProtoWriter.WriteInt64(num6, dest);
			}
			long num7 = obj.localPlayerID;
			if (num7 != 0)
			{
				ProtoWriter.WriteFieldHeader(14, WireType.Variant, dest);
				ProtoWriter.WriteInt64(num7, dest);
			}
			string text6 = obj.passCode;
			if (text6 != null)
			{
				ProtoWriter.WriteFieldHeader(15, WireType.String, dest);
				ProtoWriter.WriteString(text6, dest);
			}
			bool flag2 = obj.isShared;
			if (flag2)
			{
				ProtoWriter.WriteFieldHeader(16, WireType.Variant, dest);
				ProtoWriter.WriteBoolean(flag2, dest);
			}
		}
		#endregion
		#region Read ProtoPlayer
		/// <summary>
		/// Reads ProtoPlayer fields 1 to 16 into obj, creating it when null. The cases mirror the
		/// numbering that Write(ProtoPlayer) emits.
		/// </summary>
		private static ProtoPlayer Read(ProtoPlayer obj, ProtoReader source)
		{
			int num;
			while ((num = source.ReadFieldHeader()) > 0)
			{
				switch (num)
				{
				case 1:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.playerID = source.ReadInt64();
					continue;
				case 2:
				{
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					// A string member is assigned only when ReadString returns non-null, so an
					// existing value is not cleared by a null result.
					string text = source.ReadString();
					if (text != null)
					{
						obj.playerName = text;
					}
					continue;
				}
				case 3:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.gender = source.ReadByte();
					continue;
				case 4:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.birthYear = source.ReadInt32();
					continue;
				case 5:
				{
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					string text = source.ReadString();
					if (text != null)
					{
						obj.firstName = text;
					}
					continue;
				}
				case 6:
				{
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					string text = source.ReadString();
					if (text != null)
					{
						obj.surName = text;
					}
					continue;
				}
				case 7:
				{
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					string text = source.ReadString();
					if (text != null)
					{
						obj.birthPlace = text;
					}
					continue;
				}
				case 8:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.birthDate = source.ReadInt64();
					continue;
				case 9:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.excludeFromAnalysis = source.ReadBoolean();
					continue;
				case 10:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.timeStamp = source.ReadInt64();
					continue;
				case 11:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.graphoPoints = source.ReadInt64();
					continue;
				case 12:
				{
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					string text = source.ReadString();
					if (text != null)
					{
						obj.additionalText = text;
					}
					continue;
				}
				case 13:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.created = source.ReadInt64();
					continue;
				case 14:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.localPlayerID = source.ReadInt64();
					continue;
				case 15:
				{
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					string text = source.ReadString();
					if (text != null)
					{
						obj.passCode = text;
					}
					continue;
				}
				case 16:
					if (obj == null)
					{
						obj = new ProtoPlayer();
						ProtoReader.NoteObject(obj, source);
					}
					obj.isShared = source.ReadBoolean();
					continue;
				}
				if (obj == null)
				{
					obj = new ProtoPlayer();
					ProtoReader.NoteObject(obj, source);
				}
				source.SkipField();
			}
			if (obj == null)
			{
				obj = new ProtoPlayer();
				ProtoReader.NoteObject(obj, source);
			}
			return obj;
		}
		#endregion
		#region Write ProtoPlayerProgress
		/// <summary>
		/// Serialises a ProtoPlayerProgress. playerID, coinCount and timeStamp are always written,
		/// progressData and playedLevels are written as nested messages when non-null, and
		/// graphoPoints is written only when non-zero.
		/// </summary>
		private static void Write(ProtoPlayerProgress obj, ProtoWriter dest)
		{
			if (obj.GetType() != typeof(ProtoPlayerProgress))
			{
				TypeModel.ThrowUnexpectedSubtype(typeof(ProtoPlayerProgress), obj.GetType());
			}
			long num = obj.playerID;
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt64(num, dest);
			int num2 = obj.coinCount;
			ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
			ProtoWriter.WriteInt32(num2, dest);
			long num3 = obj.timeStamp;
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
			ProtoWriter.WriteInt64(num3, dest);
			// A null list writes nothing, and an empty list also writes nothing because the loop
			// body never runs. A reader cannot tell these two cases apart.
			List<ProtoPlayerProgressData> list = obj.progressData;
			if (list != null)
			{
				List<ProtoPlayerProgressData>.Enumerator enumerator = list.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						ProtoPlayerProgressData current = enumerator.Current;
						// Each entry gets its own field-4 header with wire type String, producing
						// tag (4 << 3) | 2 = 34. Entries are therefore written unpacked and
						// repeated.
						ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
						// StartSubItem and EndSubItem bracket the nested Write so that the entry's
						// bytes are emitted as one length-delimited block under that header.
						SubItemToken token = ProtoWriter.StartSubItem(current, dest);
						Write(current, dest);
						ProtoWriter.EndSubItem(token, dest);
					}
				}
				finally
				{
					enumerator.Dispose();
				}
			}
			ProtoPlayedLevels protoPlayedLevels = obj.playedLevels;
			if (protoPlayedLevels != null)
			{
				ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
				SubItemToken token2 = ProtoWriter.StartSubItem(protoPlayedLevels, dest);
				Write(protoPlayedLevels, dest);
				ProtoWriter.EndSubItem(token2, dest);
			}
			long num4 = obj.graphoPoints;
			if (num4 != 0)
			{
				ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
				ProtoWriter.WriteInt64(num4, dest);
			}
		}
		#endregion
		#region Read ProtoPlayerProgress
		/// <summary>
		/// Reads a ProtoPlayerProgress, merging repeated progressData entries into any existing
		/// list and reading playedLevels into any existing instance.
		/// </summary>
		private static ProtoPlayerProgress Read(ProtoPlayerProgress obj, ProtoReader source)
		{
			int num;
			while ((num = source.ReadFieldHeader()) > 0)
			{
				switch (num)
				{
				case 1:
					if (obj == null)
					{
						obj = new ProtoPlayerProgress();
						ProtoReader.NoteObject(obj, source);
					}
					obj.playerID = source.ReadInt64();
					continue;
				case 2:
					if (obj == null)
					{
						obj = new ProtoPlayerProgress();
						ProtoReader.NoteObject(obj, source);
					}
					obj.coinCount = source.ReadInt32();
					continue;
				case 3:
					if (obj == null)
					{
						obj = new ProtoPlayerProgress();
						ProtoReader.NoteObject(obj, source);
					}
					obj.timeStamp = source.ReadInt64();
					continue;
				case 4:
				{
					if (obj == null)
					{
						obj = new ProtoPlayerProgress();
						ProtoReader.NoteObject(obj, source);
					}
					List<ProtoPlayerProgressData> list = obj.progressData;
					List<ProtoPlayerProgressData> list2 = list;
					if (list == null)
					{
						list2 = new List<ProtoPlayerProgressData>();
					}
					// Only the repeated length-delimited form is handled. TryReadFieldHeader keeps
					// consuming consecutive field-4 headers, so adjacent entries are read in one
					// pass and later non-adjacent ones enter this case again.
					int fieldNumber = source.FieldNumber;
					do
					{
						List<ProtoPlayerProgressData> list4 = list2;
						SubItemToken token = ProtoReader.StartSubItem(source);
						// Each entry is read into a fresh object because null is passed in, and
						// the call is bounded by the sub-item so that its loop stops at the
						// entry's length.
						ProtoPlayerProgressData item = Read((ProtoPlayerProgressData)null, source);
						ProtoReader.EndSubItem(token, source);
						list4.Add(item);
					}
					while (source.TryReadFieldHeader(fieldNumber));
					if (list2 != null && list2 != list)
					{
						obj.progressData = list2;
					}
					continue;
				}
				case 5:
				{
					if (obj == null)
					{
						obj = new ProtoPlayerProgress();
						ProtoReader.NoteObject(obj, source);
					}
					SubItemToken token2 = ProtoReader.StartSubItem(source);
					// The current playedLevels is passed in, so a repeated field 5 merges into the
					// object already read instead of replacing it.
					ProtoPlayedLevels protoPlayedLevels = Read(obj.playedLevels, source);
					ProtoReader.EndSubItem(token2, source);
					if (protoPlayedLevels != null)
					{
						obj.playedLevels = protoPlayedLevels;
					}
					continue;
				}
				case 6:
					if (obj == null)
					{
						obj = new ProtoPlayerProgress();
						ProtoReader.NoteObject(obj, source);
					}
					obj.graphoPoints = source.ReadInt64();
					continue;
				}
				if (obj == null)
				{
					obj = new ProtoPlayerProgress();
					ProtoReader.NoteObject(obj, source);
				}
				source.SkipField();
			}
			if (obj == null)
			{
				obj = new ProtoPlayerProgress();
				ProtoReader.NoteObject(obj, source);
			}
			return obj;
		}
		#endregion
		#region Write ProtoPlayerProgressData
		/// <summary>
		/// Writes a single progress entry. progressID and dataType are always emitted, and the byte
		/// payload is emitted only when the array is non-null.
		/// </summary>
		private static void Write(ProtoPlayerProgressData obj, ProtoWriter dest)
		{
			if (obj.GetType() != typeof(ProtoPlayerProgressData))
			{
				TypeModel.ThrowUnexpectedSubtype(typeof(ProtoPlayerProgressData), obj.GetType());
			}
			ushort num = obj.progressID;
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			// progressID is a ushort written as a varint. For example, 300 is encoded as the two
			// bytes 0xAC 0x02.
			ProtoWriter.WriteUInt16(num, dest);
			byte b = obj.dataType;
			ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
			ProtoWriter.WriteByte(b, dest);
			byte[] array = obj.bytes;
			if (array != null)
			{
				ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
				ProtoWriter.WriteBytes(array, dest);
			}
		}
		#endregion
		#region Read ProtoPlayerProgressData
		/// <summary>
		/// Reads one progress entry, usually inside the sub-item opened by
		/// Read(ProtoPlayerProgress).
		/// </summary>
		private static ProtoPlayerProgressData Read(ProtoPlayerProgressData obj, ProtoReader source)
		{
			int num;
			while ((num = source.ReadFieldHeader()) > 0)
			{
				switch (num)
				{
				case 1:
					if (obj == null)
					{
						obj = new ProtoPlayerProgressData();
						ProtoReader.NoteObject(obj, source);
					}
					obj.progressID = source.ReadUInt16();
					continue;
				case 2:
					if (obj == null)
					{
						obj = new ProtoPlayerProgressData();
						ProtoReader.NoteObject(obj, source);
					}
					obj.dataType = source.ReadByte();
					continue;
				case 3:
				{
					if (obj == null)
					{
						obj = new ProtoPlayerProgressData();
						ProtoReader.NoteObject(obj, source);
					}
					// The current array is passed to AppendBytes, so if field 3 occurs more than
					// once its later bytes are added to those already read.
					byte[] array = ProtoReader.AppendBytes(obj.bytes, source);
					if (array != null)
					{
						obj.bytes = array;
					}
					continue;
				}
				}
				if (obj == null)
				{
					obj = new ProtoPlayerProgressData();
					ProtoReader.NoteObject(obj, source);
				}
				source.SkipField();
			}
			if (obj == null)
			{
				obj = new ProtoPlayerProgressData();
				ProtoReader.NoteObject(obj, source);
			}
			return obj;
		}
		#endregion

		#region Write ProtoPlayerProgressSummary
		/// <summary>
		/// Writes the summary's only member, totalPlayTime, as field 1, always including it even
		/// when it is 0.
		/// </summary>
		private static void Write(ProtoPlayerProgressSummary obj, ProtoWriter dest)
		{
			if (obj.GetType() != typeof(ProtoPlayerProgressSummary))
			{
				TypeModel.ThrowUnexpectedSubtype(typeof(ProtoPlayerProgressSummary), obj.GetType());
			}
			long num = obj.totalPlayTime;
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt64(num, dest);
		}
		#endregion
		#region Read ProtoPlayerProgressSummary
		/// <summary>
		/// Reads the summary. Any field other than 1 is skipped, and an empty message yields a new
		/// instance with totalPlayTime left at its default.
		/// </summary>
		private static ProtoPlayerProgressSummary Read(ProtoPlayerProgressSummary obj, ProtoReader source)
		{
			int num;
			while ((num = source.ReadFieldHeader()) > 0)
			{
				switch (num)
				{
				case 1:
					if (obj == null)
					{
						obj = new ProtoPlayerProgressSummary();
						ProtoReader.NoteObject(obj, source);
					}
					obj.totalPlayTime = source.ReadInt64();
					continue;
				}
				if (obj == null)
				{
					obj = new ProtoPlayerProgressSummary();
					ProtoReader.NoteObject(obj, source);
				}
				source.SkipField();
			}
			if (obj == null)
			{
				obj = new ProtoPlayerProgressSummary();
				ProtoReader.NoteObject(obj, source);
			}
			return obj;
		}
		#endregion
}
#pragma warning restore 1591, 0612
#pragma warning restore 618
}
