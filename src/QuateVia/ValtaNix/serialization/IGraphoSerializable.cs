/*
 * Contract for data that converts to bytes and back, tagged with an ID.
 */
namespace QuateVia.ValtaNix.serialization{
    public interface IGraphoSerializable
    {
        GraphoSerializableID GetSerializableID();
        byte[] Serialize();
        void Deserialize(byte[] bytes);
    }
}
