namespace QuateVia.ValtaNix.serialization{
    /// <summary>
    ///  Interface for registering custom serializable objects...
    /// </summary>
    internal interface ICustomSerializable {
        /// <summary>
        /// Pairs a byte payload with its CustomSerializationType tag.
        /// </summary>
        byte[] Serialize();
        void Deserialize(byte[] data);
        CustomSerializationType GetCustomSerializationType();
    }
}
