/*
 * Converts the analysis log object graph to and from the protobuf wire format through a
 * protobuf-net TypeModel. The graph runs from players to sessions, virtual sessions, levels,
 * trials and trial items, with log events and string parameter maps along the way. GetKeyImpl
 * turns a CLR type into an index in knownTypes, and Serialize and Deserialize send that key to the
 * matching static Write or Read overload. Each Write emits numbered fields and wraps nested
 * messages in sub-items; the readers loop over field headers and append to any list the target
 * already holds. ProtoAnalysisVirtualSession, ProtoAnalysisLevel and ProtoAnalysisTrial are
 * written as subtypes of ProtoAnalysisEventHolder under tags 31, 32 and 33, and the tag must come
 * before the shared base fields on the wire.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Analysis;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed class AnalysisToolSerializer : TypeModel
{
    /// <summary>
    /// A type's position in this array is its key. The order must match the case labels in
    /// Serialize and Deserialize, so a new type has to be appended here and given matching cases in
    /// both switches.
    /// </summary>
    private static readonly Type[] knownTypes = new Type[] { typeof(ProtoAnalysisVirtualSession), typeof(ProtoAnalysisLevel), typeof(ProtoAnalysisTrial), typeof(ProtoAnalysisPlayer), typeof(ProtoAnalysisSession), typeof(ProtoAnalysisEventHolder), typeof(ProtoAnalysisLogEvent), typeof(ProtoAnalysisTrialItem), typeof(KeyValuePair<string, string>) };

    /// <summary>
    /// Writes a player as field 1 playerID, field 2 researchCode, one field-3 sub-message per
    /// session and field 4 excludeFromAnalysis.
    /// </summary>
    private static void Write(
      ProtoAnalysisPlayer obj,
      ProtoWriter writer)
    {
      // Only the exact type is accepted. An instance of a derived class throws instead of being
      // written as a plain player, because this model has no subtype tag for players.
      if ((object) obj.GetType() != (object) typeof (ProtoAnalysisPlayer))
        TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisPlayer), obj.GetType());
      // playerID is written unconditionally, so a zero value still appears on the wire as field 1.
      long num1 = obj.playerID;
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
      ProtoWriter.WriteInt64(num1, writer);
      string researchCode = obj.researchCode;
      // A null researchCode writes nothing, and the reader then keeps whatever the target object
      // already held.
      if (researchCode != null)
      {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(researchCode, writer);
      }
      List<ProtoAnalysisSession> sessions = obj.sessions;
      if (sessions != null)
      {
        // Sessions are not packed. Each element gets its own field-3 header followed by a
        // length-delimited sub-item, and the reader collects these in its do/while loop.
        foreach (ProtoAnalysisSession session in sessions)
        {
          ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
          // The token returned here must be passed to the matching EndSubItem, which closes this
          // element's sub-item before the next header is written.
          SubItemToken token = ProtoWriter.StartSubItem((object) session, writer);
          AnalysisToolSerializer.Write(session, writer);
          ProtoWriter.EndSubItem(token, writer);
        }
      }
      bool excludeFromAnalysis = obj.excludeFromAnalysis;
      // False is left out of the output. The early return ends the method, so any field added
      // after this point would be skipped for every player whose excludeFromAnalysis is false.
      if (!excludeFromAnalysis)
        return;
      ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
      ProtoWriter.WriteBoolean(excludeFromAnalysis, writer);
    }

    /// <summary>
    /// Reads player fields until ReadFieldHeader returns 0 at the end of the message or sub-item.
    /// When obj is null, a new player is created at the first field and registered with NoteObject;
    /// when obj is given, the fields are merged into it.
    /// </summary>
    private static ProtoAnalysisPlayer Read(
      ProtoAnalysisPlayer obj,
      ProtoReader reader)
    {
      int num1;
      // Fields may arrive in any order. Each case therefore repeats the lazy creation, so the
      // object exists before its first value is stored.
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              obj = new ProtoAnalysisPlayer();
              ProtoReader.NoteObject((object) obj, reader);
            }
            long num2 = reader.ReadInt64();
            obj.playerID = num2;
            continue;
          case 2:
            if (obj == null)
            {
              obj = new ProtoAnalysisPlayer();
              ProtoReader.NoteObject((object) obj, reader);
            }
            string str = reader.ReadString();
            if (str != null)
            {
              obj.researchCode = str;
              continue;
            }
            continue;
          case 3:
            if (obj == null)
            {
              obj = new ProtoAnalysisPlayer();
              ProtoReader.NoteObject((object) obj, reader);
            }
            // The current list is remembered in protoAnalysisSessionList1, and a new list is made
            // only when it is null. After the loop the list is assigned back only if it differs
            // from the original, so a populated player gets new sessions appended instead of
            // replaced.
            List<ProtoAnalysisSession> sessions1 = obj.sessions;
            List<ProtoAnalysisSession> protoAnalysisSessionList1 = sessions1;
            if (sessions1 == null)
              sessions1 = new List<ProtoAnalysisSession>();
            // The do/while reads a run of consecutive elements that share this field number.
            // TryReadFieldHeader consumes the next header only when it matches and otherwise
            // leaves it for the outer while loop.
            int fieldNumber = reader.FieldNumber;
            do
            {
              List<ProtoAnalysisSession> protoAnalysisSessionList2 = sessions1;
              SubItemToken token = ProtoReader.StartSubItem(reader);
              ProtoAnalysisSession obj1 = AnalysisToolSerializer.Read((ProtoAnalysisSession) null, reader);
              ProtoReader.EndSubItem(token, reader);
              protoAnalysisSessionList2.Add(obj1);
            }
            while (reader.TryReadFieldHeader(fieldNumber));
            // Example: with obj.sessions null and two field-3 entries, sessions1 becomes a new
            // two-item list that differs from the null original, so it is stored. With an existing
            // one-item list, both entries are appended to it, the comparison yields null, and no
            // assignment happens.
            List<ProtoAnalysisSession> sessions2 = protoAnalysisSessionList1 == sessions1 ? (List<ProtoAnalysisSession>) null : sessions1;
            if (sessions2 != null)
            {
              obj.sessions = sessions2;
              continue;
            }
            continue;
          case 4:
            if (obj == null)
            {
              obj = new ProtoAnalysisPlayer();
              ProtoReader.NoteObject((object) obj, reader);
            }
            bool flag = reader.ReadBoolean();
            obj.excludeFromAnalysis = flag;
            continue;
          // Unknown field numbers are skipped, so data carrying extra fields still loads; an
          // object is still created if none exists yet.
          default:
            if (obj == null)
            {
              obj = new ProtoAnalysisPlayer();
              ProtoReader.NoteObject((object) obj, reader);
            }
            reader.SkipField();
            continue;
        }
      }
      // A message with no fields at all still yields a new player, so a caller that passes null
      // never gets null back.
      if (obj == null)
      {
        obj = new ProtoAnalysisPlayer();
        ProtoReader.NoteObject((object) obj, reader);
      }
      return obj;
    }

    /// <summary>
    /// Writes a session as field 1 timeStamp, field 2 logVersion, repeated field 3 virtualSessions
    /// and field 4 versionCode. The three scalar fields are always written, zero included.
    /// </summary>
    private static void Write(
      ProtoAnalysisSession obj,
      ProtoWriter writer)
    {
      if ((object) obj.GetType() != (object) typeof (ProtoAnalysisSession))
        TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisSession), obj.GetType());
      long num1 = obj.timeStamp;
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
      ProtoWriter.WriteInt64(num1, writer);
      int num2 = obj.logVersion;
      ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
      ProtoWriter.WriteInt32(num2, writer);
      List<ProtoAnalysisVirtualSession> virtualSessions = obj.virtualSessions;
      if (virtualSessions != null)
      {
        foreach (ProtoAnalysisVirtualSession session in virtualSessions)
        {
          ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
          SubItemToken token = ProtoWriter.StartSubItem((object) session, writer);
          // Each virtual session goes through the ProtoAnalysisEventHolder writer, which wraps the
          // subtype's own fields in a field-31 block and then writes the shared base fields.
          // Calling the ProtoAnalysisVirtualSession writer directly would leave out both the base
          // fields and the tag that the reader depends on.
          AnalysisToolSerializer.Write((ProtoAnalysisEventHolder) session, writer);
          ProtoWriter.EndSubItem(token, writer);
        }
      }
      // versionCode is written after the list. Read dispatches on the field number, so wire order
      // does not matter to it.
      int num3 = obj.versionCode;
      ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
      ProtoWriter.WriteInt32(num3, writer);
    }

    /// <summary>
    /// Reads a session the same way the player reader works: lazy creation with NoteObject, unknown
    /// fields skipped, and a new instance returned for an empty message.
    /// </summary>
    private static ProtoAnalysisSession Read(
      ProtoAnalysisSession obj,
      ProtoReader reader)
    {
      int num1;
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              obj = new ProtoAnalysisSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            long num2 = reader.ReadInt64();
            obj.timeStamp = num2;
            continue;
          case 2:
            if (obj == null)
            {
              obj = new ProtoAnalysisSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            int num3 = reader.ReadInt32();
            obj.logVersion = num3;
            continue;
          case 3:
            if (obj == null)
            {
              obj = new ProtoAnalysisSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            List<ProtoAnalysisVirtualSession> virtualSessions1 = obj.virtualSessions;
            List<ProtoAnalysisVirtualSession> sessionList1 = virtualSessions1;
            if (virtualSessions1 == null)
              virtualSessions1 = new List<ProtoAnalysisVirtualSession>();
            // Uses the same run-of-elements loop as the player sessions, keyed on the field number
            // just read.
            int fieldNumber = reader.FieldNumber;
            do
            {
              List<ProtoAnalysisVirtualSession> sessionList2 = virtualSessions1;
              SubItemToken token = ProtoReader.StartSubItem(reader);
              // Elements are read through the ProtoAnalysisEventHolder reader with a null target,
              // which builds the concrete class from the subtype tag. The cast throws
              // InvalidCastException if an element carries a field-32 or field-33 block instead of
              // field 31.
              ProtoAnalysisVirtualSession sessionHolder = (ProtoAnalysisVirtualSession) AnalysisToolSerializer.Read((ProtoAnalysisEventHolder) null, reader);
              ProtoReader.EndSubItem(token, reader);
              sessionList2.Add(sessionHolder);
            }
            while (reader.TryReadFieldHeader(fieldNumber));
            // Same list rule as for player sessions: a list made here is stored, while an existing
            // list was filled in place.
            List<ProtoAnalysisVirtualSession> virtualSessions2 = sessionList1 == virtualSessions1 ? (List<ProtoAnalysisVirtualSession>) null : virtualSessions1;
            if (virtualSessions2 != null)
            {
              obj.virtualSessions = virtualSessions2;
              continue;
            }
            continue;
          case 4:
            if (obj == null)
            {
              obj = new ProtoAnalysisSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            int num4 = reader.ReadInt32();
            obj.versionCode = num4;
            continue;
          default:
            if (obj == null)
            {
              obj = new ProtoAnalysisSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            reader.SkipField();
            continue;
        }
      }
      if (obj == null)
      {
        obj = new ProtoAnalysisSession();
        ProtoReader.NoteObject((object) obj, reader);
      }
      return obj;
    }

    /// <summary>
    /// Writes only the subtype's own fields, field 1 levels and field 2 levelTimeStamps.
    /// Write(ProtoAnalysisEventHolder) calls this inside its field-31 block and writes the base
    /// fields itself afterwards.
    /// </summary>
    private static void Write(
      ProtoAnalysisVirtualSession obj,
      ProtoWriter writer)
    {
      if ((object) obj.GetType() != (object) typeof (ProtoAnalysisVirtualSession))
        TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisVirtualSession), obj.GetType());
      List<ProtoAnalysisLevel> levels = obj.levels;
      if (levels != null)
      {
        foreach (ProtoAnalysisLevel level in levels)
        {
          ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
          SubItemToken token = ProtoWriter.StartSubItem((object) level, writer);
          // Levels are event holders too, so each one goes through the base writer to get its
          // field-32 tag and its base fields.
          AnalysisToolSerializer.Write((ProtoAnalysisEventHolder) level, writer);
          ProtoWriter.EndSubItem(token, writer);
        }
      }
      List<long> levelTimeStamps = obj.levelTimeStamps;
      // A null timestamp list ends the method with nothing written for field 2.
      if (levelTimeStamps == null)
        return;
      // Timestamps are written unpacked, with one Variant header per value; the reader also
      // accepts the packed form.
      foreach (long num in levelTimeStamps)
      {
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt64(num, writer);
      }
    }

    /// <summary>
    /// Reads levels and level timestamps into obj, creating a ProtoAnalysisVirtualSession when obj
    /// is null. Base fields are not handled here; Read(ProtoAnalysisEventHolder) calls this on the
    /// field-31 sub-item and reads the base fields in its own loop.
    /// </summary>
    private static ProtoAnalysisVirtualSession Read(
      ProtoAnalysisVirtualSession obj,
      ProtoReader reader)
    {
      int num1;
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        int fieldNumber;
        List<ProtoAnalysisLevel> levels1;
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              obj = new ProtoAnalysisVirtualSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            levels1 = obj.levels;
            List<ProtoAnalysisLevel> levels2 = levels1;
            if (levels1 == null)
              levels1 = new List<ProtoAnalysisLevel>();
            fieldNumber = reader.FieldNumber;
            do
            {
              List<ProtoAnalysisLevel> protoAnalysisLevelList = levels1;
              SubItemToken token = ProtoReader.StartSubItem(reader);
              // Because the target is null and the result is cast, each element must carry a
              // field-32 tag. Any other subtype tag makes the cast throw.
              ProtoAnalysisLevel obj1 = (ProtoAnalysisLevel) AnalysisToolSerializer.Read((ProtoAnalysisEventHolder) null, reader);
              ProtoReader.EndSubItem(token, reader);
              protoAnalysisLevelList.Add(obj1);
            }
            while (reader.TryReadFieldHeader(fieldNumber));
            List<ProtoAnalysisLevel> levels3 = levels2 == levels1 ? (List<ProtoAnalysisLevel>) null : levels1;
            if (levels3 != null)
            {
              obj.levels = levels3;
              continue;
            }
            continue;
          case 2:
            if (obj == null)
            {
              obj = new ProtoAnalysisVirtualSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            List<long> levelTimeStamps1 = obj.levelTimeStamps;
            List<long> longList1 = levelTimeStamps1;
            if (levelTimeStamps1 == null)
              levelTimeStamps1 = new List<long>();
            // Field 2 is accepted in both encodings. A Variant header means unpacked values, one
            // per header, read by the do/while. A String (length-delimited) header means a packed
            // block, read until HasSubValue reports no more values. Example: three timestamps from
            // Write above arrive as three Variant headers and take the first branch.
            if (reader.WireType != WireType.String)
            {
              fieldNumber = reader.FieldNumber;
              do
              {
                levelTimeStamps1.Add(reader.ReadInt64());
              }
              while (reader.TryReadFieldHeader(fieldNumber));
            }
            else
            {
              SubItemToken token = ProtoReader.StartSubItem(reader);
              while (ProtoReader.HasSubValue(WireType.Variant, reader))
              {
                long num2 = reader.ReadInt64();
                levelTimeStamps1.Add(num2);
              }
              ProtoReader.EndSubItem(token, reader);
            }
            // The list is assigned only when it was created here; otherwise the values were
            // appended to the object's existing list.
            List<long> levelTimeStamps2 = longList1 == levelTimeStamps1 ? (List<long>) null : levelTimeStamps1;
            if (levelTimeStamps2 != null)
            {
              obj.levelTimeStamps = levelTimeStamps2;
              continue;
            }
            continue;
          default:
            if (obj == null)
            {
              obj = new ProtoAnalysisVirtualSession();
              ProtoReader.NoteObject((object) obj, reader);
            }
            reader.SkipField();
            continue;
        }
      }
      if (obj == null)
      {
        obj = new ProtoAnalysisVirtualSession();
        ProtoReader.NoteObject((object) obj, reader);
      }
      return obj;
    }

    /// <summary>
    /// Writes an event holder in two parts. For a ProtoAnalysisVirtualSession, ProtoAnalysisLevel
    /// or ProtoAnalysisTrial it first writes a sub-item under field 31, 32 or 33 holding that
    /// subtype's own fields. Then come the shared base fields: 1 timeStamp, 2 logEvents and 3
    /// endTimeStamp. The subtype block goes first so that a reader with no instance knows which
    /// class to create before any base field arrives.
    /// </summary>
    private static void Write(
      ProtoAnalysisEventHolder obj,
      ProtoWriter writer)
    {
      ProtoAnalysisVirtualSession protoAnalysisVirtualSession = obj as ProtoAnalysisVirtualSession;
      SubItemToken token;
      // obj is tested against each subtype in turn, and the first match decides the tag.
      if (obj is ProtoAnalysisVirtualSession)
      {
        ProtoWriter.WriteFieldHeader(31, WireType.String, writer);
        // No object is passed to this StartSubItem, since the subtype block belongs to the same
        // object rather than being a separate nested one.
        token = ProtoWriter.StartSubItem((object) null, writer);
        AnalysisToolSerializer.Write(protoAnalysisVirtualSession, writer);
        ProtoWriter.EndSubItem(token, writer);
      }
      else
      {
        ProtoAnalysisLevel protoAnalysisLevel = obj as ProtoAnalysisLevel;
        if (obj is ProtoAnalysisLevel)
        {
          ProtoWriter.WriteFieldHeader(32, WireType.String, writer);
          token = ProtoWriter.StartSubItem((object) null, writer);
          AnalysisToolSerializer.Write(protoAnalysisLevel, writer);
          ProtoWriter.EndSubItem(token, writer);
        }
        else
        {
          ProtoAnalysisTrial protoAnalysisTrial = obj as ProtoAnalysisTrial;
          if (obj is ProtoAnalysisTrial)
          {
            ProtoWriter.WriteFieldHeader(33, WireType.String, writer);
            token = ProtoWriter.StartSubItem((object) null, writer);
            AnalysisToolSerializer.Write(protoAnalysisTrial, writer);
            ProtoWriter.EndSubItem(token, writer);
          }
          else
          {
            // A plain ProtoAnalysisEventHolder passes this check and gets only the base fields.
            // Any other derived class throws, because it has no tag.
            if ((object) obj.GetType() != (object) typeof (ProtoAnalysisEventHolder))
              TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisEventHolder), obj.GetType());
          }
        }
      }
      // The base fields follow the subtype block for every subtype, and timeStamp and endTimeStamp
      // are always written.
      long num1 = obj.timeStamp;
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
      ProtoWriter.WriteInt64(num1, writer);
      List<ProtoAnalysisLogEvent> logEvents = obj.logEvents;
      if (logEvents != null)
      {
        // Log events are nested messages, written as one field-2 sub-item each.
        foreach (ProtoAnalysisLogEvent logEvent in logEvents)
        {
          ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
          token = ProtoWriter.StartSubItem((object) logEvent, writer);
          AnalysisToolSerializer.Write(logEvent, writer);
          ProtoWriter.EndSubItem(token, writer);
        }
      }
      long num2 = obj.endTimeStamp;
      ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
      ProtoWriter.WriteInt64(num2, writer);
    }

    /// <summary>
    /// Reads an event holder whose concrete class is chosen by the subtype tag. With a null obj,
    /// the first field must be 31, 32 or 33. A base field or unknown field seen first, or an empty
    /// message, calls ThrowCannotCreateInstance, since the base class is never instantiated here.
    /// Each subtype case replaces obj with the concrete instance, so base fields read afterwards
    /// are stored on it.
    /// </summary>
    private static ProtoAnalysisEventHolder Read(
      ProtoAnalysisEventHolder obj,
      ProtoReader reader)
    {
      int num1;
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              TypeModel.ThrowCannotCreateInstance(typeof (ProtoAnalysisEventHolder));
              obj = (ProtoAnalysisEventHolder) null;
            }
            long num2 = reader.ReadInt64();
            obj.timeStamp = num2;
            continue;
          case 2:
            if (obj == null)
            {
              TypeModel.ThrowCannotCreateInstance(typeof (ProtoAnalysisEventHolder));
              obj = (ProtoAnalysisEventHolder) null;
            }
            List<ProtoAnalysisLogEvent> logEvents1 = obj.logEvents;
            List<ProtoAnalysisLogEvent> analysisLogEventList1 = logEvents1;
            if (logEvents1 == null)
              logEvents1 = new List<ProtoAnalysisLogEvent>();
            int fieldNumber = reader.FieldNumber;
            do
            {
              List<ProtoAnalysisLogEvent> analysisLogEventList2 = logEvents1;
              SubItemToken token = ProtoReader.StartSubItem(reader);
              ProtoAnalysisLogEvent analysisLogEvent = AnalysisToolSerializer.Read((ProtoAnalysisLogEvent) null, reader);
              ProtoReader.EndSubItem(token, reader);
              analysisLogEventList2.Add(analysisLogEvent);
            }
            while (reader.TryReadFieldHeader(fieldNumber));
            List<ProtoAnalysisLogEvent> logEvents2 = analysisLogEventList1 == logEvents1 ? (List<ProtoAnalysisLogEvent>) null : logEvents1;
            if (logEvents2 != null)
            {
              obj.logEvents = logEvents2;
              continue;
            }
            continue;
          case 3:
            if (obj == null)
            {
              TypeModel.ThrowCannotCreateInstance(typeof (ProtoAnalysisEventHolder));
              obj = (ProtoAnalysisEventHolder) null;
            }
            long num3 = reader.ReadInt64();
            obj.endTimeStamp = num3;
            continue;
          // If obj already exists as a different class, a new ProtoAnalysisVirtualSession is
          // created, registered, and passed to ProtoReader.Merge with the old object so the data
          // read so far carries over. If obj is null, the cast below gives null and the inner Read
          // creates the instance.
          case 31:
            if (obj != null && !(obj is ProtoAnalysisVirtualSession))
            {
              ProtoAnalysisVirtualSession newSession = new ProtoAnalysisVirtualSession();
              ProtoReader.NoteObject((object) newSession, reader);
              obj = (ProtoAnalysisEventHolder) ProtoReader.Merge(reader, (object) obj, (object) newSession);
            }
            ProtoAnalysisVirtualSession sessionHolder = (ProtoAnalysisVirtualSession) obj;
            SubItemToken subItemToken1 = ProtoReader.StartSubItem(reader);
            // The subtype's own fields lie inside the field-31 sub-item. StartSubItem and
            // EndSubItem limit what this inner Read consumes before the loop resumes with base
            // fields. Example: data written as 31{levels}, 1, 2, 3 with a null obj creates the
            // virtual session here, then cases 1 to 3 set timeStamp, logEvents and endTimeStamp on
            // it.
            ProtoAnalysisVirtualSession protoAnalysisVirtualSession = AnalysisToolSerializer.Read(sessionHolder, reader);
            ProtoReader.EndSubItem(subItemToken1, reader);
            obj = (ProtoAnalysisEventHolder) protoAnalysisVirtualSession;
            continue;
          // Same pattern as field 31, for levels.
          case 32:
            if (obj != null && !(obj is ProtoAnalysisLevel))
            {
              ProtoAnalysisLevel newLevel = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) newLevel, reader);
              obj = (ProtoAnalysisEventHolder) ProtoReader.Merge(reader, (object) obj, (object) newLevel);
            }
            ProtoAnalysisLevel level = (ProtoAnalysisLevel) obj;
            SubItemToken subItemToken2 = ProtoReader.StartSubItem(reader);
            ProtoAnalysisLevel protoAnalysisLevel = AnalysisToolSerializer.Read(level, reader);
            ProtoReader.EndSubItem(subItemToken2, reader);
            obj = (ProtoAnalysisEventHolder) protoAnalysisLevel;
            continue;
          // Same pattern as field 31, for trials.
          case 33:
            if (obj != null && !(obj is ProtoAnalysisTrial))
            {
              ProtoAnalysisTrial newTrial = new ProtoAnalysisTrial();
              ProtoReader.NoteObject((object) newTrial, reader);
              obj = (ProtoAnalysisEventHolder) ProtoReader.Merge(reader, (object) obj, (object) newTrial);
            }
            ProtoAnalysisTrial trial = (ProtoAnalysisTrial) obj;
            SubItemToken subItemToken3 = ProtoReader.StartSubItem(reader);
            ProtoAnalysisTrial protoAnalysisTrial = AnalysisToolSerializer.Read(trial, reader);
            ProtoReader.EndSubItem(subItemToken3, reader);
            obj = (ProtoAnalysisEventHolder) protoAnalysisTrial;
            continue;
          default:
            if (obj == null)
            {
              TypeModel.ThrowCannotCreateInstance(typeof (ProtoAnalysisEventHolder));
              obj = (ProtoAnalysisEventHolder) null;
            }
            reader.SkipField();
            continue;
        }
      }
      // Reaching the end with no instance means no subtype tag was seen, and that throws.
      if (obj == null)
      {
        TypeModel.ThrowCannotCreateInstance(typeof (ProtoAnalysisEventHolder));
        obj = (ProtoAnalysisEventHolder) null;
      }
      return obj;
    }

    /// <summary>
    /// Writes a level's own fields 1 to 8, while the calling event-holder writer supplies the
    /// field-32 tag and base fields. logVersion is always written, the strings only when non-null,
    /// and levelIntention and analysisMethod only when non-zero.
    /// </summary>
    private static void Write(
      ProtoAnalysisLevel obj,
      ProtoWriter writer)
    {
      if ((object) obj.GetType() != (object) typeof (ProtoAnalysisLevel))
        TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisLevel), obj.GetType());
      int num1 = obj.logVersion;
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
      ProtoWriter.WriteInt32(num1, writer);
      string levelName = obj.levelName;
      if (levelName != null)
      {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        ProtoWriter.WriteString(levelName, writer);
      }
      string templateName = obj.templateName;
      if (templateName != null)
      {
        ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
        ProtoWriter.WriteString(templateName, writer);
      }
      string moduleName = obj.moduleName;
      if (moduleName != null)
      {
        ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
        ProtoWriter.WriteString(moduleName, writer);
      }
      List<ProtoAnalysisTrial> trials = obj.trials;
      if (trials != null)
      {
        foreach (ProtoAnalysisTrial trial in trials)
        {
          ProtoWriter.WriteFieldHeader(5, WireType.String, writer);
          SubItemToken token = ProtoWriter.StartSubItem((object) trial, writer);
          // Trials go through the base writer to get their field-33 tag and base fields.
          AnalysisToolSerializer.Write((ProtoAnalysisEventHolder) trial, writer);
          ProtoWriter.EndSubItem(token, writer);
        }
      }
      int num2 = obj.levelIntention;
      // Zero is left out, so a reader keeps the target's current levelIntention; for a new
      // instance that is whatever it was constructed with.
      if (num2 != 0)
      {
        ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
        ProtoWriter.WriteInt32(num2, writer);
      }
      int num3 = obj.analysisMethod;
      if (num3 != 0)
      {
        ProtoWriter.WriteFieldHeader(7, WireType.Variant, writer);
        ProtoWriter.WriteInt32(num3, writer);
      }
      string analysisType = obj.analysisType;
      // A null analysisType returns early, so any field added below would be skipped whenever it
      // is null.
      if (analysisType == null)
        return;
      ProtoWriter.WriteFieldHeader(8, WireType.String, writer);
      ProtoWriter.WriteString(analysisType, writer);
    }

    /// <summary>
    /// Reads level fields into obj or into a new ProtoAnalysisLevel. A null result from ReadString
    /// leaves the existing string in place, and trials are appended to any existing list.
    /// </summary>
    private static ProtoAnalysisLevel Read(
      ProtoAnalysisLevel obj,
      ProtoReader reader)
    {
      int num1;
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            int num2 = reader.ReadInt32();
            obj.logVersion = num2;
            continue;
          case 2:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            string str1 = reader.ReadString();
            if (str1 != null)
            {
              obj.levelName = str1;
              continue;
            }
            continue;
          case 3:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            string str2 = reader.ReadString();
            if (str2 != null)
            {
              obj.templateName = str2;
              continue;
            }
            continue;
          case 4:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            string str3 = reader.ReadString();
            if (str3 != null)
            {
              obj.moduleName = str3;
              continue;
            }
            continue;
          case 5:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            List<ProtoAnalysisTrial> trials1 = obj.trials;
            List<ProtoAnalysisTrial> analysisTrialList1 = trials1;
            if (trials1 == null)
              trials1 = new List<ProtoAnalysisTrial>();
            int fieldNumber = reader.FieldNumber;
            do
            {
              List<ProtoAnalysisTrial> analysisTrialList2 = trials1;
              SubItemToken token = ProtoReader.StartSubItem(reader);
              // Each trial element needs a field-33 tag for this cast to succeed.
              ProtoAnalysisTrial trial = (ProtoAnalysisTrial) AnalysisToolSerializer.Read((ProtoAnalysisEventHolder) null, reader);
              ProtoReader.EndSubItem(token, reader);
              analysisTrialList2.Add(trial);
            }
            while (reader.TryReadFieldHeader(fieldNumber));
            List<ProtoAnalysisTrial> trials2 = analysisTrialList1 == trials1 ? (List<ProtoAnalysisTrial>) null : trials1;
            if (trials2 != null)
            {
              obj.trials = trials2;
              continue;
            }
            continue;
          case 6:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            int num3 = reader.ReadInt32();
            obj.levelIntention = num3;
            continue;
          case 7:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            int num4 = reader.ReadInt32();
            obj.analysisMethod = num4;
            continue;
          case 8:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            string str4 = reader.ReadString();
            if (str4 != null)
            {
              obj.analysisType = str4;
              continue;
            }
            continue;
          default:
            if (obj == null)
            {
              obj = new ProtoAnalysisLevel();
              ProtoReader.NoteObject((object) obj, reader);
            }
            reader.SkipField();
            continue;
        }
      }
      if (obj == null)
      {
        obj = new ProtoAnalysisLevel();
        ProtoReader.NoteObject((object) obj, reader);
      }
      return obj;
    }

    /// <summary>
    /// A trial's only own field is the repeated trialItems list under field 1. A null list writes
    /// nothing here, and the base fields still follow from the calling event-holder writer.
    /// </summary>
    private static void Write(
      ProtoAnalysisTrial obj,
      ProtoWriter writer)
    {
      if ((object) obj.GetType() != (object) typeof (ProtoAnalysisTrial))
        TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisTrial), obj.GetType());
      List<ProtoAnalysisTrialItem> trialItems = obj.trialItems;
      if (trialItems == null)
        return;
      foreach (ProtoAnalysisTrialItem analysisTrialItem in trialItems)
      {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        SubItemToken token = ProtoWriter.StartSubItem((object) analysisTrialItem, writer);
        AnalysisToolSerializer.Write(analysisTrialItem, writer);
        ProtoWriter.EndSubItem(token, writer);
      }
    }

    /// <summary>
    /// Reads trial items, appending to the list when obj already has one, and returns a new
    /// ProtoAnalysisTrial for an empty sub-item.
    /// </summary>
    private static ProtoAnalysisTrial Read(
      ProtoAnalysisTrial obj,
      ProtoReader reader)
    {
      int num1;
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              obj = new ProtoAnalysisTrial();
              ProtoReader.NoteObject((object) obj, reader);
            }
            List<ProtoAnalysisTrialItem> trialItems1 = obj.trialItems;
            List<ProtoAnalysisTrialItem> analysisTrialItemList1 = trialItems1;
            if (trialItems1 == null)
              trialItems1 = new List<ProtoAnalysisTrialItem>();
            int fieldNumber = reader.FieldNumber;
            do
            {
              List<ProtoAnalysisTrialItem> analysisTrialItemList2 = trialItems1;
              SubItemToken token = ProtoReader.StartSubItem(reader);
              ProtoAnalysisTrialItem analysisTrialItem = AnalysisToolSerializer.Read((ProtoAnalysisTrialItem) null, reader);
              ProtoReader.EndSubItem(token, reader);
              analysisTrialItemList2.Add(analysisTrialItem);
            }
            while (reader.TryReadFieldHeader(fieldNumber));
            List<ProtoAnalysisTrialItem> trialItems2 = analysisTrialItemList1 == trialItems1 ? (List<ProtoAnalysisTrialItem>) null : trialItems1;
            if (trialItems2 != null)
            {
              obj.trialItems = trialItems2;
              continue;
            }
            continue;
          default:
            if (obj == null)
            {
              obj = new ProtoAnalysisTrial();
              ProtoReader.NoteObject((object) obj, reader);
            }
            reader.SkipField();
            continue;
        }
      }
      if (obj == null)
      {
        obj = new ProtoAnalysisTrial();
        ProtoReader.NoteObject((object) obj, reader);
      }
      return obj;
    }

    /// <summary>
    /// Writes timeStamp and eventType unconditionally, then writes each dictionary entry as a
    /// field-3 sub-item holding key as field 1 and value as field 2, the usual protobuf map-entry
    /// layout.
    /// </summary>
    private static void Write(
      ProtoAnalysisLogEvent obj,
      ProtoWriter writer)
    {
      if ((object) obj.GetType() != (object) typeof (ProtoAnalysisLogEvent))
        TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisLogEvent), obj.GetType());
      long num1 = obj.timeStamp;
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
      ProtoWriter.WriteInt64(num1, writer);
      int num2 = obj.eventType;
      ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
      ProtoWriter.WriteInt32(num2, writer);
      Dictionary<string, string> eventParameters = obj.eventParameters;
      if (eventParameters == null)
        return;
      // Entries are written in the dictionary's enumeration order, which the reader does not
      // depend on.
      foreach (KeyValuePair<string, string> pair in eventParameters)
      {
        ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
        SubItemToken token = ProtoWriter.StartSubItem((object) null, writer);
        AnalysisToolSerializer.Write(pair, writer);
        ProtoWriter.EndSubItem(token, writer);
      }
    }

    /// <summary>
    /// Reads a log event into obj or into a new ProtoAnalysisLogEvent, rebuilding the parameter
    /// dictionary entry by entry.
    /// </summary>
    private static ProtoAnalysisLogEvent Read(
      ProtoAnalysisLogEvent obj,
      ProtoReader reader)
    {
      int num1;
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              obj = new ProtoAnalysisLogEvent();
              ProtoReader.NoteObject((object) obj, reader);
            }
            long num2 = reader.ReadInt64();
            obj.timeStamp = num2;
            continue;
          case 2:
            if (obj == null)
            {
              obj = new ProtoAnalysisLogEvent();
              ProtoReader.NoteObject((object) obj, reader);
            }
            int num3 = reader.ReadInt32();
            obj.eventType = num3;
            continue;
          case 3:
            if (obj == null)
            {
              obj = new ProtoAnalysisLogEvent();
              ProtoReader.NoteObject((object) obj, reader);
            }
            Dictionary<string, string> eventParameters1 = obj.eventParameters;
            Dictionary<string, string> stringDictionary1 = eventParameters1;
            if (eventParameters1 == null)
              eventParameters1 = new Dictionary<string, string>();
            int fieldNumber = reader.FieldNumber;
            do
            {
              Dictionary<string, string> stringDictionary2 = eventParameters1;
              // Each entry starts from a default pair, so a missing key or value field stays null.
              KeyValuePair<string, string> pair = new KeyValuePair<string, string>();
              SubItemToken token = ProtoReader.StartSubItem(reader);
              KeyValuePair<string, string> keyValuePair = AnalysisToolSerializer.Read(pair, reader);
              ProtoReader.EndSubItem(token, reader);
              // Dictionary.Add throws ArgumentException for a key already present, including one
              // already in a dictionary being merged into. It throws ArgumentNullException when
              // field 1 was absent and the key stayed null.
              stringDictionary2.Add(keyValuePair.Key, keyValuePair.Value);
            }
            while (reader.TryReadFieldHeader(fieldNumber));
            Dictionary<string, string> eventParameters2 = stringDictionary1 == eventParameters1 ? (Dictionary<string, string>) null : eventParameters1;
            if (eventParameters2 != null)
            {
              obj.eventParameters = eventParameters2;
              continue;
            }
            continue;
          default:
            if (obj == null)
            {
              obj = new ProtoAnalysisLogEvent();
              ProtoReader.NoteObject((object) obj, reader);
            }
            reader.SkipField();
            continue;
        }
      }
      if (obj == null)
      {
        obj = new ProtoAnalysisLogEvent();
        ProtoReader.NoteObject((object) obj, reader);
      }
      return obj;
    }

    /// <summary>
    /// Writes name only when it is non-null and isTarget always, so false is still sent as field 2.
    /// </summary>
    private static void Write(
      ProtoAnalysisTrialItem obj,
      ProtoWriter writer)
    {
      if ((object) obj.GetType() != (object) typeof (ProtoAnalysisTrialItem))
        TypeModel.ThrowUnexpectedSubtype(typeof (ProtoAnalysisTrialItem), obj.GetType());
      string name = obj.name;
      if (name != null)
      {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(name, writer);
      }
      bool isTarget = obj.isTarget;
      ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
      ProtoWriter.WriteBoolean(isTarget, writer);
    }

    /// <summary>
    /// Reads name and isTarget into obj or into a new ProtoAnalysisTrialItem, skipping unknown
    /// fields.
    /// </summary>
    private static ProtoAnalysisTrialItem Read(
      ProtoAnalysisTrialItem obj,
      ProtoReader reader)
    {
      int num1;
      while ((num1 = reader.ReadFieldHeader()) > 0)
      {
        switch (num1)
        {
          case 1:
            if (obj == null)
            {
              obj = new ProtoAnalysisTrialItem();
              ProtoReader.NoteObject((object) obj, reader);
            }
            string str = reader.ReadString();
            if (str != null)
            {
              obj.name = str;
              continue;
            }
            continue;
          case 2:
            if (obj == null)
            {
              obj = new ProtoAnalysisTrialItem();
              ProtoReader.NoteObject((object) obj, reader);
            }
            bool flag = reader.ReadBoolean();
            obj.isTarget = flag;
            continue;
          default:
            if (obj == null)
            {
              obj = new ProtoAnalysisTrialItem();
              ProtoReader.NoteObject((object) obj, reader);
            }
            reader.SkipField();
            continue;
        }
      }
      if (obj == null)
      {
        obj = new ProtoAnalysisTrialItem();
        ProtoReader.NoteObject((object) obj, reader);
      }
      return obj;
    }

    /// <summary>
    /// Writes a dictionary entry's key as field 1 and its value as field 2, each only when
    /// non-null. The caller opens and closes the enclosing sub-item.
    /// </summary>
    private static void Write(KeyValuePair<string, string> obj, ProtoWriter writer)
    {
      string key = obj.Key;
      if (key != null)
      {
        ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
        ProtoWriter.WriteString(key, writer);
      }
      string obj1 = obj.Value;
      if (obj1 == null)
        return;
      ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
      ProtoWriter.WriteString(obj1, writer);
    }

    /// <summary>
    /// KeyValuePair is immutable, so the current key and value are copied into locals, overwritten
    /// by fields 1 and 2 as they arrive, and combined into a new pair at the end. Example: starting
    /// from (null, null) with only field 2 = "x" present gives (null, "x").
    /// </summary>
    private static KeyValuePair<string, string> Read(
      KeyValuePair<string, string> obj,
      ProtoReader reader)
    {
      string first = obj.Key;
      string second = obj.Value;
      int num;
      while ((num = reader.ReadFieldHeader()) > 0)
      {
        switch (num)
        {
          case 1:
            string str1 = reader.ReadString();
            if (str1 != null)
            {
              first = str1;
              continue;
            }
            continue;
          case 2:
            string str2 = reader.ReadString();
            if (str2 != null)
            {
              second = str2;
              continue;
            }
            continue;
          default:
            // Unknown fields inside an entry are skipped without error.
            reader.SkipField();
            continue;
        }
      }
      obj = new KeyValuePair<string, string>(first, second);
      return obj;
    }

    /// <summary>
    /// Returns the knownTypes index as the key, except that ProtoAnalysisVirtualSession,
    /// ProtoAnalysisLevel and ProtoAnalysisTrial (indices 0 to 2) map to 5, the
    /// ProtoAnalysisEventHolder key. This sends them through the base writer and reader, so the
    /// subtype tag and base fields are included. Example: typeof(ProtoAnalysisLevel) gives index 1
    /// and returns 5, typeof(ProtoAnalysisLogEvent) gives 6, and an unlisted type gives -1.
    /// </summary>
    protected override int GetKeyImpl(Type type)
    {
      // Array.IndexOf compares types by equality, so a subclass of a listed type is not found.
      int num = Array.IndexOf<Type>(AnalysisToolSerializer.knownTypes, type);
      switch (num)
      {
        case 0:
        case 1:
        case 2:
          return 5;
        default:
          return num;
      }
    }

    /// <summary>
    /// Sends a key from GetKeyImpl to the matching writer by casting value; keys outside 0 to 8
    /// write nothing. Keys 0 to 2 write only a subtype's own fields, with no tag and no base
    /// fields.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
      switch (key)
      {
        case 0:
          AnalysisToolSerializer.Write((ProtoAnalysisVirtualSession) value, dest);
          break;
        case 1:
          AnalysisToolSerializer.Write((ProtoAnalysisLevel) value, dest);
          break;
        case 2:
          AnalysisToolSerializer.Write((ProtoAnalysisTrial) value, dest);
          break;
        case 3:
          AnalysisToolSerializer.Write((ProtoAnalysisPlayer) value, dest);
          break;
        case 4:
          AnalysisToolSerializer.Write((ProtoAnalysisSession) value, dest);
          break;
        case 5:
          AnalysisToolSerializer.Write((ProtoAnalysisEventHolder) value, dest);
          break;
        case 6:
          AnalysisToolSerializer.Write((ProtoAnalysisLogEvent) value, dest);
          break;
        case 7:
          AnalysisToolSerializer.Write((ProtoAnalysisTrialItem) value, dest);
          break;
        case 8:
          AnalysisToolSerializer.Write((KeyValuePair<string, string>) value, dest);
          break;
      }
    }

    /// <summary>
    /// Sends the key to the matching reader, passing value as the merge target, which may be null
    /// for a new object. For key 5 with a null value, the data must begin with a subtype tag. An
    /// unknown key returns null.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
      switch (key)
      {
        case 0:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisVirtualSession) value, source);
        case 1:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisLevel) value, source);
        case 2:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisTrial) value, source);
        case 3:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisPlayer) value, source);
        case 4:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisSession) value, source);
        case 5:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisEventHolder) value, source);
        case 6:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisLogEvent) value, source);
        case 7:
          return (object) AnalysisToolSerializer.Read((ProtoAnalysisTrialItem) value, source);
        case 8:
          // Key 8 goes through ReadKeyValuePair because a null value cannot be cast to the struct
          // type.
          return AnalysisToolSerializer.ReadKeyValuePair(value, source);
        default:
          return (object) null;
      }
    }

    /// <summary>
    /// Unboxes an existing pair as the starting point, or starts from a default pair whose key and
    /// value are null, and returns the result boxed.
    /// </summary>
    internal static object ReadKeyValuePair(object value, ProtoReader source)
    {
      return value == null ? (object) AnalysisToolSerializer.Read(new KeyValuePair<string, string>(), source) : (object) AnalysisToolSerializer.Read((KeyValuePair<string, string>) value, source);
    }
}
