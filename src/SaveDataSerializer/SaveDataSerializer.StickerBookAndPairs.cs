/*
 * Writes and reads the sticker book by hand with protobuf-net's ProtoWriter and ProtoReader, along
 * with the key/value pair messages that dictionary entries are stored as. Each Write first checks
 * the exact runtime type. It then writes fields in number order, leaves out null references, and
 * wraps every nested message in StartSubItem/EndSubItem. Each Read loops over field headers until
 * the message ends, creates its target on the first field, appends repeated fields to any list
 * already present, and skips unknown fields. The pair overloads share WriteKey, WriteValue,
 * ReadPair and ReadMessage, passing method groups that overload resolution binds to the matching
 * value type.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;

namespace SaveDataSerializer {
/// <summary>
/// The sticker book and the key/value pairs that dictionary members are written as. A pair is a
/// message with the key in field 1 and the value in field 2, the layout protobuf-net gives maps.
/// </summary>
public sealed partial class SaveDataSerializer : TypeModel {
    /// <summary>
    /// Writes the pages as repeated field 1, then the available sticker IDs as field 2. A null list
    /// and an empty list both produce no bytes for that field.
    /// </summary>
    private static void Write(ProtoStickerBook a, ProtoWriter b)
    {
        // Calling GetType on a null book throws, so callers must pass an instance.
        Type type = a.GetType();
        // Only the exact type is written; any subclass goes to ThrowUnexpectedSubtype instead.
        if (type != typeof(ProtoStickerBook))
        {
            ThrowUnexpectedSubtype(typeof(ProtoStickerBook), type);
        }
        List<ProtoStickerBook.ProtoStickerBookPage> pages = a.pages;
        if (pages != null)
        {
            foreach (ProtoStickerBook.ProtoStickerBookPage page in pages)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, b);
                // The token from StartSubItem must reach the matching EndSubItem, which closes the
                // page's length-delimited block.
                SubItemToken token = ProtoWriter.StartSubItem(page, b);
                Write(page, b);
                ProtoWriter.EndSubItem(token, b);
            }
        }
        List<int> availableStickers = a.availableStickers;
        if (availableStickers != null)
        {
            foreach (int stickerID in availableStickers)
            {
                // Unpacked, one header an ID, as the other int lists of this model.
                ProtoWriter.WriteFieldHeader(2, WireType.Variant, b);
                ProtoWriter.WriteInt32(stickerID, b);
            }
        }
    }
    /// <summary>
    /// The incoming book may be null, and fields are merged into it when it is not.
    /// </summary>
    private static ProtoStickerBook Read(ProtoStickerBook a, ProtoReader b)
    {
        int fieldNumber;
        // ReadFieldHeader returns 0 at the end of the current message, which is the only way this
        // loop ends.
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            // The target is created before any field is stored, so the assignments below always
            // have an instance to write to.
            a = CreateIfNull(a, b);
            switch (fieldNumber)
            {
                case 1:
                {
                    List<ProtoStickerBook.ProtoStickerBookPage> existing = a.pages;
                    // Reusing the existing list makes a second read into the same book append
                    // pages rather than replace them.
                    List<ProtoStickerBook.ProtoStickerBookPage> list = existing ?? new List<ProtoStickerBook.ProtoStickerBookPage>();
                    // The field number is saved so that TryReadFieldHeader below only consumes a
                    // following header with the same number.
                    int field = b.FieldNumber;
                    do
                    {
                        SubItemToken token = ProtoReader.StartSubItem(b);
                        // Casting null picks the page overload and gives each element a fresh
                        // instance.
                        list.Add(Read((ProtoStickerBook.ProtoStickerBookPage)null, b));
                        ProtoReader.EndSubItem(token, b);
                    } while (b.TryReadFieldHeader(field));
                    // The list is assigned only when it was newly made here, since an existing one
                    // was filled in place.
                    if (!ReferenceEquals(existing, list))
                    {
                        a.pages = list;
                    }
                    break;
                }
                case 2:
                {
                    List<int> existing = a.availableStickers;
                    List<int> list = existing ?? new List<int>();
                    // Both the unpacked form that Write gives and a packed block are read.
                    if (b.WireType != WireType.String)
                    {
                        int field = b.FieldNumber;
                        do
                        {
                            // For example, IDs 3 and 7 written by Write arrive as two field-2
                            // varint headers, and both are read by this loop.
                            list.Add(b.ReadInt32());
                        } while (b.TryReadFieldHeader(field));
                    }
                    else
                    {
                        SubItemToken token = ProtoReader.StartSubItem(b);
                        // A packed block holds the same varints under one length prefix, and
                        // HasSubValue stops at that length.
                        while (ProtoReader.HasSubValue(WireType.Variant, b))
                        {
                            list.Add(b.ReadInt32());
                        }
                        ProtoReader.EndSubItem(token, b);
                    }
                    if (!ReferenceEquals(existing, list))
                    {
                        a.availableStickers = list;
                    }
                    break;
                }
                default:
                    b.SkipField();
                    break;
            }
        }
        // Repeated after the loop because the body never runs for a message with no fields, which
        // would otherwise leave a as it was passed.
        return CreateIfNull(a, b);
    }
    /// <summary>
    /// Writes the background as field 1 and each sticker as a nested field-2 message.
    /// </summary>
    private static void Write(ProtoStickerBook.ProtoStickerBookPage a, ProtoWriter b)
    {
        Type type = a.GetType();
        if (type != typeof(ProtoStickerBook.ProtoStickerBookPage))
        {
            ThrowUnexpectedSubtype(typeof(ProtoStickerBook.ProtoStickerBookPage), type);
        }
        string pageBackground = a.pageBackground;
        if (pageBackground != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, b);
            ProtoWriter.WriteString(pageBackground, b);
        }
        List<ProtoStickerBook.ProtoSticker> stickers = a.stickers;
        if (stickers != null)
        {
            foreach (ProtoStickerBook.ProtoSticker sticker in stickers)
            {
                ProtoWriter.WriteFieldHeader(2, WireType.String, b);
                SubItemToken token = ProtoWriter.StartSubItem(sticker, b);
                Write(sticker, b);
                ProtoWriter.EndSubItem(token, b);
            }
        }
    }
    private static ProtoStickerBook.ProtoStickerBookPage Read(ProtoStickerBook.ProtoStickerBookPage a, ProtoReader b)
    {
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            a = CreateIfNull(a, b);
            switch (fieldNumber)
            {
                case 1:
                {
                    // A null string does not overwrite a background that is already set.
                    string pageBackground = b.ReadString();
                    if (pageBackground != null)
                    {
                        a.pageBackground = pageBackground;
                    }
                    break;
                }
                case 2:
                {
                    List<ProtoStickerBook.ProtoSticker> existing = a.stickers;
                    List<ProtoStickerBook.ProtoSticker> list = existing ?? new List<ProtoStickerBook.ProtoSticker>();
                    int field = b.FieldNumber;
                    do
                    {
                        SubItemToken token = ProtoReader.StartSubItem(b);
                        // A fresh sticker is read for every element, as with the pages above.
                        list.Add(Read((ProtoStickerBook.ProtoSticker)null, b));
                        ProtoReader.EndSubItem(token, b);
                    } while (b.TryReadFieldHeader(field));
                    if (!ReferenceEquals(existing, list))
                    {
                        a.stickers = list;
                    }
                    break;
                }
                default:
                    b.SkipField();
                    break;
            }
        }
        return CreateIfNull(a, b);
    }
    private static void Write(ProtoStickerBook.ProtoSticker a, ProtoWriter b)
    {
        Type type = a.GetType();
        if (type != typeof(ProtoStickerBook.ProtoSticker))
        {
            ThrowUnexpectedSubtype(typeof(ProtoStickerBook.ProtoSticker), type);
        }
        // The obsolete name is still written when set, so older books keep it.
        string stickerName = a.stickerName;
        if (stickerName != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, b);
            ProtoWriter.WriteString(stickerName, b);
        }
        // Position is nested as field 2 and is omitted when null.
        global::QuateVia.Protobuf.GameObject.ProtoVector3 position = a.position;
        if (position != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, b);
            SubItemToken token = ProtoWriter.StartSubItem(position, b);
            Write(position, b);
            ProtoWriter.EndSubItem(token, b);
        }
        // The ID is written even when it is 0, unlike the reference fields above.
        int stickerID = a.stickerID;
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
        ProtoWriter.WriteInt32(stickerID, b);
    }
    private static ProtoStickerBook.ProtoSticker Read(ProtoStickerBook.ProtoSticker a, ProtoReader b)
    {
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            a = CreateIfNull(a, b);
            switch (fieldNumber)
            {
                case 1:
                {
                    string stickerName = b.ReadString();
                    if (stickerName != null)
                    {
                        a.stickerName = stickerName;
                    }
                    break;
                }
                case 2:
                {
                    SubItemToken token = ProtoReader.StartSubItem(b);
                    // Passing the current position lets an existing vector be filled in rather
                    // than replaced.
                    global::QuateVia.Protobuf.GameObject.ProtoVector3 position = Read(a.position, b);
                    ProtoReader.EndSubItem(token, b);
                    if (position != null)
                    {
                        a.position = position;
                    }
                    break;
                }
                case 3:
                    // If field 3 occurs more than once, the last value wins.
                    a.stickerID = b.ReadInt32();
                    break;
                default:
                    b.SkipField();
                    break;
            }
        }
        return CreateIfNull(a, b);
    }

    // Pairs. A null string key or value is left out; a message value is a nested sub-message.

    private static void WriteKey(string key, ProtoWriter b)
    {
        if (key != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, b);
            ProtoWriter.WriteString(key, b);
        }
    }
    /// <summary>
    /// Writes field 2 of a pair with a message value: the value's own Write between the sub-item
    /// marks. A null value is left out.
    /// </summary>
    private static void WriteValue<T>(T value, ProtoWriter b, Action<T, ProtoWriter> write)
    {
        if (value != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, b);
            SubItemToken token = ProtoWriter.StartSubItem(value, b);
            write(value, b);
            ProtoWriter.EndSubItem(token, b);
        }
    }
    /// <summary>
    /// Reads a pair whose key is a string: field 1 into the key, field 2 through readValue. The
    /// pair that comes in gives the starting key and value, so a field missing from the stream
    /// keeps them.
    /// </summary>
    private static KeyValuePair<string, T> ReadPair<T>(KeyValuePair<string, T> pair, ProtoReader b, Func<T, ProtoReader, T> readValue)
    {
        string key = pair.Key;
        T value = pair.Value;
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    // If ReadString returns null, the key read so far is kept.
                    key = b.ReadString() ?? key;
                    break;
                case 2:
                    // Handing the current value to readValue lets a message value be merged rather
                    // than replaced when field 2 repeats.
                    value = readValue(value, b);
                    break;
                default:
                    b.SkipField();
                    break;
            }
        }
        return new KeyValuePair<string, T>(key, value);
    }
    /// <summary>
    /// The sub-item bounds make the value's own field loop stop at the end of the nested message
    /// instead of consuming the pair's remaining fields.
    /// </summary>
    private static T ReadMessage<T>(T value, ProtoReader b, Func<T, ProtoReader, T> read)
    {
        SubItemToken token = ProtoReader.StartSubItem(b);
        value = read(value, b);
        ProtoReader.EndSubItem(token, b);
        return value;
    }

    private static void Write(KeyValuePair<string, string> a, ProtoWriter b)
    {
        WriteKey(a.Key, b);
        if (a.Value != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, b);
            ProtoWriter.WriteString(a.Value, b);
        }
    }
    private static KeyValuePair<string, string> Read(KeyValuePair<string, string> a, ProtoReader b)
    {
        // A null string keeps the previous value.
        return ReadPair(a, b, (value, reader) => reader.ReadString() ?? value);
    }
    private static void Write(KeyValuePair<string, byte[]> a, ProtoWriter b)
    {
        WriteKey(a.Key, b);
        if (a.Value != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, b);
            ProtoWriter.WriteBytes(a.Value, b);
        }
    }
    private static KeyValuePair<string, byte[]> Read(KeyValuePair<string, byte[]> a, ProtoReader b)
    {
        // AppendBytes adds the incoming bytes to any array already held in the pair instead of
        // replacing it.
        return ReadPair(a, b, (value, reader) => ProtoReader.AppendBytes(value, reader));
    }
    /// <summary>
    /// The only pair with a number key: the key is a varint and is always written, 0 included.
    /// </summary>
    private static void Write(KeyValuePair<long, ProtoUser> a, ProtoWriter b)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
        ProtoWriter.WriteInt64(a.Key, b);
        // The Write method group binds to the ProtoUser overload through the delegate type of
        // WriteValue.
        WriteValue(a.Value, b, Write);
    }
    private static KeyValuePair<long, ProtoUser> Read(KeyValuePair<long, ProtoUser> a, ProtoReader b)
    {
        long key = a.Key;
        ProtoUser value = a.Value;
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    // A long key has no null case, so the last field-1 value simply wins.
                    key = b.ReadInt64();
                    break;
                case 2:
                    // Read binds to the ProtoUser overload because the value type of ReadMessage
                    // is ProtoUser.
                    value = ReadMessage(value, b, Read);
                    break;
                default:
                    b.SkipField();
                    break;
            }
        }
        return new KeyValuePair<long, ProtoUser>(key, value);
    }
    /// <summary>
    /// ProtoModuleTime is a struct, so its value is always written.
    /// </summary>
    private static void Write(KeyValuePair<string, ProtoModuleTime> a, ProtoWriter b)
    {
        WriteKey(a.Key, b);
        // There is no null check here, unlike WriteValue, so field 2 is always present, including
        // for a default struct value.
        ProtoWriter.WriteFieldHeader(2, WireType.String, b);
        // The sub-item is opened with a null instance, and the struct is then written inside it by
        // its own Write overload.
        SubItemToken token = ProtoWriter.StartSubItem(null, b);
        Write(a.Value, b);
        ProtoWriter.EndSubItem(token, b);
    }
    private static KeyValuePair<string, ProtoModuleTime> Read(KeyValuePair<string, ProtoModuleTime> a, ProtoReader b)
    {
        // ReadMessage returns the updated struct copy, and ReadPair stores that copy in the new
        // pair.
        return ReadPair(a, b, (value, reader) => ReadMessage(value, reader, Read));
    }
    /// <summary>
    /// This overload and the three after it differ only in value type. Each binds Write and Read to
    /// the overload for its own value type and omits the value when it is null.
    /// </summary>
    private static void Write(KeyValuePair<string, ProtoItemKnowledge> a, ProtoWriter b)
    {
        WriteKey(a.Key, b);
        WriteValue(a.Value, b, Write);
    }
    private static KeyValuePair<string, ProtoItemKnowledge> Read(KeyValuePair<string, ProtoItemKnowledge> a, ProtoReader b)
    {
        return ReadPair(a, b, (value, reader) => ReadMessage(value, reader, Read));
    }
    private static void Write(KeyValuePair<string, ProtoItemDistractorKnowledge> a, ProtoWriter b)
    {
        WriteKey(a.Key, b);
        WriteValue(a.Value, b, Write);
    }
    private static KeyValuePair<string, ProtoItemDistractorKnowledge> Read(KeyValuePair<string, ProtoItemDistractorKnowledge> a, ProtoReader b)
    {
        return ReadPair(a, b, (value, reader) => ReadMessage(value, reader, Read));
    }
    private static void Write(KeyValuePair<string, ProtoDistractorData> a, ProtoWriter b)
    {
        WriteKey(a.Key, b);
        WriteValue(a.Value, b, Write);
    }
    private static KeyValuePair<string, ProtoDistractorData> Read(KeyValuePair<string, ProtoDistractorData> a, ProtoReader b)
    {
        return ReadPair(a, b, (value, reader) => ReadMessage(value, reader, Read));
    }
    private static void Write(KeyValuePair<string, ProtoPlayedLevel> a, ProtoWriter b)
    {
        WriteKey(a.Key, b);
        WriteValue(a.Value, b, Write);
    }
    private static KeyValuePair<string, ProtoPlayedLevel> Read(KeyValuePair<string, ProtoPlayedLevel> a, ProtoReader b)
    {
        // Field 1 is read as a string key, and field 2 is read through ReadMessage into a played
        // level merged with the incoming one.
        return ReadPair(a, b, (value, reader) => ReadMessage(value, reader, Read));
    }
}
}
