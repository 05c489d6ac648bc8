/*
 * Contract for objects that write and read themselves as binary.
 */
using System.IO;

public interface IBinarySerializable {

    void WriteBinary(BinaryWriter writer);

    void ReadBinary(BinaryReader reader);

}
