/*
 * Converts four save-data message types to and from the protobuf wire format through overloaded
 * static Write and Read pairs, one pair per type, which call other overloads for nested messages
 * and map entries. Each Write rejects subclasses, then emits fields in ascending field-number
 * order, skipping some numeric fields when they are zero and emitting each dictionary or list
 * entry as its own length-delimited sub-message. Each Read loops over field headers, creates its
 * target lazily, registers it with NoteObject and skips unknown fields. Repeated fields are merged
 * into any collection the target already holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.User;
using ProtoBuf.Meta;

namespace SaveDataSerializer {
public sealed partial class SaveDataSerializer : TypeModel
{
	/// <summary>
	/// Writes only the fields of a ProtoUsersSave: savedUserID as field 1, one field-2 sub-message
	/// per usersOld entry, then one field-3 sub-message per users element. No outer length or end
	/// marker is written here; framing belongs to the caller, just as this method frames each child
	/// with StartSubItem and EndSubItem.
	/// </summary>
	private static void Write(QuateVia.Protobuf.User.ProtoUsersSave obj, global::ProtoBuf.ProtoWriter writer)
	{
		// Only the exact type is accepted. A derived instance throws through
		// ThrowUnexpectedSubtype, because this method writes just the members listed below.
		if (obj.GetType() != typeof(QuateVia.Protobuf.User.ProtoUsersSave))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.User.ProtoUsersSave), obj.GetType());
		}
		long savedUserID = obj.savedUserID;
		// A zero ID is omitted entirely. On read, a missing field 1 leaves savedUserID at whatever
		// the target already holds, which for a new object is its constructor's value.
		if (savedUserID != 0L)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
			global::ProtoBuf.ProtoWriter.WriteInt64(savedUserID, writer);
		}
		Dictionary<long, QuateVia.Protobuf.User.ProtoUser> usersOld = obj.usersOld;
		// A null dictionary writes nothing, and an empty one writes nothing either, so the two
		// cannot be told apart once written.
		if (usersOld != null)
		{
			Dictionary<long, QuateVia.Protobuf.User.ProtoUser> dictionary = usersOld;
			// Each map entry becomes a separate field-2 record in the Dictionary's enumeration
			// order; Read does not depend on that order.
			foreach (KeyValuePair<long, QuateVia.Protobuf.User.ProtoUser> item in dictionary)
			{
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
				// Entries are key/value pair structs, so null is passed to StartSubItem; the list
				// elements below pass the element itself instead.
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
				// Resolves to the Write overload for KeyValuePair<long, ProtoUser>, which writes
				// inside the sub-item just opened.
				Write(item, writer);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
			}
		}
		List<QuateVia.Protobuf.User.ProtoUser> users = obj.users;
		// Field 3 is the last field, so a null list can simply return. Any field added after it
		// would need this early return replaced by an if block, or it would be skipped whenever
		// users is null.
		if (users == null)
		{
			return;
		}
		List<QuateVia.Protobuf.User.ProtoUser> list = users;
		foreach (QuateVia.Protobuf.User.ProtoUser user in list)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
			// EndSubItem must receive the token from this StartSubItem, in nesting order, for the
			// length prefix of field 3 to come out right.
			global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(user, writer);
			Write(user, writer);
			global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
		}
	}

	/// <summary>
	/// Reads fields until ReadFieldHeader returns zero or less, which marks the end of the current
	/// message or sub-item. It returns obj filled in place if one was passed, or a new instance
	/// otherwise.
	/// </summary>
	private static QuateVia.Protobuf.User.ProtoUsersSave Read(QuateVia.Protobuf.User.ProtoUsersSave obj, global::ProtoBuf.ProtoReader reader)
	{
		while (true)
		{
			int field = reader.ReadFieldHeader();
			if (field <= 0)
			{
				break;
			}
			switch (field)
			{
			// Unknown field numbers are skipped, but the object is created first, so a message
			// made only of unknown fields still yields a registered instance.
			default:
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoUsersSave created = new QuateVia.Protobuf.User.ProtoUsersSave();
					// NoteObject registers the new instance with the reader as soon as it exists,
					// before any of its fields are read.
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				reader.SkipField();
				break;
			case 1:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoUsersSave created = new QuateVia.Protobuf.User.ProtoUsersSave();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Read as a varint int64. If field 1 appears more than once, the last value wins.
				long savedUserID = reader.ReadInt64();
				obj.savedUserID = savedUserID;
				break;
			}
			case 2:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoUsersSave created = new QuateVia.Protobuf.User.ProtoUsersSave();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Keeps a reference to the dictionary already on obj so that, afterwards, the
				// property is reassigned only when a new dictionary had to be created here.
				Dictionary<long, QuateVia.Protobuf.User.ProtoUser> dictionary = obj.usersOld;
				Dictionary<long, QuateVia.Protobuf.User.ProtoUser> original = dictionary;
				if (dictionary == null)
				{
					dictionary = new Dictionary<long, QuateVia.Protobuf.User.ProtoUser>();
				}
				// Remembered so that TryReadFieldHeader below consumes further headers only while
				// they carry this same number, 2.
				int fieldNumber = reader.FieldNumber;
				do
				{
					Dictionary<long, QuateVia.Protobuf.User.ProtoUser> target = dictionary;
					KeyValuePair<long, QuateVia.Protobuf.User.ProtoUser> entry = default(KeyValuePair<long, QuateVia.Protobuf.User.ProtoUser>);
					// Each entry is its own length-delimited sub-item. StartSubItem and EndSubItem
					// bound the nested Read so it stops at the end of that entry.
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Starts from default(KeyValuePair), a pair with key 0 and a null ProtoUser.
					// The pair returned by the overload, not entry, is what gets added.
					KeyValuePair<long, QuateVia.Protobuf.User.ProtoUser> item = Read(entry, reader);
					// The Add that follows goes through ICollection<KeyValuePair<,>>.Add, which
					// behaves like Dictionary.Add: a key that repeats in the stream, or one
					// already present on obj, throws ArgumentException instead of overwriting.
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
					((ICollection<KeyValuePair<long, QuateVia.Protobuf.User.ProtoUser>>)target).Add(item);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				Dictionary<long, QuateVia.Protobuf.User.ProtoUser> before = original;
				Dictionary<long, QuateVia.Protobuf.User.ProtoUser> after = dictionary;
				// Example: usersOld is null and the stream holds field 2 twice, then 3, then 2
				// again. The first pass creates a dictionary, adds two entries and assigns it,
				// since before (null) differs from after. The later field-2 pass finds that
				// dictionary on obj and adds to it in place; before == after then yields null, so
				// there is no reassignment. usersOld ends with three entries.
				Dictionary<long, QuateVia.Protobuf.User.ProtoUser> result = ((object)before == after) ? null : dictionary;
				if (result != null)
				{
					obj.usersOld = result;
				}
				break;
			}
			case 3:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoUsersSave created = new QuateVia.Protobuf.User.ProtoUsersSave();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Same merge pattern as field 2: an existing list is appended to, and a new list
				// is assigned only if obj had none.
				List<QuateVia.Protobuf.User.ProtoUser> list = obj.users;
				List<QuateVia.Protobuf.User.ProtoUser> original = list;
				if (list == null)
				{
					list = new List<QuateVia.Protobuf.User.ProtoUser>();
				}
				int fieldNumber = reader.FieldNumber;
				do
				{
					List<QuateVia.Protobuf.User.ProtoUser> target = list;
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Each element is read into a fresh object through a null target, so elements
					// are never merged with items already in the list, and duplicates are kept.
					QuateVia.Protobuf.User.ProtoUser item = Read((QuateVia.Protobuf.User.ProtoUser)null, reader);
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
					target.Add(item);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				List<QuateVia.Protobuf.User.ProtoUser> before = original;
				List<QuateVia.Protobuf.User.ProtoUser> after = list;
				List<QuateVia.Protobuf.User.ProtoUser> result = ((object)before == after) ? null : list;
				if (result != null)
				{
					obj.users = result;
				}
				break;
			}
			}
		}
		// An empty message produces no field headers, so the instance is created here. Read
		// therefore never returns null.
		if (obj == null)
		{
			QuateVia.Protobuf.User.ProtoUsersSave created = new QuateVia.Protobuf.User.ProtoUsersSave();
			global::ProtoBuf.ProtoReader.NoteObject(created, reader);
			obj = created;
		}
		return obj;
	}

	/// <summary>
	/// Writes gameID as field 1 and userID as field 2 unconditionally, so zeros are emitted, unlike
	/// savedUserID above. A negative value takes ten bytes as a varint.
	/// </summary>
	private static void Write(QuateVia.Protobuf.User.ProtoUserAutoLogin obj, global::ProtoBuf.ProtoWriter writer)
	{
		if (obj.GetType() != typeof(QuateVia.Protobuf.User.ProtoUserAutoLogin))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.User.ProtoUserAutoLogin), obj.GetType());
		}
		long gameID = obj.gameID;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
		global::ProtoBuf.ProtoWriter.WriteInt64(gameID, writer);
		long userID = obj.userID;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
		global::ProtoBuf.ProtoWriter.WriteInt64(userID, writer);
	}

	/// <summary>
	/// Mirrors the writer. Fields 1 and 2 become gameID and userID, a repeated field keeps its last
	/// value, and anything else is skipped.
	/// </summary>
	private static QuateVia.Protobuf.User.ProtoUserAutoLogin Read(QuateVia.Protobuf.User.ProtoUserAutoLogin obj, global::ProtoBuf.ProtoReader reader)
	{
		while (true)
		{
			int field = reader.ReadFieldHeader();
			if (field <= 0)
			{
				break;
			}
			switch (field)
			{
			default:
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoUserAutoLogin created = new QuateVia.Protobuf.User.ProtoUserAutoLogin();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				reader.SkipField();
				break;
			case 1:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoUserAutoLogin created = new QuateVia.Protobuf.User.ProtoUserAutoLogin();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long gameID = reader.ReadInt64();
				obj.gameID = gameID;
				break;
			}
			case 2:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoUserAutoLogin created = new QuateVia.Protobuf.User.ProtoUserAutoLogin();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long userID = reader.ReadInt64();
				obj.userID = userID;
				break;
			}
			}
		}
		// A payload with no fields still yields a new instance registered with the reader.
		if (obj == null)
		{
			QuateVia.Protobuf.User.ProtoUserAutoLogin created = new QuateVia.Protobuf.User.ProtoUserAutoLogin();
			global::ProtoBuf.ProtoReader.NoteObject(created, reader);
			obj = created;
		}
		return obj;
	}

	/// <summary>
	/// All three fields are written every time, including zeros. rightsType is an int32 varint, so
	/// a negative value is sign-extended and takes ten bytes.
	/// </summary>
	private static void Write(QuateVia.Protobuf.User.ProtoPlayerGroupRights obj, global::ProtoBuf.ProtoWriter writer)
	{
		if (obj.GetType() != typeof(QuateVia.Protobuf.User.ProtoPlayerGroupRights))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.User.ProtoPlayerGroupRights), obj.GetType());
		}
		long userID = obj.userID;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
		global::ProtoBuf.ProtoWriter.WriteInt64(userID, writer);
		long groupID = obj.groupID;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
		global::ProtoBuf.ProtoWriter.WriteInt64(groupID, writer);
		int rightsType = obj.rightsType;
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
		global::ProtoBuf.ProtoWriter.WriteInt32(rightsType, writer);
	}

	/// <summary>
	/// Reads userID, groupID and rightsType from field numbers 1 to 3. Their order in the stream
	/// does not matter, because each case assigns its member independently.
	/// </summary>
	private static QuateVia.Protobuf.User.ProtoPlayerGroupRights Read(QuateVia.Protobuf.User.ProtoPlayerGroupRights obj, global::ProtoBuf.ProtoReader reader)
	{
		while (true)
		{
			int field = reader.ReadFieldHeader();
			if (field <= 0)
			{
				break;
			}
			switch (field)
			{
			default:
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoPlayerGroupRights created = new QuateVia.Protobuf.User.ProtoPlayerGroupRights();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				reader.SkipField();
				break;
			case 1:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoPlayerGroupRights created = new QuateVia.Protobuf.User.ProtoPlayerGroupRights();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long userID = reader.ReadInt64();
				obj.userID = userID;
				break;
			}
			case 2:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoPlayerGroupRights created = new QuateVia.Protobuf.User.ProtoPlayerGroupRights();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long groupID = reader.ReadInt64();
				obj.groupID = groupID;
				break;
			}
			case 3:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.User.ProtoPlayerGroupRights created = new QuateVia.Protobuf.User.ProtoPlayerGroupRights();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// ReadInt32 reverses the WriteInt32 above, so negative rightsType values
				// round-trip.
				int rightsType = reader.ReadInt32();
				obj.rightsType = rightsType;
				break;
			}
			}
		}
		if (obj == null)
		{
			QuateVia.Protobuf.User.ProtoPlayerGroupRights created = new QuateVia.Protobuf.User.ProtoPlayerGroupRights();
			global::ProtoBuf.ProtoReader.NoteObject(created, reader);
			obj = created;
		}
		return obj;
	}

	/// <summary>
	/// Writes playerID always, three time totals only when they are non-zero, then three
	/// string-keyed maps (fields 5 to 7) and two lists (fields 8 and 9) as one sub-message per
	/// entry, and finally totalTrialSelectableTime as field 10 if non-zero.
	/// </summary>
	private static void Write(QuateVia.Protobuf.Analysis.ProtoAnalysisData obj, global::ProtoBuf.ProtoWriter writer)
	{
		if (obj.GetType() != typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData))
		{
			global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData), obj.GetType());
		}
		long playerID = obj.playerID;
		// Written even when zero, unlike the totals below, so a zero playerID still appears on the
		// wire.
		global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
		global::ProtoBuf.ProtoWriter.WriteInt64(playerID, writer);
		long totalTrialTime = obj.totalTrialTime;
		// Zero totals are omitted. A Read that reuses an existing object keeps that object's
		// previous total when the field is absent.
		if (totalTrialTime != 0L)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
			global::ProtoBuf.ProtoWriter.WriteInt64(totalTrialTime, writer);
		}
		long totalLevelTime = obj.totalLevelTime;
		if (totalLevelTime != 0L)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
			global::ProtoBuf.ProtoWriter.WriteInt64(totalLevelTime, writer);
		}
		long totalGameTime = obj.totalGameTime;
		if (totalGameTime != 0L)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, writer);
			global::ProtoBuf.ProtoWriter.WriteInt64(totalGameTime, writer);
		}
		Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> moduleTimes = obj.moduleTimes;
		if (moduleTimes != null)
		{
			Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> dictionary = moduleTimes;
			foreach (KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> item in dictionary)
			{
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
				// Map entries are string-keyed pairs, framed the same way as the long-keyed map in
				// ProtoUsersSave.
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
				Write(item, writer);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
			}
		}
		Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> itemKnowledge = obj.itemKnowledge;
		if (itemKnowledge != null)
		{
			Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> dictionary = itemKnowledge;
			foreach (KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> item in dictionary)
			{
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, writer);
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
				Write(item, writer);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
			}
		}
		Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> itemDistractorKnowledge = obj.itemDistractorKnowledge;
		if (itemDistractorKnowledge != null)
		{
			Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> dictionary = itemDistractorKnowledge;
			foreach (KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> item in dictionary)
			{
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, writer);
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
				Write(item, writer);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
			}
		}
		List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> dimensionAdaptationStates = obj.dimensionAdaptationStates;
		if (dimensionAdaptationStates != null)
		{
			List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> list = dimensionAdaptationStates;
			foreach (QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState item in list)
			{
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.String, writer);
				// List elements pass themselves to StartSubItem, as users elements do.
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(item, writer);
				Write(item, writer);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
			}
		}
		List<QuateVia.Protobuf.Logging.ProtoMiniLog> miniLogs = obj.miniLogs;
		if (miniLogs != null)
		{
			List<QuateVia.Protobuf.Logging.ProtoMiniLog> list = miniLogs;
			foreach (QuateVia.Protobuf.Logging.ProtoMiniLog item in list)
			{
				global::ProtoBuf.ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.String, writer);
				global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoWriter.StartSubItem(item, writer);
				Write(item, writer);
				global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
			}
		}
		// Written last to keep ascending field order. Read accepts field 10 at any position in the
		// stream.
		long totalTrialSelectableTime = obj.totalTrialSelectableTime;
		if (totalTrialSelectableTime != 0L)
		{
			global::ProtoBuf.ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.Variant, writer);
			global::ProtoBuf.ProtoWriter.WriteInt64(totalTrialSelectableTime, writer);
		}
	}

	/// <summary>
	/// Uses the same loop and lazy-creation pattern as the ProtoUsersSave reader, over ten fields.
	/// Fields 1 to 4 and 10 are int64 scalars, 5 to 7 are string-keyed maps merged entry by entry,
	/// and 8 and 9 are lists appended element by element.
	/// </summary>
	private static QuateVia.Protobuf.Analysis.ProtoAnalysisData Read(QuateVia.Protobuf.Analysis.ProtoAnalysisData obj, global::ProtoBuf.ProtoReader reader)
	{
		while (true)
		{
			int field = reader.ReadFieldHeader();
			if (field <= 0)
			{
				break;
			}
			switch (field)
			{
			default:
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				reader.SkipField();
				break;
			case 1:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long playerID = reader.ReadInt64();
				obj.playerID = playerID;
				break;
			}
			case 2:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long totalTrialTime = reader.ReadInt64();
				obj.totalTrialTime = totalTrialTime;
				break;
			}
			case 3:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long totalLevelTime = reader.ReadInt64();
				obj.totalLevelTime = totalLevelTime;
				break;
			}
			case 4:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				long totalGameTime = reader.ReadInt64();
				obj.totalGameTime = totalGameTime;
				break;
			}
			case 5:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Map merge: entries are added to an existing moduleTimes, and a new dictionary is
				// assigned only when obj had none.
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> dictionary = obj.moduleTimes;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> original = dictionary;
				if (dictionary == null)
				{
					dictionary = new Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime>();
				}
				int fieldNumber = reader.FieldNumber;
				do
				{
					Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> target = dictionary;
					KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> entry = default(KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoModuleTime>);
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> item = Read(entry, reader);
					// The Add after EndSubItem throws ArgumentException if a module key repeats,
					// whether within this run or against entries already on obj. A returned pair
					// with a null key also throws, since Dictionary rejects null keys.
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
					((ICollection<KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoModuleTime>>)target).Add(item);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> before = original;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> after = dictionary;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoModuleTime> result = ((object)before == after) ? null : dictionary;
				if (result != null)
				{
					obj.moduleTimes = result;
				}
				break;
			}
			case 6:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> dictionary = obj.itemKnowledge;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> original = dictionary;
				if (dictionary == null)
				{
					dictionary = new Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>();
				}
				// Consecutive field-6 records are consumed in this one do/while. A field-6 record
				// that appears after another field re-enters this case and appends to the
				// dictionary assigned by the first run.
				int fieldNumber = reader.FieldNumber;
				do
				{
					Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> target = dictionary;
					KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> entry = default(KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>);
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> item = Read(entry, reader);
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
					((ICollection<KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>>)target).Add(item);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> before = original;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> after = dictionary;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge> result = ((object)before == after) ? null : dictionary;
				if (result != null)
				{
					obj.itemKnowledge = result;
				}
				break;
			}
			case 7:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> dictionary = obj.itemDistractorKnowledge;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> original = dictionary;
				if (dictionary == null)
				{
					dictionary = new Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>();
				}
				// Same merge and duplicate-key rules as fields 5 and 6, applied to
				// itemDistractorKnowledge.
				int fieldNumber = reader.FieldNumber;
				do
				{
					Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> target = dictionary;
					KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> entry = default(KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>);
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> item = Read(entry, reader);
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
					((ICollection<KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>>)target).Add(item);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> before = original;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> after = dictionary;
				Dictionary<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> result = ((object)before == after) ? null : dictionary;
				if (result != null)
				{
					obj.itemDistractorKnowledge = result;
				}
				break;
			}
			case 8:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> list = obj.dimensionAdaptationStates;
				List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> original = list;
				if (list == null)
				{
					list = new List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState>();
				}
				int fieldNumber = reader.FieldNumber;
				do
				{
					List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> target = list;
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Each state element is read into a new instance through the null target,
					// never into an existing element.
					QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState item = Read((QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState)null, reader);
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
					target.Add(item);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> before = original;
				List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> after = list;
				List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> result = ((object)before == after) ? null : list;
				if (result != null)
				{
					obj.dimensionAdaptationStates = result;
				}
				break;
			}
			case 9:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				List<QuateVia.Protobuf.Logging.ProtoMiniLog> list = obj.miniLogs;
				List<QuateVia.Protobuf.Logging.ProtoMiniLog> original = list;
				if (list == null)
				{
					list = new List<QuateVia.Protobuf.Logging.ProtoMiniLog>();
				}
				// Here the number is 9, so only consecutive miniLogs records are gathered in this
				// pass.
				int fieldNumber = reader.FieldNumber;
				do
				{
					List<QuateVia.Protobuf.Logging.ProtoMiniLog> target = list;
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					QuateVia.Protobuf.Logging.ProtoMiniLog item = Read((QuateVia.Protobuf.Logging.ProtoMiniLog)null, reader);
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
					target.Add(item);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				List<QuateVia.Protobuf.Logging.ProtoMiniLog> before = original;
				List<QuateVia.Protobuf.Logging.ProtoMiniLog> after = list;
				List<QuateVia.Protobuf.Logging.ProtoMiniLog> result = ((object)before == after) ? null : list;
				if (result != null)
				{
					obj.miniLogs = result;
				}
				break;
			}
			case 10:
			{
				if (obj == null)
				{
					QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
					global::ProtoBuf.ProtoReader.NoteObject(created, reader);
					obj = created;
				}
				// Only the field number selects this case, so field 10 may arrive before or after
				// the repeated fields.
				long totalTrialSelectableTime = reader.ReadInt64();
				obj.totalTrialSelectableTime = totalTrialSelectableTime;
				break;
			}
			}
		}
		// Never returns null: an empty payload still gets a new instance registered with the
		// reader.
		if (obj == null)
		{
			QuateVia.Protobuf.Analysis.ProtoAnalysisData created = new QuateVia.Protobuf.Analysis.ProtoAnalysisData();
			global::ProtoBuf.ProtoReader.NoteObject(created, reader);
			obj = created;
		}
		return obj;
	}
}
}
