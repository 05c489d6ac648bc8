/*
 * Pairs a map object with its MapObjectType. IsDynamic counts every enum value ordered at or after
 * Dynamic, so it depends on the enum's declared order.
 */
using QuateVia.adventuremap.serialization;
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [Serializable]
    public struct IdentifiableObjectInfo
    {
        public MapObjectType mapObjectType;
        public IdentifiableMapObject identifiableObject;

        public IdentifiableObjectInfo(MapObjectType mapObjectType, IdentifiableMapObject identifiableObject)
        {
            this.mapObjectType = mapObjectType;
            this.identifiableObject = identifiableObject;
        }

        public bool IsDynamic
        {
            get
            {
                return mapObjectType >= MapObjectType.Dynamic;
            }
        }
    }
}
