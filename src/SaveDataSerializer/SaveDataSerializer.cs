/*
 * Serves as a protobuf-net type model for save data, turning each known type into an integer key
 * and dispatching on that key to write or read a value. The static constructor fills a shared
 * table from type to key, and GetKeyImpl looks a type up in it. protobuf-net then passes that key
 * back into Serialize or Deserialize, whose switch casts the value and calls the Write or Read
 * overload for that type. The numbers in the table and the case labels in both switches have to
 * agree, or a value is cast to the wrong type. Reads of KeyValuePair types go through small
 * helpers that handle a null starting value before the cast.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;

namespace SaveDataSerializer {
public sealed partial class SaveDataSerializer : ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Runs once, before the first instance is created or any static member is used, so every
    /// SaveDataSerializer instance reads the same table. Lookups match the exact Type. A subclass
    /// of a listed type, or a KeyValuePair with other type arguments, is not found. Each
    /// KeyValuePair line is a separate closed generic type with its own key.
    /// </summary>
    static SaveDataSerializer()
    {
        // Each number here is the key that GetKeyImpl hands back to protobuf-net, and it must
        // match the case label that handles the same type in Serialize and Deserialize. For
        // example, ProtoVector3 maps to 3, and case 3 in both switches casts to ProtoVector3.
        // Renumbering one side without the other would send values to the wrong Write or Read
        // call.
        knownTypes = new Dictionary<Type, int>
        {
            { typeof(QuateVia.Protobuf.GameObject.ProtoDynamicPrefab), 1 },
            { typeof(QuateVia.Protobuf.GameObject.ProtoGameObject), 1 },
            { typeof(QuateVia.Protobuf.GameObject.ProtoWorldState), 2 },
            { typeof(QuateVia.Protobuf.GameObject.ProtoVector3), 3 },
            { typeof(QuateVia.Protobuf.GameObject.ProtoQuaternion), 4 },
            { typeof(QuateVia.Protobuf.Player.ProtoAvatarSettings), 5 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayer), 6 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayerProgress), 7 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayerProgressData), 8 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayerProgressSummary), 9 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayerGroup), 10 },
            { typeof(QuateVia.Protobuf.Player.ProtoProgressOverview), 11 },
            { typeof(QuateVia.Protobuf.User.ProtoUser), 12 },
            { typeof(QuateVia.Protobuf.User.ProtoUsersSave), 13 },
            { typeof(QuateVia.Protobuf.User.ProtoUserAutoLogin), 14 },
            { typeof(QuateVia.Protobuf.User.ProtoPlayerGroupRights), 15 },
            { typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData), 16 },
            { typeof(QuateVia.Protobuf.Analysis.ProtoItemKnowledge), 17 },
            { typeof(QuateVia.Protobuf.Analysis.ProtoDistractorData), 18 },
            { typeof(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge), 19 },
            { typeof(QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState), 20 },
            { typeof(QuateVia.Protobuf.Analysis.ProtoModuleTime), 21 },
            { typeof(QuateVia.Protobuf.Analysis.ProtoKnowledgeData), 22 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayedLevels), 23 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayedLevel), 24 },
            { typeof(QuateVia.Protobuf.Player.ProtoPlayedLevelResult), 25 },
            { typeof(QuateVia.Protobuf.Logging.ProtoMiniLogArchive), 26 },
            { typeof(QuateVia.Protobuf.Logging.ProtoMiniLog), 27 },
            { typeof(QuateVia.Protobuf.Logging.ProtoMiniLogTrial), 28 },
            { typeof(QuateVia.Protobuf.ProtoTimedAvatarScaler), 29 },
            { typeof(QuateVia.Protobuf.ProtoShopProgress), 30 },
            { typeof(QuateVia.Protobuf.Player.ProtoStickerBook), 31 },
            { typeof(KeyValuePair<System.String, System.String>), 32 },
            { typeof(KeyValuePair<System.String, System.Byte[]>), 33 },
            { typeof(KeyValuePair<System.Int64, QuateVia.Protobuf.User.ProtoUser>), 34 },
            { typeof(KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoModuleTime>), 35 },
            { typeof(KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>), 36 },
            { typeof(KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>), 37 },
            { typeof(KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoDistractorData>), 38 },
            { typeof(KeyValuePair<System.String, QuateVia.Protobuf.Player.ProtoPlayedLevel>), 39 },
            { typeof(QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage), 40 },
            { typeof(QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker), 41 }
        };
    }

    /// <summary>
    /// Does no work of its own, since all lookup state is held in the static table. Creating
    /// several instances costs nothing extra, and they all behave the same.
    /// </summary>
    public SaveDataSerializer()
    {
    }

    /// <summary>
    /// The number of a type from the table above, or -1 for a type that this model does not know.
    /// </summary>
    protected override int GetKeyImpl(Type key)
    {
        // Receives the found key through the out parameter. It keeps its default of 0 when the
        // type is missing, so the ternary must decide the result, not the variable.
        int value;
        // A single hash lookup with no exceptions. For example, typeof(ProtoQuaternion) gives 4,
        // and typeof(string) is not in the table, so the result is -1.
        return knownTypes.TryGetValue(key, out value) ? value : -1;
    }
    
    /// <summary>
    /// Called by protobuf-net with a key that came from GetKeyImpl, together with the object to
    /// write. Each case unboxes or casts value to its type, so if the runtime type does not match
    /// the key, an InvalidCastException is thrown before anything is written.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
        // A key with no matching case falls out of the switch without writing anything and without
        // an error, so dest is left as it was.
        switch(key)
        {
            // This label must match the number that GetKeyImpl gives for the same type if values
            // of that type are to reach this Write call.
            case 0: Write((QuateVia.Protobuf.GameObject.ProtoDynamicPrefab)value, dest); break;
            case 1: Write((QuateVia.Protobuf.GameObject.ProtoGameObject)value, dest); break;
            case 2: Write((QuateVia.Protobuf.GameObject.ProtoWorldState)value, dest); break;
            case 3: Write((QuateVia.Protobuf.GameObject.ProtoVector3)value, dest); break;
            case 4: Write((QuateVia.Protobuf.GameObject.ProtoQuaternion)value, dest); break;
            case 5: Write((QuateVia.Protobuf.Player.ProtoAvatarSettings)value, dest); break;
            case 6: Write((QuateVia.Protobuf.Player.ProtoPlayer)value, dest); break;
            case 7: Write((QuateVia.Protobuf.Player.ProtoPlayerProgress)value, dest); break;
            case 8: Write((QuateVia.Protobuf.Player.ProtoPlayerProgressData)value, dest); break;
            case 9: Write((QuateVia.Protobuf.Player.ProtoPlayerProgressSummary)value, dest); break;
            case 10: Write((QuateVia.Protobuf.Player.ProtoPlayerGroup)value, dest); break;
            case 11: Write((QuateVia.Protobuf.Player.ProtoProgressOverview)value, dest); break;
            case 12: Write((QuateVia.Protobuf.User.ProtoUser)value, dest); break;
            case 13: Write((QuateVia.Protobuf.User.ProtoUsersSave)value, dest); break;
            case 14: Write((QuateVia.Protobuf.User.ProtoUserAutoLogin)value, dest); break;
            case 15: Write((QuateVia.Protobuf.User.ProtoPlayerGroupRights)value, dest); break;
            case 16: Write((QuateVia.Protobuf.Analysis.ProtoAnalysisData)value, dest); break;
            case 17: Write((QuateVia.Protobuf.Analysis.ProtoItemKnowledge)value, dest); break;
            case 18: Write((QuateVia.Protobuf.Analysis.ProtoDistractorData)value, dest); break;
            case 19: Write((QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge)value, dest); break;
            case 20: Write((QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState)value, dest); break;
            case 21: Write((QuateVia.Protobuf.Analysis.ProtoModuleTime)value, dest); break;
            case 22: Write((QuateVia.Protobuf.Analysis.ProtoKnowledgeData)value, dest); break;
            case 23: Write((QuateVia.Protobuf.Player.ProtoPlayedLevels)value, dest); break;
            case 24: Write((QuateVia.Protobuf.Player.ProtoPlayedLevel)value, dest); break;
            case 25: Write((QuateVia.Protobuf.Player.ProtoPlayedLevelResult)value, dest); break;
            case 26: Write((QuateVia.Protobuf.Logging.ProtoMiniLogArchive)value, dest); break;
            case 27: Write((QuateVia.Protobuf.Logging.ProtoMiniLog)value, dest); break;
            case 28: Write((QuateVia.Protobuf.Logging.ProtoMiniLogTrial)value, dest); break;
            case 29: Write((QuateVia.Protobuf.ProtoTimedAvatarScaler)value, dest); break;
            case 30: Write((QuateVia.Protobuf.ProtoShopProgress)value, dest); break;
            case 31: Write((QuateVia.Protobuf.Player.ProtoStickerBook)value, dest); break;
            // From here on, the KeyValuePair cases unbox a boxed struct. A null value would throw
            // NullReferenceException here, unlike the class casts above, which pass null through.
            case 32: Write((KeyValuePair<System.String, System.String>)value, dest); break;
            case 33: Write((KeyValuePair<System.String, System.Byte[]>)value, dest); break;
            case 34: Write((KeyValuePair<System.Int64, QuateVia.Protobuf.User.ProtoUser>)value, dest); break;
            case 35: Write((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoModuleTime>)value, dest); break;
            case 36: Write((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>)value, dest); break;
            case 37: Write((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>)value, dest); break;
            case 38: Write((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoDistractorData>)value, dest); break;
            case 39: Write((KeyValuePair<System.String, QuateVia.Protobuf.Player.ProtoPlayedLevel>)value, dest); break;
            case 40: Write((QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage)value, dest); break;
            case 41: Write((QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker)value, dest); break;
        } 
    }

    /// <summary>
    /// Mirrors Serialize. value is the existing instance to merge into, or null when a new one has
    /// to be made, and the method returns the object that Read produced so the caller can store it.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        // A key with no matching case returns null instead of throwing, so the caller gets no
        // object for an unknown key.
        switch(key)
        {
            case 0: return Read((QuateVia.Protobuf.GameObject.ProtoDynamicPrefab)value, source);
            case 1: return Read((QuateVia.Protobuf.GameObject.ProtoGameObject)value, source);
            case 2: return Read((QuateVia.Protobuf.GameObject.ProtoWorldState)value, source);
            case 3: return Read((QuateVia.Protobuf.GameObject.ProtoVector3)value, source);
            case 4: return Read((QuateVia.Protobuf.GameObject.ProtoQuaternion)value, source);
            case 5: return Read((QuateVia.Protobuf.Player.ProtoAvatarSettings)value, source);
            case 6: return Read((QuateVia.Protobuf.Player.ProtoPlayer)value, source);
            case 7: return Read((QuateVia.Protobuf.Player.ProtoPlayerProgress)value, source);
            case 8: return Read((QuateVia.Protobuf.Player.ProtoPlayerProgressData)value, source);
            case 9: return Read((QuateVia.Protobuf.Player.ProtoPlayerProgressSummary)value, source);
            case 10: return Read((QuateVia.Protobuf.Player.ProtoPlayerGroup)value, source);
            case 11: return Read((QuateVia.Protobuf.Player.ProtoProgressOverview)value, source);
            case 12: return Read((QuateVia.Protobuf.User.ProtoUser)value, source);
            case 13: return Read((QuateVia.Protobuf.User.ProtoUsersSave)value, source);
            case 14: return Read((QuateVia.Protobuf.User.ProtoUserAutoLogin)value, source);
            case 15: return Read((QuateVia.Protobuf.User.ProtoPlayerGroupRights)value, source);
            case 16: return Read((QuateVia.Protobuf.Analysis.ProtoAnalysisData)value, source);
            case 17: return Read((QuateVia.Protobuf.Analysis.ProtoItemKnowledge)value, source);
            case 18: return Read((QuateVia.Protobuf.Analysis.ProtoDistractorData)value, source);
            case 19: return Read((QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge)value, source);
            case 20: return Read((QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState)value, source);
            // Goes through a helper instead of a direct cast, so that a null value is replaced by
            // default(ProtoModuleTime) before Read is called.
            case 21: return ReadModuleTime(value, source);
            case 22: return Read((QuateVia.Protobuf.Analysis.ProtoKnowledgeData)value, source);
            case 23: return Read((QuateVia.Protobuf.Player.ProtoPlayedLevels)value, source);
            case 24: return Read((QuateVia.Protobuf.Player.ProtoPlayedLevel)value, source);
            case 25: return Read((QuateVia.Protobuf.Player.ProtoPlayedLevelResult)value, source);
            case 26: return Read((QuateVia.Protobuf.Logging.ProtoMiniLogArchive)value, source);
            case 27: return Read((QuateVia.Protobuf.Logging.ProtoMiniLog)value, source);
            case 28: return Read((QuateVia.Protobuf.Logging.ProtoMiniLogTrial)value, source);
            case 29: return Read((QuateVia.Protobuf.ProtoTimedAvatarScaler)value, source);
            case 30: return Read((QuateVia.Protobuf.ProtoShopProgress)value, source);
            case 31: return Read((QuateVia.Protobuf.Player.ProtoStickerBook)value, source);
            // Cases 32 to 39 use helpers because a KeyValuePair is a struct. Casting a null object
            // straight to it would throw, so each helper starts from an empty pair when no
            // instance exists.
            case 32: return ReadStringPair(value, source);
            case 33: return ReadStringBytesPair(value, source);
            case 34: return ReadUserPair(value, source);
            case 35: return ReadModuleTimePair(value, source);
            case 36: return ReadItemKnowledgePair(value, source);
            case 37: return ReadItemDistractorKnowledgePair(value, source);
            case 38: return ReadDistractorDataPair(value, source);
            case 39: return ReadPlayedLevelPair(value, source);
            case 40: return Read((QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage)value, source);
            case 41: return Read((QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker)value, source);
            default: return null;
        } 
    }

    /// <summary>
    /// Picks the Read argument by checking value for null. It passes default(ProtoModuleTime) when
    /// value is null and the cast value otherwise, and boxes the result as object so both branches
    /// return the same type.
    /// </summary>
    internal static object ReadModuleTime(object value, ProtoReader source)
    {
        return value == null ? (object)Read(default(QuateVia.Protobuf.Analysis.ProtoModuleTime), source) : Read((QuateVia.Protobuf.Analysis.ProtoModuleTime)value, source);
    }

    /// <summary>
    /// Starts from a new pair, with both strings null, when value is null. Otherwise it unboxes the
    /// existing pair. The (object) cast makes both branches of the conditional return object.
    /// </summary>
    internal static object ReadStringPair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.String, System.String>(), source) : Read((KeyValuePair<System.String, System.String>)value, source);
    }

    /// <summary>
    /// Same null handling for a string key with a byte array value. A new pair starts with a null
    /// key and a null array.
    /// </summary>
    internal static object ReadStringBytesPair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.String, System.Byte[]>(), source) : Read((KeyValuePair<System.String, System.Byte[]>)value, source);
    }

    /// <summary>
    /// Here the key is a 64-bit integer, so a new pair starts with key 0 and a null ProtoUser.
    /// Otherwise the existing pair is unboxed and passed to Read.
    /// </summary>
    internal static object ReadUserPair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.Int64, QuateVia.Protobuf.User.ProtoUser>(), source) : Read((KeyValuePair<System.Int64, QuateVia.Protobuf.User.ProtoUser>)value, source);
    }

    /// <summary>
    /// Works like ReadStringPair, but the value is a ProtoModuleTime. A fresh pair starts with a
    /// null string key and the default ProtoModuleTime.
    /// </summary>
    internal static object ReadModuleTimePair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoModuleTime>(), source) : Read((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoModuleTime>)value, source);
    }

    /// <summary>
    /// Same pattern for a string key with a ProtoItemKnowledge value. It is used by case 36 of
    /// Deserialize.
    /// </summary>
    internal static object ReadItemKnowledgePair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>(), source) : Read((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>)value, source);
    }

    /// <summary>
    /// Same pattern for a string key with a ProtoItemDistractorKnowledge value. It is used by case
    /// 37 of Deserialize.
    /// </summary>
    internal static object ReadItemDistractorKnowledgePair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>(), source) : Read((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>)value, source);
    }

    /// <summary>
    /// Same pattern for a string key with a ProtoDistractorData value. It is used by case 38 of
    /// Deserialize.
    /// </summary>
    internal static object ReadDistractorDataPair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoDistractorData>(), source) : Read((KeyValuePair<System.String, QuateVia.Protobuf.Analysis.ProtoDistractorData>)value, source);
    }

    /// <summary>
    /// Same pattern for a string key with a ProtoPlayedLevel value. It is used by case 39 of
    /// Deserialize. Whatever Read returns is boxed and handed back to protobuf-net as the result.
    /// </summary>
    internal static object ReadPlayedLevelPair(object value, ProtoReader source)
    {
        return value == null ? (object)Read(new KeyValuePair<System.String, QuateVia.Protobuf.Player.ProtoPlayedLevel>(), source) : Read((KeyValuePair<System.String, QuateVia.Protobuf.Player.ProtoPlayedLevel>)value, source);
    }
}
}
