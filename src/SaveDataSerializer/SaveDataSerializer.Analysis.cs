/*
 * Serializes and deserializes save-data analysis and player-progress records in the protobuf wire
 * format, using protobuf-net's ProtoWriter and ProtoReader inside a TypeModel subclass. Each
 * record type has a Write that emits its fields in ascending field-number order and a Read that
 * takes field headers until the reader reports the end of the current message. Read merges the
 * values into the instance it was given, or into a new one. Nested records and dictionary entries
 * are framed as length-delimited sub-items, so every inner Write or Read sits between a
 * StartSubItem and an EndSubItem on the same writer or reader. The field numbers and wire types
 * each Write uses must match the cases in the paired Read, or round-tripped values land in the
 * wrong member or are skipped.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Player;
using ProtoBuf;
using ProtoBuf.Meta;

namespace SaveDataSerializer
{
    public sealed partial class SaveDataSerializer :TypeModel
	{
		/// <summary>
		/// Writes fields 1 to 5 of an item-knowledge record and leaves out any field that holds its
		/// default (null name, 0F, 0 or 0L). A freshly constructed record therefore serializes to
		/// zero bytes, and on reading those members keep whatever the target object already holds.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge a, global::ProtoBuf.ProtoWriter b) {
            // Only the exact type is accepted: an instance of a derived type makes
            // TypeModel.ThrowUnexpectedSubtype throw instead of writing a partial record.
            if(((object)a).GetType() != typeof(global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge)) TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge), ((object)a).GetType());
            string s0 = (string)a.itemName;
            if(s0 != null) {
              // Strings use the length-delimited wire type. An empty string is not null, so it is
              // still written as a zero-length field, while a null name writes nothing.
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)1, global::ProtoBuf.WireType.String, b);
              global::ProtoBuf.ProtoWriter.WriteString(s0, b);
            }
            float f0 = (float)a.itemKnowledge;
            // Negative zero compares equal to 0F, so -0.0F is not written and reads back as the
            // target's current value. NaN compares unequal and is written.
            if((f0 != 0F)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)2, global::ProtoBuf.WireType.Fixed32, b);
              global::ProtoBuf.ProtoWriter.WriteSingle(f0, b);
            }
            int i0 = (int)a.shownCount;
            // Int32 values go out as varints. Under protobuf encoding a negative count such as -1
            // is sign-extended to 64 bits and takes ten bytes.
            if((i0 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)3, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i0, b);
            }
            int i1 = (int)a.distractorsCount;
            if((i1 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)4, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i1, b);
            }
            long i2 = (long)a.learnedTimeStamp;
            if((i2 != (long)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)5, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt64(i2, b);
            }
		}
		/// <summary>
		/// Merges fields from the reader into a, or into a new ProtoItemKnowledge when a is null,
		/// and returns the instance that was filled. Fields absent from the stream keep their
		/// existing values, and when a field repeats, the last occurrence overwrites the earlier
		/// ones.
		/// </summary>
		private static global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge Read(global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge a, global::ProtoBuf.ProtoReader b) {
            int fieldNumber;
            // ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends
            // the loop. The reader must already be positioned within this record's bounds.
            while((fieldNumber = b.ReadFieldHeader()) > 0) {
              switch (fieldNumber) {
                case (int)1  : {
                  string x0 = default(string);
                  // The instance is created lazily on the first field and registered with
                  // NoteObject, so the reader's object tracking sees it before any member is
                  // assigned.
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x0 = b.ReadString();
                  // A null string from the reader leaves the existing name untouched instead of
                  // clearing it.
                  if(x0 != null) a.itemName = x0;
                  continue;
                }
                case (int)2  : {
                  float x1 = default(float);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x1 = b.ReadSingle();
                  a.itemKnowledge = x1;
                  continue;
                }
                case (int)3  : {
                  int x2 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x2 = b.ReadInt32();
                  a.shownCount = x2;
                  continue;
                }
                case (int)4  : {
                  int x3 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x3 = b.ReadInt32();
                  a.distractorsCount = x3;
                  continue;
                }
                case (int)5  : {
                  long x4 = default(long);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x4 = b.ReadInt64();
                  a.learnedTimeStamp = x4;
                  continue;
                }
                // Unknown field numbers are skipped rather than rejected, so data carrying extra
                // fields still reads. The instance is created here too, so a message made only of
                // unknown fields does not produce null.
                default  : {
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  b.SkipField();
                  continue;
                }
              }
            }
            // An empty message, where the loop runs zero times, still produces a non-null default
            // instance.
            if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
            return a;
		}
		/// <summary>
		/// Writes the three distractor counters as varint fields 1 to 3, each only when nonzero. A
		/// record whose counters are all zero produces an empty message.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Analysis.ProtoDistractorData a, global::ProtoBuf.ProtoWriter b) {
            if(((object)a).GetType() != typeof(global::QuateVia.Protobuf.Analysis.ProtoDistractorData)) TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Analysis.ProtoDistractorData), ((object)a).GetType());
            int i0 = (int)a.timesWronglySelected;
            if((i0 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)1, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i0, b);
            }
            int i1 = (int)a.timesAppearedInAllTrials;
            if((i1 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)2, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i1, b);
            }
            int i2 = (int)a.timesAppearedInCorrectTrial;
            if((i2 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)3, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i2, b);
            }
		}
		/// <summary>
		/// Follows the same merge rules as the item-knowledge reader: lazy creation, last
		/// occurrence wins, unknown fields skipped. For example, a stream holding only field 2 with
		/// value 4 yields a new record with timesAppearedInAllTrials set to 4 and the other two
		/// counters at their constructor values.
		/// </summary>
		private static global::QuateVia.Protobuf.Analysis.ProtoDistractorData Read(global::QuateVia.Protobuf.Analysis.ProtoDistractorData a, global::ProtoBuf.ProtoReader b) {
            int fieldNumber;
            while((fieldNumber = b.ReadFieldHeader()) > 0) {
              switch (fieldNumber) {
                case (int)1  : {
                  int x0 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDistractorData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x0 = b.ReadInt32();
                  a.timesWronglySelected = x0;
                  continue;
                }
                case (int)2  : {
                  int x1 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDistractorData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x1 = b.ReadInt32();
                  a.timesAppearedInAllTrials = x1;
                  continue;
                }
                case (int)3  : {
                  int x2 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDistractorData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x2 = b.ReadInt32();
                  a.timesAppearedInCorrectTrial = x2;
                  continue;
                }
                default  : {
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDistractorData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  b.SkipField();
                  continue;
                }
              }
            }
            if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDistractorData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
            return a;
		}
		/// <summary>
		/// Writes the name and five target and distractor counters as fields 1 to 6, skipping
		/// defaults, then writes one field-7 entry for each distractorData pair.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge a, global::ProtoBuf.ProtoWriter b) {
            if(((object)a).GetType() != typeof(global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge)) TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge), ((object)a).GetType());
            string s0 = (string)a.itemName;
            if(s0 != null) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)1, global::ProtoBuf.WireType.String, b);
              global::ProtoBuf.ProtoWriter.WriteString(s0, b);
            }
            int i0 = (int)a.timesAppearedAsTarget;
            if((i0 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)2, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i0, b);
            }
            int i1 = (int)a.timesCorrectAsTarget;
            if((i1 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)3, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i1, b);
            }
            int i2 = (int)a.timesAppearedAsDistractorInAllTrials;
            if((i2 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)4, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i2, b);
            }
            int i3 = (int)a.timesWronglySelectedAsDistractor;
            if((i3 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)5, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i3, b);
            }
            int i4 = (int)a.timesAppearedAsDistractorInCorrectTrial;
            if((i4 != (int)0)) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)6, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt32(i4, b);
            }
				// The map is encoded as a repeated field 7, one length-delimited sub-item per
				// key/value pair, in the dictionary's enumeration order. A null dictionary and an
				// empty one both write nothing, so the two cannot be told apart after reading.
				global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> l0 = (global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>)a.distractorData;
				if (l0 != null) {
					global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> l1 = l0;
					foreach (global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> y0 in l1) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, b);
              // StartSubItem is given null because the pair is a value type with no instance to
              // track. The returned token closes exactly this sub-item in EndSubItem.
              global::ProtoBuf.SubItemToken st0 = global::ProtoBuf.ProtoWriter.StartSubItem(null, b);
              // Overload resolution picks the Write for KeyValuePair<string, ProtoDistractorData>,
              // which runs inside the open sub-item.
              Write(y0, b);
              global::ProtoBuf.ProtoWriter.EndSubItem(st0, b);
					}
				}
		}
		/// <summary>
		/// Merges fields 1 to 6 like the other readers and adds field-7 pairs to the distractorData
		/// map. The instance is created lazily and an empty message returns a default instance.
		/// </summary>
		private static global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge Read(global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge a, global::ProtoBuf.ProtoReader b) {
            int fieldNumber;
            while((fieldNumber = b.ReadFieldHeader()) > 0) {
              switch (fieldNumber) {
                case (int)1  : {
                  string x0 = default(string);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x0 = b.ReadString();
                  if(x0 != null) a.itemName = x0;
                  continue;
                }
                case (int)2  : {
                  int x1 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x1 = b.ReadInt32();
                  a.timesAppearedAsTarget = x1;
                  continue;
                }
                case (int)3  : {
                  int x2 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x2 = b.ReadInt32();
                  a.timesCorrectAsTarget = x2;
                  continue;
                }
                case (int)4  : {
                  int x3 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x3 = b.ReadInt32();
                  a.timesAppearedAsDistractorInAllTrials = x3;
                  continue;
                }
                case (int)5  : {
                  int x4 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x4 = b.ReadInt32();
                  a.timesWronglySelectedAsDistractor = x4;
                  continue;
                }
                case (int)6  : {
                  int x5 = default(int);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x5 = b.ReadInt32();
                  a.timesAppearedAsDistractorInCorrectTrial = x5;
                  continue;
                }
                // The do/while consumes consecutive field-7 headers together. A later field-7 run
                // that is not adjacent re-enters this case and adds to the same dictionary.
                case (int)7  : {
                  Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> f0 = default(Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  // Existing entries are kept. New pairs go into the dictionary the target already
                  // holds, and a fresh dictionary is made only when the member is null.
                  f0 = a.distractorData;
                  Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> f5 = f0;
                  if(f0 == null) f0 = new global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>();
                  // The field number is kept so that TryReadFieldHeader advances only when the
                  // next header is also field 7. Otherwise it leaves that header for the outer
                  // loop.
                  int f1 = b.FieldNumber;
                  // Adding through ICollection calls Dictionary's Add, which throws
                  // ArgumentException when the key is already present, whether it appeared earlier
                  // in the stream or was in the dictionary before Read.
                  do {
                    Dictionary<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> f2 = f0;
                    KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> f3 = default(KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>);
                    SubItemToken t0 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                    // The pair starts as default and is filled by the KeyValuePair reader between
                    // StartSubItem and EndSubItem, which keep the reader within this entry's
                    // length.
                    KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> f4 = Read(f3, b);
                    global::ProtoBuf.ProtoReader.EndSubItem(t0, b);
                    ((ICollection<KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>>)f2).Add(f4);
                  } while (b.TryReadFieldHeader(f1));
                  // If the dictionary already belonged to the target, f5 becomes null and nothing
                  // is assigned, because the entries went into it in place. If a new dictionary
                  // was created, f5 holds it and it is stored. For example, with distractorData
                  // null and two entries read, a new two-entry dictionary is assigned to the
                  // member.
                  f5 = (object)f5 == (object)f0 ? null : f0;
                  if(f5 != null) a.distractorData = f5;
                  continue;
                }
                default  : {
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  b.SkipField();
                  continue;
                }
              }
            }
            if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
            return a;
		}
		/// <summary>
		/// Unlike most writers here, this one writes date and totalPlayTime every time, so even
		/// zero values take a header and a varint each.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState a, global::ProtoBuf.ProtoWriter b) {
            if(((object)a).GetType() != typeof(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState)) TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState), ((object)a).GetType());
            long i0 = (long)a.date;
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)1, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt64(i0, b);
            long i1 = (long)a.totalPlayTime;
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)2, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt64(i1, b);
            // Each dimension is written as its own field-3 varint, unpacked and in array order. A
            // null or empty array adds nothing.
            if((a.dimensions != null)) {
              short[] a0 = (short[])a.dimensions;
              for(int i2 = 0; i2 < a0.Length; i2++) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)3, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt16((short)a0[i2], b);
            }
          }
		}
		/// <summary>
		/// Merges date, totalPlayTime and dimensions into a, or into a new instance created on the
		/// first field. An empty message returns a default instance.
		/// </summary>
		private static global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState Read(global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState a, global::ProtoBuf.ProtoReader b) {
            int fieldNumber;
            while((fieldNumber = b.ReadFieldHeader()) > 0) {
              switch (fieldNumber) {
                case (int)1  : {
                  long x0 = default(long);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x0 = b.ReadInt64();
                  a.date = x0;
                  continue;
                }
                case (int)2  : {
                  long x1 = default(long);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x1 = b.ReadInt64();
                  a.totalPlayTime = x1;
                  continue;
                }
                // Field 3 appends to whatever dimensions array the target already holds instead of
                // replacing it.
                case (int)3  : {
                  short[] x2 = default(short[]);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x2 = (short[])a.dimensions;
                  global::System.Collections.Generic.List<short> v0;
                  // Both encodings of a repeated short are accepted. A non-String wire type means
                  // unpacked elements, each with its own header. WireType.String means a packed
                  // run of varints inside one length-delimited block.
                  if((((global::ProtoBuf.WireType)(b.WireType)) != global::ProtoBuf.WireType.String)) {
                    int v1 = b.FieldNumber;
                    v0 = new global::System.Collections.Generic.List<short>();
                    // Reads the current element, then continues while the next header is field 3
                    // again.
                    do {
                    v0.Add(b.ReadInt16());
                    } while (b.TryReadFieldHeader(v1));
                  } else {
                      v0 = new List<short>();
                      SubItemToken st0 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                      // HasSubValue reports whether bytes remain inside the packed block, so the
                      // loop stops at the block's length limit.
                      while (global::ProtoBuf.ProtoReader.HasSubValue(WireType.Variant, b))
                      {
                        v0.Add(b.ReadInt16());
                      }
                      global::ProtoBuf.ProtoReader.EndSubItem(st0, b);
                  }
                  // The result is a new array whose length is the old length plus the count just
                  // read, with the old values first. For example, an existing {1, 2} followed by a
                  // packed block {3, 4, 5} gives v3 = 2 and a five-element array {1, 2, 3, 4, 5}.
                  int v3 = x2 == null ? 0 : x2.Length;
                  short[] v2 = new short[v3 + v0.Count];
                  if(v3 != 0) x2.CopyTo(v2, 0);
                  v0.CopyTo(v2, v3);
                  v0 = null;
                  x2 = v2;
                  // x2 is never null here, so each field-3 run replaces the member with the
                  // combined array.
                  if(x2 != null) a.dimensions = x2;
                  continue;
                }
                default  : {
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  b.SkipField();
                  continue;
                }
              }
            }
            if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
            return a;
		}
		/// <summary>
		/// Writes moduleName only when it is not null, and writes totalModuleTime every time, even
		/// at zero. There is no runtime subtype check here, and a is dereferenced directly, so a
		/// must not be null.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Analysis.ProtoModuleTime a, global::ProtoBuf.ProtoWriter b) {
            string s0 = (string)a.moduleName;
            if(s0 != null) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)1, global::ProtoBuf.WireType.String, b);
              global::ProtoBuf.ProtoWriter.WriteString(s0, b);
            }
            long i0 = (long)a.totalModuleTime;
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)2, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt64(i0, b);
		}
		/// <summary>
		/// This reader never creates an instance: it assigns directly into a and returns a as
		/// given. Callers must pass a non-null target whenever the stream holds any field, and an
		/// empty message returns a unchanged, even when a is null.
		/// </summary>
		private static global::QuateVia.Protobuf.Analysis.ProtoModuleTime Read(global::QuateVia.Protobuf.Analysis.ProtoModuleTime a, global::ProtoBuf.ProtoReader b) {
            int fieldNumber;
            while((fieldNumber = b.ReadFieldHeader()) > 0) {
              switch (fieldNumber) {
                case (int)1  : {
                  string x0 = default(string);
                  x0 = b.ReadString();
                  if(x0 != null) a.moduleName = x0;
                  continue;
                }
                case (int)2  : {
                  long x1 = default(long);
                  x1 = b.ReadInt64();
                  a.totalModuleTime = x1;
                  continue;
                }
                default  : {
                  b.SkipField();
                  continue;
                }
              }
            }
            return a;
		}
		/// <summary>
		/// Leaves out itemName when it is null but writes knowledgePercent as Fixed32 on every
		/// call, even at 0F.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData a, global::ProtoBuf.ProtoWriter b) {
            if(((object)a).GetType() != typeof(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData)) TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData), ((object)a).GetType());
            string s0 = (string)a.itemName;
            if(s0 != null) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)1, global::ProtoBuf.WireType.String, b);
              global::ProtoBuf.ProtoWriter.WriteString(s0, b);
            }
            float i0 = (float)a.knowledgePercent;
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)2, global::ProtoBuf.WireType.Fixed32, b);
              global::ProtoBuf.ProtoWriter.WriteSingle(i0, b);
		}
		/// <summary>
		/// Creates the target lazily on the first field and merges the item name and percentage,
		/// with the last occurrence winning. An empty message yields a new default instance.
		/// </summary>
		private static global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData Read(global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData a, global::ProtoBuf.ProtoReader b) {
            int fieldNumber;
            while((fieldNumber = b.ReadFieldHeader()) > 0) {
              switch (fieldNumber) {
                case (int)1  : {
                  string x0 = default(string);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x0 = b.ReadString();
                  if(x0 != null) a.itemName = x0;
                  continue;
                }
                case (int)2  : {
                  float x1 = default(float);
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  x1 = b.ReadSingle();
                  a.knowledgePercent = x1;
                  continue;
                }
                default  : {
                  if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  b.SkipField();
                  continue;
                }
              }
            }
            if(a == null) { a = new global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
            return a;
		}
		/// <summary>
		/// Writes each entry of the levels dictionary as a field-1 sub-item in enumeration order.
		/// Nothing is written when the dictionary is null or empty.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayedLevels a, global::ProtoBuf.ProtoWriter b) {
            if(((object)a).GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevels)) TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevels), ((object)a).GetType());
				global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> l0 = (global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>)a.levels;
				if (l0 != null) {
					global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> l1 = l0;
					foreach (global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> y0 in l1) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, b);
              // Null is passed because the entry is a KeyValuePair value. The token returned here
              // must be the one handed to EndSubItem.
              global::ProtoBuf.SubItemToken st0 = global::ProtoBuf.ProtoWriter.StartSubItem(null, b);
              Write(y0, b);
              global::ProtoBuf.ProtoWriter.EndSubItem(st0, b);
					}
				}
		}
		/// <summary>
		/// Reads field-1 entries into levels by the same rules as the distractor map. Entries are
		/// added to an existing dictionary, a new dictionary is created and assigned only when the
		/// member was null, and a duplicate key makes Add throw.
		/// </summary>
		private static global::QuateVia.Protobuf.Player.ProtoPlayedLevels Read(global::QuateVia.Protobuf.Player.ProtoPlayedLevels a, global::ProtoBuf.ProtoReader b) {
            int fieldNumber;
            while((fieldNumber = b.ReadFieldHeader()) > 0) {
              switch (fieldNumber) {
                case (int)1  : {
                  Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> f0 = default(Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>);
                  if(a == null) { a = new global::QuateVia.Protobuf.Player.ProtoPlayedLevels(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  f0 = a.levels;
                  Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> f5 = f0;
                  if(f0 == null) f0 = new global::System.Collections.Generic.Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>();
                  int f1 = b.FieldNumber;
                  do {
                    Dictionary<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> f2 = f0;
                    KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> f3 = default(KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>);
                    SubItemToken t0 = global::ProtoBuf.ProtoReader.StartSubItem(b);
                    KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> f4 = Read(f3, b);
                    global::ProtoBuf.ProtoReader.EndSubItem(t0, b);
                    ((ICollection<KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>>)f2).Add(f4);
                  } while (b.TryReadFieldHeader(f1));
                  // A null f5 means the entries went into the target's own dictionary, so nothing
                  // needs to be assigned.
                  f5 = (object)f5 == (object)f0 ? null : f0;
                  if(f5 != null) a.levels = f5;
                  continue;
                }
                default  : {
                  if(a == null) { a = new global::QuateVia.Protobuf.Player.ProtoPlayedLevels(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
                  b.SkipField();
                  continue;
                }
              }
            }
            if(a == null) { a = new global::QuateVia.Protobuf.Player.ProtoPlayedLevels(); global::ProtoBuf.ProtoReader.NoteObject(a, b); }
            return a;
		}
		/// <summary>
		/// Writes levelName when it is not null, then timesTried and timesPassedOrSkipped every
		/// time as varint fields 2 and 3, then each levelResults element as a field-4 sub-item in
		/// list order.
		/// </summary>
		private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayedLevel a, global::ProtoBuf.ProtoWriter b) {
            if(((object)a).GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevel)) TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayedLevel), ((object)a).GetType());
            string s0 = (string)a.levelName;
            if(s0 != null) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)1, global::ProtoBuf.WireType.String, b);
              global::ProtoBuf.ProtoWriter.WriteString(s0, b);
            }
            short i0 = (short)a.timesTried;
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)2, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt16(i0, b);
            short i1 = (short)a.timesPassedOrSkipped;
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)3, global::ProtoBuf.WireType.Variant, b);
              global::ProtoBuf.ProtoWriter.WriteInt16(i1, b);
				// levelResults is handled as a List, and a null list writes no field 4.
				List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult> l0 = (global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult>)(global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult>)a.levelResults;
				if (l0 != null) {
					List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult> l1 = (List<global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult>)l0;
					foreach (global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult y0 in l1) {
              global::ProtoBuf.ProtoWriter.WriteFieldHeader((int)4, global::ProtoBuf.WireType.String, b);
              // Unlike the dictionary entries, this passes the result object itself to
              // StartSubItem, giving the writer the instance for that sub-item. The token is
              // closed by the matching EndSubItem after the element is written.
              global::ProtoBuf.SubItemToken st0 = global::ProtoBuf.ProtoWriter.StartSubItem(y0, b);
              Write(y0, b);
              global::ProtoBuf.ProtoWriter.EndSubItem(st0, b);
					}
				}
		}
	}
}
