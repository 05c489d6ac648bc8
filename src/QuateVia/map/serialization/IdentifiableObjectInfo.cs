using System;

namespace QuateVia.map.serialization
{
    /// <summary>
    /// Pairs an islands map object with its type in the GameWorld's registry.
    /// </summary>
    [Serializable]
    public struct IdentifiableObjectInfo
    {
        public MapObjectType mapObjectType;
        public IslandsIdentifiableMapObject identifiableObject;

        public IdentifiableObjectInfo(MapObjectType mapObjectType, IslandsIdentifiableMapObject identifiableObject)
        {
            this.mapObjectType = mapObjectType;
            this.identifiableObject = identifiableObject;
        }

        /// <summary>
        /// Dynamic objects are created at runtime, so they are forgotten rather than marked
        /// deleted when they go.
        /// </summary>
        public bool IsDynamic
        {
            get { return mapObjectType == MapObjectType.Dynamic; }
        }
    }
}
