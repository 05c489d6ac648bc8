/*
 * Hand-written protobuf-net encoders and decoders for three message types: player groups, progress
 * overviews and user records, added as overloads on the SaveDataSerializer type model. Each Write
 * emits fields in ascending field-number order and skips null references. It also skips most zero
 * scalars, so on read an absent field leaves the property at whatever the instance already holds.
 * Each Read loops over field headers until the reader reports the end of the current message,
 * creating the target lazily and registering it with NoteObject before assigning anything. Nested
 * items (map entries and group rights) are framed by balanced StartSubItem/EndSubItem pairs, and
 * their bodies go to other Write/Read overloads on the same model.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using lib = ProtoBuf.Serializers;
using ProtoBuf.Meta;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using QuateVia.Protobuf;

//Serializer file with custom serialization code for
//the most frequently used client objects - saved games and user login
namespace SaveDataSerializer {
public sealed partial class SaveDataSerializer : TypeModel
{
    private static void Write(ProtoPlayerGroup obj, ProtoWriter dest) {
        // A runtime subclass is passed to ThrowUnexpectedSubtype instead of being encoded as if it
        // were exactly ProtoPlayerGroup.
        if (obj.GetType() != typeof(ProtoPlayerGroup)) ThrowUnexpectedSubtype(typeof(ProtoPlayerGroup), obj.GetType());
        string tmpGroupName = obj.groupName; if(tmpGroupName!=null) {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(tmpGroupName, dest);
        }
        // Repeated IDs are written unpacked, one header per element: IDs [5, 7] become 0x10, 5,
        // 0x10, 7, because field 2 with wire type Variant gives a header of (2<<3)|0 = 16. An
        // empty list writes nothing, so a reader cannot tell it apart from null.
        List<long> tmpPlayerIDs = obj.playerIDs; if(tmpPlayerIDs!=null) {
            foreach(long obj2 in tmpPlayerIDs) {
                ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
                ProtoWriter.WriteInt64(obj2, dest);
            }
        }
        // groupID is written even when zero, unlike isShared below: a zero ID still costs a header
        // byte 0x18 and a value byte 0x00.
        long tmpGroupID = obj.groupID;
        ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
        ProtoWriter.WriteInt64(tmpGroupID, dest);
        // false is omitted, so on read isShared keeps the value already on the instance.
        bool tmpIsShared = obj.isShared; if(tmpIsShared) {
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(tmpIsShared, dest);
        }
    }
    /// <summary>
    /// obj may be null, giving a new instance, or an existing group to merge into. Scalar fields
    /// overwrite, while repeated fields append to what is already there.
    /// </summary>
    private static ProtoPlayerGroup Read(ProtoPlayerGroup obj, ProtoReader source) {
        int fieldNumber;
        // ReadFieldHeader returns 0 at the end of the message or at the boundary of the enclosing
        // sub-item, which ends the loop.
        while((fieldNumber = source.ReadFieldHeader())>0) switch(fieldNumber) {
            case 1: {
                // The instance is created only when the first field arrives and is registered with
                // the reader through NoteObject before any of its members are set.
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoPlayerGroup(), source);}
                string tmp = source.ReadString();
                // A null result leaves any existing groupName in place.
                if(tmp!=null) obj.groupName = tmp;
                break;
            }
            case 2: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoPlayerGroup(), source);}
                // Both layouts of a repeated integer are accepted: unpacked (a Variant per
                // element) and packed (a single length-delimited block of varints), since a
                // protobuf reader has to handle either.
                List<long> colTmp = obj.playerIDs, colTmpOrig = colTmp; if(colTmp==null) colTmp = new List<long>(); if(source.WireType!=WireType.String) {
                    // TryReadFieldHeader consumes the next header only if it carries the same
                    // field number, so a run of consecutive elements is read in one pass. Any
                    // other header is left for the outer loop.
                    int fieldNumber2 = source.FieldNumber; do {
                        colTmp.Add(source.ReadInt64());
                    } while(source.TryReadFieldHeader(fieldNumber2));
                } else {
                    SubItemToken subTokenPlayerIDs = ProtoReader.StartSubItem(source);
                    while(ProtoReader.HasSubValue(WireType.Variant, source)) colTmp.Add(source.ReadInt64());
                    ProtoReader.EndSubItem(subTokenPlayerIDs, source);
                }
                // When obj already had a list, elements were appended to it in place and no
                // reassignment is needed; only a freshly created list is stored. Decoding stream
                // IDs [2] into a group holding [1] yields [1, 2].
                colTmp = colTmp == colTmpOrig ? null : colTmp; if(colTmp != null) obj.playerIDs = colTmp;
                break;
            }
            case 3: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoPlayerGroup(), source);}
                long tmp = source.ReadInt64();
                obj.groupID = tmp;
                break;
            }
            case 4: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoPlayerGroup(), source);}
                bool tmp = source.ReadBoolean();
                obj.isShared = tmp;
                break;
            }
            default: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoPlayerGroup(), source);}
                // Unknown field numbers are skipped, so payloads carrying extra fields still
                // decode.
                source.SkipField(); 
                break;
            }
        }
        // A message with no fields at all still returns a non-null instance.
        if(obj==null) {ProtoReader.NoteObject(obj = new ProtoPlayerGroup(), source);}
        return obj;
    }
    /// <summary>
    /// Every scalar here is omitted when zero, including the float. Since -0.0f compares equal to
    /// 0, a negative zero is also omitted and reads back as the default.
    /// </summary>
    private static void Write(ProtoProgressOverview obj, ProtoWriter dest) {
        if (obj.GetType() != typeof(ProtoProgressOverview)) ThrowUnexpectedSubtype(typeof(ProtoProgressOverview), obj.GetType());
        // A non-null but empty array is still written, as a header plus a zero length.
        byte[] tmpPlayerPicture = obj.playerPicture; if(tmpPlayerPicture!=null) {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteBytes(tmpPlayerPicture, dest);
        }
        long tmpTotalPlayTime = obj.totalPlayTime; if(tmpTotalPlayTime!=((long)0)) {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteInt64(tmpTotalPlayTime, dest);
        }
        long tmpTotalLevelTime = obj.totalLevelTime; if(tmpTotalLevelTime!=((long)0)) {
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
            ProtoWriter.WriteInt64(tmpTotalLevelTime, dest);
        }
        float tmpTotalCorrectPercentage = obj.totalCorrectPercentage; if(tmpTotalCorrectPercentage!=((float)0)) {
            // Fixed32 always takes four bytes for the single, whatever its value.
            ProtoWriter.WriteFieldHeader(4, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(tmpTotalCorrectPercentage, dest);
        }
        long tmpTimeStamp = obj.timeStamp; if(tmpTimeStamp!=((long)0)) {
            ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
            ProtoWriter.WriteInt64(tmpTimeStamp, dest);
        }
        // Each dictionary entry becomes its own length-delimited sub-message under field 6, with
        // the body written by the KeyValuePair<string, string> overload. Null is passed to
        // StartSubItem because the pair is a struct with no reference identity.
        Dictionary<string, string> tmpStringsMap = obj.stringsMap; if(tmpStringsMap!=null) {
            foreach(KeyValuePair<string, string> obj2 in tmpStringsMap) {
                ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
                SubItemToken tok = ProtoWriter.StartSubItem(null, dest); Write(obj2, dest); ProtoWriter.EndSubItem(tok, dest);
            }
        }
        int tmpPlayerStatsDataVersion = obj.playerStatsDataVersion; if(tmpPlayerStatsDataVersion!=0) {
            ProtoWriter.WriteFieldHeader(7, WireType.Variant, dest);
            ProtoWriter.WriteInt32(tmpPlayerStatsDataVersion, dest);
        }
        // Same entry framing as stringsMap, under field 8 with byte-array values.
        Dictionary<string, byte[]> tmpVaryingData = obj.varyingData; if(tmpVaryingData!=null) {
            foreach(KeyValuePair<string, byte[]> obj2 in tmpVaryingData) {
                ProtoWriter.WriteFieldHeader(8, WireType.String, dest);
                SubItemToken tok = ProtoWriter.StartSubItem(null, dest); Write(obj2, dest); ProtoWriter.EndSubItem(tok, dest);
            }
        }
    }
    /// <summary>
    /// Same merge rules as the group reader: scalars overwrite, maps add entries, and the picture
    /// bytes are handed to AppendBytes together with their current value.
    /// </summary>
    private static ProtoProgressOverview Read(ProtoProgressOverview obj, ProtoReader source) {
        int fieldNumber;
        while((fieldNumber = source.ReadFieldHeader())>0) switch(fieldNumber) {
            case 1: {
                byte[] tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                // The current array is passed in and protobuf-net appends the incoming payload to
                // it, so an existing picture is extended rather than replaced.
                tmp = ProtoReader.AppendBytes(obj.playerPicture, source);
                if(tmp!=null) obj.playerPicture = tmp;
                break;
            }
            case 2: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                tmp = source.ReadInt64();
                obj.totalPlayTime = tmp;
                break;
            }
            case 3: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                tmp = source.ReadInt64();
                obj.totalLevelTime = tmp;
                break;
            }
            case 4: {
                float tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                tmp = source.ReadSingle();
                obj.totalCorrectPercentage = tmp;
                break;
            }
            case 5: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                tmp = source.ReadInt64();
                obj.timeStamp = tmp;
                break;
            }
            case 6: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                // Reuses an existing dictionary in place and creates one only when none is
                // present; see the reassignment rule below.
                Dictionary<string, string> colTmp = obj.stringsMap, colTmpOrig = colTmp; if(colTmp==null) colTmp = new Dictionary<string, string>();
                // Map entries arrive as repeated field-6 sub-messages; TryReadFieldHeader keeps
                // consuming them while they are consecutive.
                int fieldNumber2 = source.FieldNumber; do {
                    // Each entry starts from a default pair, so a key or value missing from the
                    // entry stays null.
                    Dictionary<string, string> dict = colTmp; KeyValuePair<string, string> kv = default(KeyValuePair<string, string>);
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    // The body inside the sub-item is decoded by the KeyValuePair<string, string>
                    // Read overload.
                    KeyValuePair<string, string> tmpDictItem = Read(kv, source);
                    // The pair is added after the entry is closed, through ICollection.Add. On
                    // Dictionary that throws ArgumentException for a duplicate key, whether the
                    // repeat is within the stream or the key was already in the existing
                    // dictionary.
                    ProtoReader.EndSubItem(token, source);
                    ((ICollection<KeyValuePair<string, string>>)dict).Add(tmpDictItem);
                } while(source.TryReadFieldHeader(fieldNumber2));
                // A new dictionary is assigned only if one had to be created. An existing one was
                // filled in place.
                colTmp = colTmp == colTmpOrig ? null : colTmp; if(colTmp != null) obj.stringsMap = colTmp;
                break;
            }
            case 7: {
                int tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                tmp = source.ReadInt32();
                obj.playerStatsDataVersion = tmp;
                break;
            }
            case 8: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                Dictionary<string, byte[]> colTmp = obj.varyingData, colTmpOrig = colTmp; if(colTmp==null) colTmp = new Dictionary<string, byte[]>();
                // Same entry-by-entry decoding as field 6, including the ArgumentException on a
                // duplicate key.
                int fieldNumber2 = source.FieldNumber; do {
                    Dictionary<string, byte[]> dict = colTmp; KeyValuePair<string, byte[]> kv = default(KeyValuePair<string, byte[]>);
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    KeyValuePair<string, byte[]> tmpDictItem = Read(kv, source);
                    ProtoReader.EndSubItem(token, source);
                    ((ICollection<KeyValuePair<string, byte[]>>)dict).Add(tmpDictItem);
                } while(source.TryReadFieldHeader(fieldNumber2));
                // Same rule as for stringsMap: only a newly created dictionary is assigned back.
                colTmp = colTmp == colTmpOrig ? null : colTmp; if(colTmp != null) obj.varyingData = colTmp;
                break;
            }
            default: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
                source.SkipField(); 
                break;
            }
        }
        if(obj==null) {ProtoReader.NoteObject(obj = new ProtoProgressOverview(), source);}
        return obj;
    }
    private static void Write(ProtoUser obj, ProtoWriter dest) {
        // Subclass instances are handed to ThrowUnexpectedSubtype, as with the other writers.
        if (obj.GetType() != typeof(ProtoUser)) ThrowUnexpectedSubtype(typeof(ProtoUser), obj.GetType());
        // userID is written unconditionally. As a plain (non-zigzag) Int64 varint, a negative ID
        // takes ten bytes.
        long tmpUserID = obj.userID;
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        ProtoWriter.WriteInt64(tmpUserID, dest);
        string tmpUserName = obj.userName; if(tmpUserName!=null) {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            ProtoWriter.WriteString(tmpUserName, dest);
        }
        string tmpPasswordHash = obj.passwordHash; if(tmpPasswordHash!=null) {
            ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
            ProtoWriter.WriteString(tmpPasswordHash, dest);
        }
        string tmpRefreshToken = obj.refreshToken; if(tmpRefreshToken!=null) {
            ProtoWriter.WriteFieldHeader(4, WireType.String, dest);
            ProtoWriter.WriteString(tmpRefreshToken, dest);
        }
        // userType is always written. As a varint, values 0 to 127 take one byte and 128 to 255
        // take two.
        byte tmpUserType = obj.userType;
        ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
        ProtoWriter.WriteByte(tmpUserType, dest);
        // Player and game IDs use the same unpacked one-header-per-element layout as in the group
        // writer.
        List<long> tmpPlayerIDs = obj.playerIDs; if(tmpPlayerIDs!=null) {
            foreach(long obj2 in tmpPlayerIDs) {
                ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
                ProtoWriter.WriteInt64(obj2, dest);
            }
        }
        List<long> tmpGameIDs = obj.gameIDs; if(tmpGameIDs!=null) {
            foreach(long obj2 in tmpGameIDs) {
                ProtoWriter.WriteFieldHeader(7, WireType.Variant, dest);
                ProtoWriter.WriteInt64(obj2, dest);
            }
        }
        // timeStamp is written even when zero, unlike the group IDs further down.
        long tmpTimeStamp = obj.timeStamp;
        ProtoWriter.WriteFieldHeader(8, WireType.Variant, dest);
        ProtoWriter.WriteInt64(tmpTimeStamp, dest);
        // Strings cannot be packed, so every group name gets its own field-9 header.
        List<string> tmpPlayerGroupNames = obj.playerGroupNames; if(tmpPlayerGroupNames!=null) {
            foreach(string obj2 in tmpPlayerGroupNames) {
                ProtoWriter.WriteFieldHeader(9, WireType.String, dest);
                ProtoWriter.WriteString(obj2, dest);
            }
        }
        string tmpDeviceName = obj.deviceName; if(tmpDeviceName!=null) {
            ProtoWriter.WriteFieldHeader(10, WireType.String, dest);
            ProtoWriter.WriteString(tmpDeviceName, dest);
        }
        string tmpCurrentPlayerGroupName = obj.currentPlayerGroupName; if(tmpCurrentPlayerGroupName!=null) {
            ProtoWriter.WriteFieldHeader(11, WireType.String, dest);
            ProtoWriter.WriteString(tmpCurrentPlayerGroupName, dest);
        }
        // Zero IDs are omitted here, so on read the property keeps its existing value.
        long tmpCurrentPlayerGroupID = obj.currentPlayerGroupID; if(tmpCurrentPlayerGroupID!=((long)0)) {
            ProtoWriter.WriteFieldHeader(12, WireType.Variant, dest);
            ProtoWriter.WriteInt64(tmpCurrentPlayerGroupID, dest);
        }
        // Each rights entry is a length-delimited sub-message, with the body written by the
        // ProtoPlayerGroupRights overload. The instance itself is passed to StartSubItem.
        List<ProtoPlayerGroupRights> tmpPlayerGroupRights = obj.playerGroupRights; if(tmpPlayerGroupRights!=null) {
            foreach(ProtoPlayerGroupRights obj2 in tmpPlayerGroupRights) {
                ProtoWriter.WriteFieldHeader(13, WireType.String, dest);
                SubItemToken tok = ProtoWriter.StartSubItem(obj2, dest); Write(obj2, dest); ProtoWriter.EndSubItem(tok, dest);
            }
        }
        long tmpDefaultGroupID = obj.defaultGroupID; if(tmpDefaultGroupID!=((long)0)) {
            ProtoWriter.WriteFieldHeader(14, WireType.Variant, dest);
            ProtoWriter.WriteInt64(tmpDefaultGroupID, dest);
        }
        long tmpArchivedGroupID = obj.archivedGroupID; if(tmpArchivedGroupID!=((long)0)) {
            ProtoWriter.WriteFieldHeader(15, WireType.Variant, dest);
            ProtoWriter.WriteInt64(tmpArchivedGroupID, dest);
        }
    }
    /// <summary>
    /// Decodes fields 1 to 15 under the same lazy-creation, overwrite and append rules as the
    /// readers above.
    /// </summary>
    private static ProtoUser Read(ProtoUser obj, ProtoReader source) {
        int fieldNumber;
        while((fieldNumber = source.ReadFieldHeader())>0) switch(fieldNumber) {
            case 1: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadInt64();
                obj.userID = tmp;
                break;
            }
            case 2: {
                string tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadString();
                if(tmp!=null) obj.userName = tmp;
                break;
            }
            case 3: {
                string tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadString();
                if(tmp!=null) obj.passwordHash = tmp;
                break;
            }
            case 4: {
                string tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadString();
                if(tmp!=null) obj.refreshToken = tmp;
                break;
            }
            case 5: {
                byte tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                // The value arrives as a varint and is read as a byte through ReadByte.
                tmp = source.ReadByte();
                obj.userType = tmp;
                break;
            }
            case 6: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                // Accepts packed or unpacked player IDs and appends them to any existing list.
                List<long> colTmp = obj.playerIDs, colTmpOrig = colTmp; if(colTmp==null) colTmp = new List<long>(); if(source.WireType!=WireType.String) {
                    int fieldNumber2 = source.FieldNumber; do {
                        colTmp.Add(source.ReadInt64());
                    } while(source.TryReadFieldHeader(fieldNumber2));
                } else {
                    SubItemToken subTokenPlayerIDs = ProtoReader.StartSubItem(source);
                    while(ProtoReader.HasSubValue(WireType.Variant, source)) colTmp.Add(source.ReadInt64());
                    ProtoReader.EndSubItem(subTokenPlayerIDs, source);
                }
                colTmp = colTmp == colTmpOrig ? null : colTmp; if(colTmp != null) obj.playerIDs = colTmp;
                break;
            }
            case 7: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                // Same packed-or-unpacked handling for game IDs.
                List<long> colTmp = obj.gameIDs, colTmpOrig = colTmp; if(colTmp==null) colTmp = new List<long>(); if(source.WireType!=WireType.String) {
                    int fieldNumber2 = source.FieldNumber; do {
                        colTmp.Add(source.ReadInt64());
                    } while(source.TryReadFieldHeader(fieldNumber2));
                } else {
                    SubItemToken subTokenGameIDs = ProtoReader.StartSubItem(source);
                    while(ProtoReader.HasSubValue(WireType.Variant, source)) colTmp.Add(source.ReadInt64());
                    ProtoReader.EndSubItem(subTokenGameIDs, source);
                }
                colTmp = colTmp == colTmpOrig ? null : colTmp; if(colTmp != null) obj.gameIDs = colTmp;
                break;
            }
            case 8: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadInt64();
                obj.timeStamp = tmp;
                break;
            }
            case 9: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                List<string> colTmp = obj.playerGroupNames, colTmpOrig = colTmp; if(colTmp==null) colTmp = new List<string>();
                // Only the unpacked form is handled, since length-delimited strings have no packed
                // encoding.
                int fieldNumber2 = source.FieldNumber; do {
                    colTmp.Add(source.ReadString());
                } while(source.TryReadFieldHeader(fieldNumber2));
                // As with the other lists, only a newly created list is assigned back.
                colTmp = colTmp == colTmpOrig ? null : colTmp; if(colTmp != null) obj.playerGroupNames = colTmp;
                break;
            }
            case 10: {
                string tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadString();
                if(tmp!=null) obj.deviceName = tmp;
                break;
            }
            case 11: {
                string tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadString();
                if(tmp!=null) obj.currentPlayerGroupName = tmp;
                break;
            }
            case 12: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadInt64();
                obj.currentPlayerGroupID = tmp;
                break;
            }
            case 13: {
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                List<ProtoPlayerGroupRights> colTmp = obj.playerGroupRights, colTmpOrig = colTmp; if(colTmp==null) colTmp = new List<ProtoPlayerGroupRights>();
                // Consecutive field-13 sub-messages are read in one pass, each framed by its own
                // token.
                int fieldNumber2 = source.FieldNumber; do {
                    SubItemToken token = ProtoReader.StartSubItem(source);
                    // Passing null makes the rights overload build a fresh item, so incoming
                    // rights are appended as new objects rather than merged into existing list
                    // elements.
                    ProtoPlayerGroupRights tmpItem = Read((ProtoPlayerGroupRights)null, source);
                    ProtoReader.EndSubItem(token, source);
                    colTmp.Add(tmpItem);
                } while(source.TryReadFieldHeader(fieldNumber2));
                // A pre-existing rights list keeps its elements, with the decoded ones added after
                // them.
                colTmp = colTmp == colTmpOrig ? null : colTmp; if(colTmp != null) obj.playerGroupRights = colTmp;
                break;
            }
            case 14: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadInt64();
                obj.defaultGroupID = tmp;
                break;
            }
            case 15: {
                long tmp;
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                tmp = source.ReadInt64();
                obj.archivedGroupID = tmp;
                break;
            }
            default: {
                // Unknown fields are skipped, so a user record carrying extra fields still
                // decodes.
                if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
                source.SkipField(); 
                break;
            }
        }
        // An empty user message still produces a non-null, registered instance.
        if(obj==null) {ProtoReader.NoteObject(obj = new ProtoUser(), source);}
        return obj;
    }
}
}
