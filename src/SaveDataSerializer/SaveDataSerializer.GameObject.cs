/*
 * Writes and reads the protobuf wire form of saved game objects, world states, vectors,
 * quaternions and dynamic prefabs, and writes avatar settings, through protobuf-net's ProtoWriter
 * and ProtoReader. The overloads call each other for nested sub-messages. Each writer checks the
 * object's exact type, and ProtoDynamicPrefab is the only subtype accepted: it travels as field
 * 100 inside a game object. Many fields are left out when they hold their default value, while a
 * few are always written. Each reader loops over field headers until its sub-message ends, creates
 * its object lazily through CreateIfNull and skips field numbers it does not know.
 */
using System;
using System.Collections.Generic;
using ProtoBuf.Meta;
using ProtoBuf;
using ProtoBuf.Serializers;

namespace SaveDataSerializer {
public sealed partial class SaveDataSerializer : TypeModel {
    private static readonly Dictionary<Type, int> knownTypes;

    /// <summary>
    /// Readers pass in the object they are filling, which is null when the caller has none. The
    /// first field that needs an object creates one with the parameterless constructor and notes it
    /// with the reader, so later fields land on that same instance. The final call turns an empty
    /// message into a fresh object instead of null.
    /// </summary>
    private static T CreateIfNull<T>(T value, ProtoReader reader) where T : class, new()
    {
        if (value == null)
        {
            value = new T();
            ProtoReader.NoteObject(value, reader);
        }
        return value;
    }

    private static void Write(global::QuateVia.Protobuf.GameObject.ProtoGameObject a, ProtoWriter b)
    {
        // A dynamic prefab goes out as a nested message under field 100 before the shared game
        // object fields. A reader therefore meets field 100 first and can create the subtype
        // before any base field needs an object.
        global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab protoDynamicPrefab = a as global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab;
        if(protoDynamicPrefab != null)
        {
            const int FieldId0 = 100;
            ProtoWriter.WriteFieldHeader(FieldId0, WireType.String, b);
            SubItemToken token0 = ProtoWriter.StartSubItem(null, b);
            Write(protoDynamicPrefab, b);
            ProtoWriter.EndSubItem(token0, b);
        }
        else
        {
            // Any other derived type has no field number here, so ThrowUnexpectedSubtype rejects
            // it instead of writing it with only its base fields.
            Type type = a.GetType();
            if (type != typeof(global::QuateVia.Protobuf.GameObject.ProtoGameObject))
            {
                ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.GameObject.ProtoGameObject), type);
            }
        }
        string name = a.name;
        if (name != null)
        {
            const int FieldId1 = 1;
            ProtoWriter.WriteFieldHeader(FieldId1, WireType.String, b);
            ProtoWriter.WriteString(name, b);
        }
        // The scene ID is written even when it is 0, unlike the conditional fields around it.
        int objectSceneID = a.objectSceneID;
        const int FieldId2 = 2;
        ProtoWriter.WriteFieldHeader(FieldId2, WireType.Variant, b);
        ProtoWriter.WriteInt32(objectSceneID, b);
        global::QuateVia.Protobuf.GameObject.ProtoVector3 position = a.position;
        const int FieldId3 = 3;
        if (position != null)
        {
            ProtoWriter.WriteFieldHeader(FieldId3, WireType.String, b);
            SubItemToken token1 = ProtoWriter.StartSubItem(position, b);
            Write(position, b);
            ProtoWriter.EndSubItem(token1, b);
        }
        global::QuateVia.Protobuf.GameObject.ProtoQuaternion rotation = a.rotation;
        const int FieldId4 = 4;
        if (rotation != null)
        {
            ProtoWriter.WriteFieldHeader(FieldId4, WireType.String, b);
            SubItemToken token2 = ProtoWriter.StartSubItem(rotation, b);
            Write(rotation, b);
            ProtoWriter.EndSubItem(token2, b);
        }
        global::QuateVia.Protobuf.GameObject.ProtoVector3 scale = a.scale;
        const int FieldId5 = 5;
        if (scale != null)
        {
            ProtoWriter.WriteFieldHeader(FieldId5, WireType.String, b);
            SubItemToken token3 = ProtoWriter.StartSubItem(scale, b);
            Write(scale, b);
            ProtoWriter.EndSubItem(token3, b);
        }
        // Only false is written. When field 6 is absent, the reader leaves isActive as the newly
        // created object holds it.
        bool isActive = a.isActive;
        if (!isActive)
        {
            const int FieldId6 = 6;
            ProtoWriter.WriteFieldHeader(FieldId6, WireType.Variant, b);
            ProtoWriter.WriteBoolean(isActive, b);
        }
        // A parent ID of 0 is not written, so 0 and a missing field read back the same.
        int parentGameObjectSceneID = a.parentGameObjectSceneID;
        if (parentGameObjectSceneID != default(int))
        {
            const int FieldId7 = 7;
            ProtoWriter.WriteFieldHeader(FieldId7, WireType.Variant, b);
            ProtoWriter.WriteInt32(parentGameObjectSceneID, b);
        }
        // Each pair goes out as its own length-delimited sub-message under field 8, so three
        // entries write three field-8 headers. A null or empty dictionary writes none.
        Dictionary<string, string> additionalDataStrings = a.additionalDataStrings;
        const int FieldId8 = 8;
        if(additionalDataStrings != null)
        {
            Dictionary<string, string> dictionary = additionalDataStrings;
            using (Dictionary<string, string>.Enumerator enumerator = dictionary.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, string> kv = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(FieldId8, WireType.String, b);
                    SubItemToken token4 = ProtoWriter.StartSubItem(null, b);
                    Write(kv, b);
                    ProtoWriter.EndSubItem(token4, b);
                }
            }
        }
        // The bytes are written length-prefixed and unchanged. Only null is skipped, so an empty
        // array still writes a header with length 0.
        byte[] additionalDataBytes = a.additionalDataBytes;
        const int FieldId9 = 9;
        if (additionalDataBytes != null)
        {
            ProtoWriter.WriteFieldHeader(FieldId9, WireType.String, b);
            ProtoWriter.WriteBytes(additionalDataBytes, b);
        }
    }
    private static global::QuateVia.Protobuf.GameObject.ProtoGameObject Read(global::QuateVia.Protobuf.GameObject.ProtoGameObject a, ProtoReader b)
    {
        int fieldNumber;
        // ReadFieldHeader returns 0 at the end of the current sub-message or stream, which ends
        // the loop.
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            // Field 100 is kept out of this call so that, when the prefab field comes first, the
            // object is created as ProtoDynamicPrefab rather than as a plain game object.
            if (fieldNumber != 100)
            {
                a = CreateIfNull(a, b);
            }
            switch (fieldNumber)
            {
                case 1:
                {
                    string name = b.ReadString();
                    if (name != null)
                    {
                        a.name = name;
                    }
                    break;
                }
                case 2:
                    a.objectSceneID = b.ReadInt32();
                    break;
                case 3:
                {
                    SubItemToken token = ProtoReader.StartSubItem(b);
                    // The current position is passed in, so the nested reader fills the existing
                    // vector. A second field 3 then updates only the components it carries instead
                    // of replacing the whole vector.
                    global::QuateVia.Protobuf.GameObject.ProtoVector3 position = Read(a.position, b);
                    ProtoReader.EndSubItem(token, b);
                    if (position != null)
                    {
                        a.position = position;
                    }
                    break;
                }
                case 4:
                {
                    SubItemToken token = ProtoReader.StartSubItem(b);
                    global::QuateVia.Protobuf.GameObject.ProtoQuaternion rotation = Read(a.rotation, b);
                    ProtoReader.EndSubItem(token, b);
                    if (rotation != null)
                    {
                        a.rotation = rotation;
                    }
                    break;
                }
                case 5:
                {
                    SubItemToken token = ProtoReader.StartSubItem(b);
                    global::QuateVia.Protobuf.GameObject.ProtoVector3 scale = Read(a.scale, b);
                    ProtoReader.EndSubItem(token, b);
                    if (scale != null)
                    {
                        a.scale = scale;
                    }
                    break;
                }
                case 6:
                    // A later field 6 or 7 simply overwrites an earlier one.
                    a.isActive = b.ReadBoolean();
                    break;
                case 7:
                    a.parentGameObjectSceneID = b.ReadInt32();
                    break;
                case 8:
                {
                    Dictionary<string, string> existing = a.additionalDataStrings;
                    Dictionary<string, string> dictionary = existing ?? new Dictionary<string, string>();
                    // The current field number is kept so the loop can take all directly following
                    // entries with the same number in one pass.
                    int field = b.FieldNumber;
                    do
                    {
                        SubItemToken token = ProtoReader.StartSubItem(b);
                        // Entries are added through ICollection.Add, which throws on a key already
                        // in the dictionary. A key repeated in the data, or one already in an
                        // existing dictionary, therefore fails the read.
                        KeyValuePair<string, string> kv = Read(default(KeyValuePair<string, string>), b);
                        ProtoReader.EndSubItem(token, b);
                        ((ICollection<KeyValuePair<string, string>>)dictionary).Add(kv);
                    } while (b.TryReadFieldHeader(field));
                    // Only a dictionary created here is stored back; an existing one has already
                    // been filled in place.
                    if (!ReferenceEquals(existing, dictionary))
                    {
                        a.additionalDataStrings = dictionary;
                    }
                    break;
                }
                case 9:
                {
                    // AppendBytes adds to what the field already holds, so two field 9 entries of
                    // 3 and 2 bytes leave one 5-byte array.
                    byte[] additionalDataBytes = ProtoReader.AppendBytes(a.additionalDataBytes, b);
                    if (additionalDataBytes != null)
                    {
                        a.additionalDataBytes = additionalDataBytes;
                    }
                    break;
                }
                case 100:
                {
                    // If base fields were read before field 100, the plain object is replaced by a
                    // new prefab. Merge carries the fields read so far over to it. An object that
                    // is already a prefab is reused as it is.
                    if (a != null && !(a is global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab))
                    {
                        global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab prefab = new global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab();
                        ProtoReader.NoteObject(prefab, b);
                        a = (global::QuateVia.Protobuf.GameObject.ProtoGameObject)ProtoReader.Merge(b, a, prefab);
                    }
                    // When no field came before, a is still null, the cast yields null and the
                    // nested Read creates the prefab itself.
                    global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab current = (global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab)a;
                    SubItemToken token = ProtoReader.StartSubItem(b);
                    a = Read(current, b);
                    ProtoReader.EndSubItem(token, b);
                    break;
                }
                default:
                    b.SkipField();
                    break;
            }
        }
        // An empty message still returns a new object rather than null.
        return CreateIfNull(a, b);
    }
    private static void Write(global::QuateVia.Protobuf.GameObject.ProtoWorldState a, ProtoWriter b)
    {
        Type type = a.GetType();
        if (type != typeof(global::QuateVia.Protobuf.GameObject.ProtoWorldState))
        {
            ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.GameObject.ProtoWorldState), type);
        }
        string sceneName = a.sceneName;
        if (sceneName != null)
        {
            const int FieldId0 = 1;
            ProtoWriter.WriteFieldHeader(FieldId0, WireType.String, b);
            ProtoWriter.WriteString(sceneName, b);
        }
        // A seed of 0 is not written, so it reads back as whatever the new state holds.
        int randomSeed = a.randomSeed;
        if (randomSeed != default(int))
        {
            const int FieldId1 = 2;
            ProtoWriter.WriteFieldHeader(FieldId1, WireType.Variant, b);
            ProtoWriter.WriteInt32(randomSeed, b);
        }
        // The game object data is written as one byte block and is not parsed by this writer.
        byte[] gameObjectData = a.gameObjectData;
        if (gameObjectData != null)
        {
            const int FieldId2 = 3;
            ProtoWriter.WriteFieldHeader(FieldId2, WireType.String, b);
            ProtoWriter.WriteBytes(gameObjectData, b);
        }
        // Each scene name gets its own field 4 entry. A null list and an empty list both write
        // nothing.
        List<string> additionalScenes = a.additionalScenes;
        const int FieldId3 = 4;
        if(additionalScenes != null)
        {
            List<string> list = additionalScenes;
            using (List<string>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string value = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(FieldId3, WireType.String, b);
                    ProtoWriter.WriteString(value, b);
                }
            }
        }
    }
    private static global::QuateVia.Protobuf.GameObject.ProtoWorldState Read(global::QuateVia.Protobuf.GameObject.ProtoWorldState a, ProtoReader b)
    {
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            a = CreateIfNull(a, b);
            switch (fieldNumber)
            {
                case 1:
                {
                    string sceneName = b.ReadString();
                    if (sceneName != null)
                    {
                        a.sceneName = sceneName;
                    }
                    break;
                }
                case 2:
                    a.randomSeed = b.ReadInt32();
                    break;
                case 3:
                {
                    byte[] gameObjectData = ProtoReader.AppendBytes(a.gameObjectData, b);
                    if (gameObjectData != null)
                    {
                        a.gameObjectData = gameObjectData;
                    }
                    break;
                }
                case 4:
                {
                    List<string> existing = a.additionalScenes;
                    // Names are appended to an existing list, so scenes already in the state stay
                    // in front of the ones read.
                    List<string> list = existing ?? new List<string>();
                    int field = b.FieldNumber;
                    do
                    {
                        list.Add(b.ReadString());
                    } while (b.TryReadFieldHeader(field));
                    if (!ReferenceEquals(existing, list))
                    {
                        a.additionalScenes = list;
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
    private static void Write(global::QuateVia.Protobuf.GameObject.ProtoVector3 a, ProtoWriter b)
    {
        Type type = a.GetType();
        if (type != typeof(global::QuateVia.Protobuf.GameObject.ProtoVector3))
        {
            ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.GameObject.ProtoVector3), type);
        }
        // Components equal to 0 are skipped, and -0 compares equal to 0, so it is skipped too.
        // Each written component costs a one-byte header and four bytes: (0, 1.5, 0) writes only
        // field 2, header (2 << 3) | 5 = 0x15, then the float.
        float x = a.x;
        if (x != default(float))
        {
            const int FieldId0 = 1;
            ProtoWriter.WriteFieldHeader(FieldId0, WireType.Fixed32, b);
            ProtoWriter.WriteSingle(x, b);
        }
        float y = a.y;
        if (y != default(float))
        {
            const int FieldId1 = 2;
            ProtoWriter.WriteFieldHeader(FieldId1, WireType.Fixed32, b);
            ProtoWriter.WriteSingle(y, b);
        }
        float z = a.z;
        if (z != default(float))
        {
            const int FieldId2 = 3;
            ProtoWriter.WriteFieldHeader(FieldId2, WireType.Fixed32, b);
            ProtoWriter.WriteSingle(z, b);
        }
    }
    private static global::QuateVia.Protobuf.GameObject.ProtoVector3 Read(global::QuateVia.Protobuf.GameObject.ProtoVector3 a, ProtoReader b)
    {
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            // A component missing from the data keeps the value the object had before reading, and
            // a repeated component overwrites the earlier one.
            a = CreateIfNull(a, b);
            switch (fieldNumber)
            {
                case 1:
                    a.x = b.ReadSingle();
                    break;
                case 2:
                    a.y = b.ReadSingle();
                    break;
                case 3:
                    a.z = b.ReadSingle();
                    break;
                default:
                    b.SkipField();
                    break;
            }
        }
        return CreateIfNull(a, b);
    }
    private static void Write(global::QuateVia.Protobuf.GameObject.ProtoQuaternion a, ProtoWriter b)
    {
        Type type = a.GetType();
        if (type != typeof(global::QuateVia.Protobuf.GameObject.ProtoQuaternion))
        {
            ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.GameObject.ProtoQuaternion), type);
        }
        // The identity rotation (0, 0, 0, 1) writes only field 4: header (4 << 3) | 5 = 37, then
        // four bytes.
        float x = a.x;
        if (x != default(float))
        {
            const int FieldId0 = 1;
            ProtoWriter.WriteFieldHeader(FieldId0, WireType.Fixed32, b);
            ProtoWriter.WriteSingle(x, b);
        }
        float y = a.y;
        if (y != default(float))
        {
            const int FieldId1 = 2;
            ProtoWriter.WriteFieldHeader(FieldId1, WireType.Fixed32, b);
            ProtoWriter.WriteSingle(y, b);
        }
        float z = a.z;
        if (z != default(float))
        {
            const int FieldId2 = 3;
            ProtoWriter.WriteFieldHeader(FieldId2, WireType.Fixed32, b);
            ProtoWriter.WriteSingle(z, b);
        }
        float w = a.w;
        if (w != default(float))
        {
            const int FieldId3 = 4;
            ProtoWriter.WriteFieldHeader(FieldId3, WireType.Fixed32, b);
            ProtoWriter.WriteSingle(w, b);
        }
    }
    private static global::QuateVia.Protobuf.GameObject.ProtoQuaternion Read(global::QuateVia.Protobuf.GameObject.ProtoQuaternion a, ProtoReader b)
    {
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            // Unlike the writer's skipping of zeros, a component explicitly present as 0 is still
            // assigned here.
            a = CreateIfNull(a, b);
            switch (fieldNumber)
            {
                case 1:
                    a.x = b.ReadSingle();
                    break;
                case 2:
                    a.y = b.ReadSingle();
                    break;
                case 3:
                    a.z = b.ReadSingle();
                    break;
                case 4:
                    a.w = b.ReadSingle();
                    break;
                default:
                    b.SkipField();
                    break;
            }
        }
        return CreateIfNull(a, b);
    }
    private static void Write(global::QuateVia.Protobuf.Player.ProtoAvatarSettings a, ProtoWriter b)
    {
        Type type = a.GetType();
        if (type != typeof(global::QuateVia.Protobuf.Player.ProtoAvatarSettings))
        {
            ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoAvatarSettings), type);
        }
        // Fields 1 to 6 are written even when zero, so a zero gender or colour ID is stored
        // explicitly. Fields 8 to 12 are left out when zero.
        long playerID = a.playerID;
        const int FieldId0 = 1;
        ProtoWriter.WriteFieldHeader(FieldId0, WireType.Variant, b);
        ProtoWriter.WriteInt64(playerID, b);
        byte gender = a.gender;
        const int FieldId1 = 2;
        ProtoWriter.WriteFieldHeader(FieldId1, WireType.Variant, b);
        ProtoWriter.WriteByte(gender, b);
        int hairColorPrefabID = a.hairColorPrefabID;
        const int FieldId2 = 3;
        ProtoWriter.WriteFieldHeader(FieldId2, WireType.Variant, b);
        ProtoWriter.WriteInt32(hairColorPrefabID, b);
        int skinColor = a.skinColor;
        const int FieldId3 = 4;
        ProtoWriter.WriteFieldHeader(FieldId3, WireType.Variant, b);
        ProtoWriter.WriteInt32(skinColor, b);
        int clothesColorPrefabID = a.clothesColorPrefabID;
        const int FieldId4 = 5;
        ProtoWriter.WriteFieldHeader(FieldId4, WireType.Variant, b);
        ProtoWriter.WriteInt32(clothesColorPrefabID, b);
        int pantsColorPrefabID = a.pantsColorPrefabID;
        const int FieldId5 = 6;
        ProtoWriter.WriteFieldHeader(FieldId5, WireType.Variant, b);
        ProtoWriter.WriteInt32(pantsColorPrefabID, b);
        // Equipped item IDs are written one field-7 entry each, not packed, keeping the list's
        // order and any repeats.
        List<int> equippedItems = a.equippedItems;
        const int FieldId6 = 7;
        if(equippedItems != null)
        {
            List<int> list0 = equippedItems;
            using (List<int>.Enumerator enumerator = list0.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int val = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(FieldId6, WireType.Variant, b);
                    ProtoWriter.WriteInt32(val, b);
                }
            }
        }
        int eyeColorPrefabID = a.eyeColorPrefabID;
        if (eyeColorPrefabID != default(int))
        {
            const int FieldId7 = 8;
            ProtoWriter.WriteFieldHeader(FieldId7, WireType.Variant, b);
            ProtoWriter.WriteInt32(eyeColorPrefabID, b);
        }
        byte newAvatarHeadModel = a.newAvatarHeadModel;
        if (newAvatarHeadModel != default(byte))
        {
            const int FieldId8 = 9;
            ProtoWriter.WriteFieldHeader(FieldId8, WireType.Variant, b);
            ProtoWriter.WriteByte(newAvatarHeadModel, b);
        }
        byte newAvatarEarModel = a.newAvatarEarModel;
        if (newAvatarEarModel != default(byte))
        {
            const int FieldId9 = 10;
            ProtoWriter.WriteFieldHeader(FieldId9, WireType.Variant, b);
            ProtoWriter.WriteByte(newAvatarEarModel, b);
        }
        byte newAvatarBrowModel = a.newAvatarBrowModel;
        if (newAvatarBrowModel != default(byte))
        {
            const int FieldId10 = 11;
            ProtoWriter.WriteFieldHeader(FieldId10, WireType.Variant, b);
            ProtoWriter.WriteByte(newAvatarBrowModel, b);
        }
        int newAvatarSkinColorPrefabID = a.newAvatarSkinColorPrefabID;
        if (newAvatarSkinColorPrefabID != default(int))
        {
            const int FieldId11 = 12;
            ProtoWriter.WriteFieldHeader(FieldId11, WireType.Variant, b);
            ProtoWriter.WriteInt32(newAvatarSkinColorPrefabID, b);
        }
    }
    private static void Write(global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab a, ProtoWriter b)
    {
        Type type = a.GetType();
        if (type != typeof(global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab))
        {
            ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab), type);
        }
        // Only the subtype's own field is written here; the ProtoGameObject writer adds the base
        // fields after it. A null path gives an empty sub-message, which still marks the object as
        // a dynamic prefab through the enclosing field 100.
        string prefabAssetPath = a.prefabAssetPath;
        if (prefabAssetPath != null)
        {
            const int FieldId0 = 1;
            ProtoWriter.WriteFieldHeader(FieldId0, WireType.String, b);
            ProtoWriter.WriteString(prefabAssetPath, b);
        }
    }
    private static global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab Read(global::QuateVia.Protobuf.GameObject.ProtoDynamicPrefab a, ProtoReader b)
    {
        int fieldNumber;
        while ((fieldNumber = b.ReadFieldHeader()) > 0)
        {
            a = CreateIfNull(a, b);
            // Field 1 is the only field known here; any other is skipped.
            if (fieldNumber == 1)
            {
                string prefabAssetPath = b.ReadString();
                if (prefabAssetPath != null)
                {
                    a.prefabAssetPath = prefabAssetPath;
                }
            }
            else
            {
                b.SkipField();
            }
        }
        return CreateIfNull(a, b);
    }
}
}
