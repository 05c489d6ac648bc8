/*
 * Byte tags that name the kind of a serialized value, from primitives up to lists, dictionaries,
 * enums and nested serializables.
 */
namespace QuateVia.ValtaNix.serialization{
    public enum DataType : byte
    {
        BYTE = 1,
        BOOL = 2,
        INT = 3,
        FLOAT = 4,
        DOUBLE = 5,
        STRING = 6,
        CUSTOM = 7,
        LIST = 8,
        DICTIONARY = 9,
        SHORT = 10,
        LONG = 11,
        GRAPHO_SERIALIZABLE = 12,
        PROTOBUF = 13,
        RAW_BYTES = 14,
        ARRAY = 15,
        ENUM = 16,
        OTHER_OBJECT = 127
    }
}
