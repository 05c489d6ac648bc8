namespace QuateVia.ValtaNix.serialization{
    /// <summary>
    /// register custom serializable objects
    /// </summary>
    public enum CustomSerializationType : byte{
        /// <summary>
        /// Byte tags. Each new custom type needs an unused number.
        /// </summary>
        MAP_LEVEL_HISTORY = 11,
        GRID_COORDINATE = 14,
    }
}
