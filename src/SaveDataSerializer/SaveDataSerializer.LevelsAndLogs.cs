/*
 * Converts save-game records to and from the protobuf wire format through protobuf-net's
 * ProtoWriter and ProtoReader. The records are played levels with their results, mini-log archives
 * holding per-level logs and trials, timed avatar scalers and shop progress. Each Write overload
 * emits a fixed field number and wire type per member, and the Read overload for the same type
 * dispatches on those numbers, so the two must change together. Nested messages are framed by
 * StartSubItem/EndSubItem tokens and handed to the overload for their static type: the archive
 * writes each ProtoMiniLog, which writes each ProtoMiniLogTrial. Each Read creates its object
 * lazily, registers it with NoteObject, skips unknown fields and still returns a new object for an
 * empty message.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;
using QuateVia.Protobuf;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.GameObject;
namespace SaveDataSerializer {
public sealed partial class SaveDataSerializer : TypeModel {
    /// <summary>
    /// Reads a ProtoPlayedLevel with field 1 levelName, fields 2 and 3 timesTried and
    /// timesPassedOrSkipped as 16-bit integers, and field 4 as repeated nested
    /// ProtoPlayedLevelResult messages. A non-null instance is filled in place, so members whose
    /// fields are absent from the stream keep their current values.
    /// </summary>
    private static ProtoPlayedLevel Read(ProtoPlayedLevel instance, ProtoReader reader) {
        int field;
        // ReadFieldHeader returns 0 at the end of the message or of the enclosing sub-item, which
        // ends the loop. Fields may arrive in any order, and a repeated scalar field simply
        // overwrites the earlier value.
        while ((field = reader.ReadFieldHeader()) > 0) {
            if (field != 1) {
            } else {
                // The object is created only when a field arrives, and NoteObject registers it
                // with the reader before any member is set. This block is repeated in every branch
                // because any field may be the first one read.
                if ((object)instance == null) {
                    ProtoPlayedLevel created = new ProtoPlayedLevel();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                string value = reader.ReadString();
                // A null string leaves the previous levelName in place rather than clearing it.
                if (value != null) {
                    instance.levelName = value;
                }
                continue;
            }
            short shortValue;
            if (field != 2) {
            } else {
                if ((object)instance == null) {
                    ProtoPlayedLevel created = new ProtoPlayedLevel();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                shortValue = reader.ReadInt16();
                instance.timesTried = shortValue;
                continue;
            }
            if (field != 3) {
            } else {
                if ((object)instance == null) {
                    ProtoPlayedLevel created = new ProtoPlayedLevel();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                shortValue = reader.ReadInt16();
                instance.timesPassedOrSkipped = shortValue;
                continue;
            }
            if (field != 4) {
            } else {
                if ((object)instance == null) {
                    ProtoPlayedLevel created = new ProtoPlayedLevel();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                // Results are appended to any list the instance already holds, so reading into a
                // populated object extends the list instead of replacing it.
                List<ProtoPlayedLevelResult> items = instance.levelResults;
                List<ProtoPlayedLevelResult> existing = items;
                if (items == null) {
                    items = new List<ProtoPlayedLevelResult>();
                }
                // The saved field number lets TryReadFieldHeader consume a run of consecutive
                // field-4 entries in one pass. It returns false at the first header with a
                // different number, which the outer loop then reads. Entries separated by other
                // fields come through this branch again and append to the same list.
                int fieldNumber = reader.FieldNumber;
                do {
                    List<ProtoPlayedLevelResult> destination = items;
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    // Each entry is read into a new object between StartSubItem and EndSubItem,
                    // which limit the reader to that entry's length-delimited bytes. The token
                    // returned here must be passed back to close exactly this sub-item.
                    ProtoPlayedLevelResult item = Read((ProtoPlayedLevelResult)null, reader);
                    ProtoReader.EndSubItem(token, reader);
                    destination.Add(item);
                }
                while (reader.TryReadFieldHeader(fieldNumber));
                // The property is assigned only when the list was created here. When the instance
                // already owned the list, the items were added to it directly.
                existing = (object)existing == (object)items ? null : items;
                if (existing != null) {
                    instance.levelResults = existing;
                }
                continue;
            }
            if ((object)instance == null) {
                ProtoPlayedLevel created = new ProtoPlayedLevel();
                ProtoReader.NoteObject((object)created, reader);
                instance = created;
            }
            // Unknown field numbers are skipped according to their wire type, so data carrying
            // extra fields still loads. The instance is created first so that a message holding
            // only unknown fields still yields an object.
            reader.SkipField();
        }
        // A message with no fields at all, such as an empty nested entry, still returns a new
        // default object rather than null.
        if ((object)instance == null) {
            ProtoPlayedLevel created = new ProtoPlayedLevel();
            ProtoReader.NoteObject((object)created, reader);
            instance = created;
        }
        return instance;
    }

    /// <summary>
    /// Writes all three members even when they are zero: field 1 timeStamp as a 64-bit varint, and
    /// fields 2 and 3, correct and wrong, as 16-bit varints.
    /// </summary>
    private static void Write(ProtoPlayedLevelResult instance, ProtoWriter writer) {
        // Only the exact type is accepted; an instance of a derived type throws through
        // ThrowUnexpectedSubtype, because this layout covers only the declared members.
        if (instance.GetType() != typeof(ProtoPlayedLevelResult)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(ProtoPlayedLevelResult), instance.GetType());
        }
        long timeStamp = instance.timeStamp;
        // A header encodes (field << 3) | wire type. Field 1 with Variant (0) is the single byte
        // 0x08, and field 2 becomes 0x10.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt64(timeStamp, writer);
        short correct = instance.correct;
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt16(correct, writer);
        short wrong = instance.wrong;
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
        ProtoWriter.WriteInt16(wrong, writer);
    }

    /// <summary>
    /// Mirrors the writer above. It accepts fields 1 to 3 in any order and leaves a member at its
    /// current value when that field is absent.
    /// </summary>
    private static ProtoPlayedLevelResult Read(ProtoPlayedLevelResult instance, ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) {
            if (field != 1) {
            } else {
                if ((object)instance == null) {
                    ProtoPlayedLevelResult created = new ProtoPlayedLevelResult();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                long timeStamp = reader.ReadInt64();
                instance.timeStamp = timeStamp;
                continue;
            }
            short shortValue;
            if (field != 2) {
            } else {
                if ((object)instance == null) {
                    ProtoPlayedLevelResult created = new ProtoPlayedLevelResult();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                shortValue = reader.ReadInt16();
                instance.correct = shortValue;
                continue;
            }
            if (field != 3) {
            } else {
                if ((object)instance == null) {
                    ProtoPlayedLevelResult created = new ProtoPlayedLevelResult();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                shortValue = reader.ReadInt16();
                instance.wrong = shortValue;
                continue;
            }
            if ((object)instance == null) {
                ProtoPlayedLevelResult created = new ProtoPlayedLevelResult();
                ProtoReader.NoteObject((object)created, reader);
                instance = created;
            }
            // Any other field number is skipped, so a result message carrying extra fields still
            // yields the three known members.
            reader.SkipField();
        }
        if ((object)instance == null) {
            ProtoPlayedLevelResult created = new ProtoPlayedLevelResult();
            ProtoReader.NoteObject((object)created, reader);
            instance = created;
        }
        return instance;
    }

    /// <summary>
    /// Writes playerID as field 1, then each ProtoMiniLog as a length-delimited field 2. The early
    /// return on a null list ends the message, so any member written after the list would also be
    /// left out whenever the list is null.
    /// </summary>
    private static void Write(ProtoMiniLogArchive instance, ProtoWriter writer) {
        if (instance.GetType() != typeof(ProtoMiniLogArchive)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(ProtoMiniLogArchive), instance.GetType());
        }
        long playerID = instance.playerID;
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        ProtoWriter.WriteInt64(playerID, writer);
        List<ProtoMiniLog> miniLogs = instance.miniLogs;
        if (miniLogs == null) {
            return;
        }
        List<ProtoMiniLog> items = miniLogs;
        // Each element gets its own field-2 header. An empty list writes nothing, so empty and
        // null lists produce the same bytes.
        using (List<ProtoMiniLog>.Enumerator enumerator = items.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                ProtoMiniLog current = enumerator.Current;
                ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                // StartSubItem opens a length-delimited body for this element, the ProtoMiniLog
                // overload writes its fields, and EndSubItem closes it with the matching token.
                // The three calls must stay paired and in this order.
                SubItemToken token = ProtoWriter.StartSubItem(current, writer);
                Write(current, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        }
    }

    /// <summary>
    /// Reads playerID from field 1 and gathers each field-2 sub-message into miniLogs. Other field
    /// numbers are skipped.
    /// </summary>
    private static ProtoMiniLogArchive Read(ProtoMiniLogArchive instance, ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) {
            if (field != 1) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogArchive created = new ProtoMiniLogArchive();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                long playerID = reader.ReadInt64();
                instance.playerID = playerID;
                continue;
            }
            if (field != 2) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogArchive created = new ProtoMiniLogArchive();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                // Entries are appended to an existing miniLogs list, and a new list is assigned
                // only when none existed.
                List<ProtoMiniLog> items = instance.miniLogs;
                List<ProtoMiniLog> existing = items;
                if (items == null) {
                    items = new List<ProtoMiniLog>();
                }
                int fieldNumber = reader.FieldNumber;
                do {
                    List<ProtoMiniLog> destination = items;
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    // Passing null makes the ProtoMiniLog overload create and register a new
                    // object for each entry, so no two list elements share an instance.
                    ProtoMiniLog item = Read((ProtoMiniLog)null, reader);
                    ProtoReader.EndSubItem(token, reader);
                    destination.Add(item);
                }
                while (reader.TryReadFieldHeader(fieldNumber));
                existing = (object)existing == (object)items ? null : items;
                if (existing != null) {
                    instance.miniLogs = existing;
                }
                continue;
            }
            if ((object)instance == null) {
                ProtoMiniLogArchive created = new ProtoMiniLogArchive();
                ProtoReader.NoteObject((object)created, reader);
                instance = created;
            }
            // Skipping by wire type keeps the reader aligned on the next header, even for nested
            // or length-delimited data it does not recognise.
            reader.SkipField();
        }
        if ((object)instance == null) {
            ProtoMiniLogArchive created = new ProtoMiniLogArchive();
            ProtoReader.NoteObject((object)created, reader);
            instance = created;
        }
        return instance;
    }

    /// <summary>
    /// Fields go out in the order 1 levelName, 2 startDate, 3 trials, 4 levelTime. A null name or a
    /// null trials list is omitted, while startDate is always written.
    /// </summary>
    private static void Write(ProtoMiniLog instance, ProtoWriter writer) {
        if (instance.GetType() != typeof(ProtoMiniLog)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(ProtoMiniLog), instance.GetType());
        }
        string levelName = instance.levelName;
        if (levelName == null) {
        } else {
            ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
            ProtoWriter.WriteString(levelName, writer);
        }
        long startDate = instance.startDate;
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt64(startDate, writer);
        List<ProtoMiniLogTrial> trials = instance.trials;
        if (trials == null) {
        } else {
            List<ProtoMiniLogTrial> items = trials;
            using (List<ProtoMiniLogTrial>.Enumerator enumerator = items.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    ProtoMiniLogTrial current = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
                    SubItemToken token = ProtoWriter.StartSubItem(current, writer);
                    Write(current, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
        }
        // levelTime is the only member in this file that is omitted when zero. 0f writes nothing
        // (and so does -0f, which compares equal), while 2.5f writes header 0x25 followed by four
        // little-endian bytes.
        float levelTime = instance.levelTime;
        if (levelTime != 0f) {
            ProtoWriter.WriteFieldHeader(4, WireType.Fixed32, writer);
            ProtoWriter.WriteSingle(levelTime, writer);
        } else {
        }
    }

    /// <summary>
    /// An omitted levelTime is not read at all. So when the saved value was zero and an existing
    /// instance is passed in, that instance keeps its previous levelTime; a new instance keeps
    /// whatever its constructor sets.
    /// </summary>
    private static ProtoMiniLog Read(ProtoMiniLog instance, ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) {
            if (field != 1) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLog created = new ProtoMiniLog();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                string value = reader.ReadString();
                if (value != null) {
                    instance.levelName = value;
                }
                continue;
            }
            if (field != 2) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLog created = new ProtoMiniLog();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                // startDate is read as a 64-bit varint, matching the unconditional field-2 write.
                long startDate = reader.ReadInt64();
                instance.startDate = startDate;
                continue;
            }
            if (field != 3) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLog created = new ProtoMiniLog();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                // Trials are appended to an existing list; a new list is assigned only when the
                // instance had none.
                List<ProtoMiniLogTrial> items = instance.trials;
                List<ProtoMiniLogTrial> existing = items;
                if (items == null) {
                    items = new List<ProtoMiniLogTrial>();
                }
                int fieldNumber = reader.FieldNumber;
                do {
                    List<ProtoMiniLogTrial> destination = items;
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    // Each trial is read into a new object bounded by its own sub-item token.
                    ProtoMiniLogTrial item = Read((ProtoMiniLogTrial)null, reader);
                    ProtoReader.EndSubItem(token, reader);
                    destination.Add(item);
                }
                while (reader.TryReadFieldHeader(fieldNumber));
                existing = (object)existing == (object)items ? null : items;
                if (existing != null) {
                    instance.trials = existing;
                }
                continue;
            }
            if (field != 4) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLog created = new ProtoMiniLog();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                // The value is read as a fixed 4-byte float, matching the Fixed32 header the
                // writer uses.
                float levelTime = reader.ReadSingle();
                instance.levelTime = levelTime;
                continue;
            }
            if ((object)instance == null) {
                ProtoMiniLog created = new ProtoMiniLog();
                ProtoReader.NoteObject((object)created, reader);
                instance = created;
            }
            reader.SkipField();
        }
        if ((object)instance == null) {
            ProtoMiniLog created = new ProtoMiniLog();
            ProtoReader.NoteObject((object)created, reader);
            instance = created;
        }
        return instance;
    }

    /// <summary>
    /// target and answer are written only when non-null. answerWasCorrect and the three times are
    /// always written, so a trial costs at least 17 bytes: 2 for the boolean field and 5 for each
    /// float field.
    /// </summary>
    private static void Write(ProtoMiniLogTrial instance, ProtoWriter writer) {
        if (instance.GetType() != typeof(ProtoMiniLogTrial)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(ProtoMiniLogTrial), instance.GetType());
        }
        string target = instance.target;
        if (target == null) {
        } else {
            ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
            ProtoWriter.WriteString(target, writer);
        }
        string answer = instance.answer;
        if (answer == null) {
        } else {
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            ProtoWriter.WriteString(answer, writer);
        }
        bool answerWasCorrect = instance.answerWasCorrect;
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
        ProtoWriter.WriteBoolean(answerWasCorrect, writer);
        float trialTime = instance.trialTime;
        ProtoWriter.WriteFieldHeader(4, WireType.Fixed32, writer);
        ProtoWriter.WriteSingle(trialTime, writer);
        float trialSelectableTime = instance.trialSelectableTime;
        ProtoWriter.WriteFieldHeader(5, WireType.Fixed32, writer);
        ProtoWriter.WriteSingle(trialSelectableTime, writer);
        float pauseTime = instance.pauseTime;
        ProtoWriter.WriteFieldHeader(6, WireType.Fixed32, writer);
        ProtoWriter.WriteSingle(pauseTime, writer);
    }

    /// <summary>
    /// Reads trial fields 1 to 6 in any order. Null strings do not overwrite, and absent fields
    /// keep the instance's current values.
    /// </summary>
    private static ProtoMiniLogTrial Read(ProtoMiniLogTrial instance, ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) {
            if (field != 1) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogTrial created = new ProtoMiniLogTrial();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                string value = reader.ReadString();
                if (value != null) {
                    instance.target = value;
                }
                continue;
            }
            if (field != 2) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogTrial created = new ProtoMiniLogTrial();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                string answer = reader.ReadString();
                if (answer != null) {
                    instance.answer = answer;
                }
                continue;
            }
            bool answerWasCorrect;
            if (field != 3) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogTrial created = new ProtoMiniLogTrial();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                answerWasCorrect = reader.ReadBoolean();
                instance.answerWasCorrect = answerWasCorrect;
                continue;
            }
            // A single float variable carries the value for fields 4, 5 and 6; each branch stores
            // it into its own member before continuing.
            float floatValue;
            if (field != 4) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogTrial created = new ProtoMiniLogTrial();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                floatValue = reader.ReadSingle();
                instance.trialTime = floatValue;
                continue;
            }
            if (field != 5) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogTrial created = new ProtoMiniLogTrial();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                floatValue = reader.ReadSingle();
                instance.trialSelectableTime = floatValue;
                continue;
            }
            if (field != 6) {
            } else {
                if ((object)instance == null) {
                    ProtoMiniLogTrial created = new ProtoMiniLogTrial();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                floatValue = reader.ReadSingle();
                instance.pauseTime = floatValue;
                continue;
            }
            if ((object)instance == null) {
                ProtoMiniLogTrial created = new ProtoMiniLogTrial();
                ProtoReader.NoteObject((object)created, reader);
                instance = created;
            }
            // Unknown field numbers in a trial are skipped, leaving the known members as read.
            reader.SkipField();
        }
        if ((object)instance == null) {
            ProtoMiniLogTrial created = new ProtoMiniLogTrial();
            ProtoReader.NoteObject((object)created, reader);
            instance = created;
        }
        return instance;
    }

    /// <summary>
    /// startTimeStamp and durationInMinutes go out as Fixed32 floats, and avatarBodyPart as a
    /// varint. targetScaleMul is written as a nested message through the ProtoVector3 overload, and
    /// only when it is non-null.
    /// </summary>
    private static void Write(ProtoTimedAvatarScaler instance, ProtoWriter writer) {
        if (instance.GetType() != typeof(ProtoTimedAvatarScaler)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(ProtoTimedAvatarScaler), instance.GetType());
        }
        float startTimeStamp = instance.startTimeStamp;
        ProtoWriter.WriteFieldHeader(1, WireType.Fixed32, writer);
        ProtoWriter.WriteSingle(startTimeStamp, writer);
        float durationInMinutes = instance.durationInMinutes;
        ProtoWriter.WriteFieldHeader(2, WireType.Fixed32, writer);
        ProtoWriter.WriteSingle(durationInMinutes, writer);
        ProtoVector3 targetScaleMul = instance.targetScaleMul;
        if ((object)targetScaleMul == null) {
        } else {
            ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
            SubItemToken token = ProtoWriter.StartSubItem(targetScaleMul, writer);
            Write(targetScaleMul, writer);
            ProtoWriter.EndSubItem(token, writer);
        }
        // A byte above 127 takes two varint bytes; for example, 200 encodes as 0xC8 0x01.
        byte avatarBodyPart = instance.avatarBodyPart;
        ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
        ProtoWriter.WriteByte(avatarBodyPart, writer);
    }

    /// <summary>
    /// Reads scaler fields 1 to 4. Only field 3 is nested, and it is framed by its own sub-item
    /// token.
    /// </summary>
    private static ProtoTimedAvatarScaler Read(ProtoTimedAvatarScaler instance, ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) {
            // This variable also carries the field-2 value, which is stored into
            // durationInMinutes.
            float startTimeStamp;
            if (field != 1) {
            } else {
                if ((object)instance == null) {
                    ProtoTimedAvatarScaler created = new ProtoTimedAvatarScaler();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                startTimeStamp = reader.ReadSingle();
                instance.startTimeStamp = startTimeStamp;
                continue;
            }
            if (field != 2) {
            } else {
                if ((object)instance == null) {
                    ProtoTimedAvatarScaler created = new ProtoTimedAvatarScaler();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                startTimeStamp = reader.ReadSingle();
                instance.durationInMinutes = startTimeStamp;
                continue;
            }
            if (field != 3) {
            } else {
                if ((object)instance == null) {
                    ProtoTimedAvatarScaler created = new ProtoTimedAvatarScaler();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                // The current targetScaleMul is passed in as the instance to fill, rather than
                // null as the list readers pass. The returned vector is assigned only when it is
                // non-null.
                ProtoVector3 targetScaleMul = instance.targetScaleMul;
                SubItemToken token = ProtoReader.StartSubItem(reader);
                ProtoVector3 protoVector = Read(targetScaleMul, reader);
                ProtoReader.EndSubItem(token, reader);
                ProtoVector3 value = protoVector;
                if ((object)value != null) {
                    instance.targetScaleMul = value;
                }
                continue;
            }
            if (field != 4) {
            } else {
                if ((object)instance == null) {
                    ProtoTimedAvatarScaler created = new ProtoTimedAvatarScaler();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                // The body part is read back as a single byte, the same width the writer emits.
                byte avatarBodyPart = reader.ReadByte();
                instance.avatarBodyPart = avatarBodyPart;
                continue;
            }
            if ((object)instance == null) {
                ProtoTimedAvatarScaler created = new ProtoTimedAvatarScaler();
                ProtoReader.NoteObject((object)created, reader);
                instance = created;
            }
            reader.SkipField();
        }
        if ((object)instance == null) {
            ProtoTimedAvatarScaler created = new ProtoTimedAvatarScaler();
            ProtoReader.NoteObject((object)created, reader);
            instance = created;
        }
        return instance;
    }

    /// <summary>
    /// cardPrefabIDs is written unpacked, with one field-3 Variant header per ID; for example, [5,
    /// 7] becomes 0x18 0x05 0x18 0x07. shopProgress is always written, even when zero.
    /// </summary>
    private static void Write(ProtoShopProgress instance, ProtoWriter writer) {
        if (instance.GetType() != typeof(ProtoShopProgress)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(ProtoShopProgress), instance.GetType());
        }
        string shopName = instance.shopName;
        if (shopName == null) {
        } else {
            ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
            ProtoWriter.WriteString(shopName, writer);
        }
        int shopProgress = instance.shopProgress;
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt32(shopProgress, writer);
        List<int> cardPrefabIDs = instance.cardPrefabIDs;
        if (cardPrefabIDs == null) {
        } else {
            List<int> items = cardPrefabIDs;
            using (List<int>.Enumerator enumerator = items.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    int current = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
                    ProtoWriter.WriteInt32(current, writer);
                }
            }
        }
    }

    /// <summary>
    /// Reads shopName, shopProgress and cardPrefabIDs. The ID list accepts both packed and unpacked
    /// encodings.
    /// </summary>
    private static ProtoShopProgress Read(ProtoShopProgress instance, ProtoReader reader) {
        int field;
        while ((field = reader.ReadFieldHeader()) > 0) {
            if (field != 1) {
            } else {
                if ((object)instance == null) {
                    ProtoShopProgress created = new ProtoShopProgress();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                string value = reader.ReadString();
                if (value != null) {
                    instance.shopName = value;
                }
                continue;
            }
            // This variable is reused in the field-3 branch to hold the field number for the
            // unpacked run.
            int shopProgress;
            if (field != 2) {
            } else {
                if ((object)instance == null) {
                    ProtoShopProgress created = new ProtoShopProgress();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                shopProgress = reader.ReadInt32();
                instance.shopProgress = shopProgress;
                continue;
            }
            if (field != 3) {
            } else {
                if ((object)instance == null) {
                    ProtoShopProgress created = new ProtoShopProgress();
                    ProtoReader.NoteObject((object)created, reader);
                    instance = created;
                }
                List<int> items = instance.cardPrefabIDs;
                List<int> existing = items;
                if (items == null) {
                    items = new List<int>();
                }
                // Field 3 may arrive unpacked, with one Variant header per ID gathered through
                // TryReadFieldHeader, or packed as a single length-delimited (String) block. For
                // example, packed [5, 7] is 0x1A 0x02 0x05 0x07. The writer above produces only
                // the unpacked form.
                if (reader.WireType != WireType.String) {
                    shopProgress = reader.FieldNumber;
                    do {
                        items.Add(reader.ReadInt32());
                    }
                    while (reader.TryReadFieldHeader(shopProgress));
                } else {
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    // HasSubValue reports whether bytes remain inside the packed block, so the
                    // loop reads varints until the block's length is used up. An empty block adds
                    // nothing.
                    while (ProtoReader.HasSubValue(WireType.Variant, reader)) {
                        items.Add(reader.ReadInt32());
                    }
                    ProtoReader.EndSubItem(token, reader);
                }
                // As with the other lists, IDs are appended to an existing list, and the property
                // is set only when a new list was created here.
                existing = (object)existing == (object)items ? null : items;
                if (existing != null) {
                    instance.cardPrefabIDs = existing;
                }
                continue;
            }
            if ((object)instance == null) {
                ProtoShopProgress created = new ProtoShopProgress();
                ProtoReader.NoteObject((object)created, reader);
                instance = created;
            }
            // Other field numbers are skipped, so saved shop data carrying extra fields still
            // loads.
            reader.SkipField();
        }
        if ((object)instance == null) {
            ProtoShopProgress created = new ProtoShopProgress();
            ProtoReader.NoteObject((object)created, reader);
            instance = created;
        }
        return instance;
    }
}
}
