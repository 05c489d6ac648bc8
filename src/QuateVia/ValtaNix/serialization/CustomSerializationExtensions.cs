/*
 * Maps a CustomSerializationType to the runtime type it stands for: MAP_LEVEL_HISTORY gives
 * MapLevelProgress, GRID_COORDINATE gives Grid.Coordinate, and any other value throws
 * NotImplementedException.
 */
using QuateVia.levelselector.map;
using System;

namespace QuateVia.ValtaNix.serialization 
{
    /// <summary>
    /// Custom serialization prototype
    /// </summary>
    public static class CustomSerializationExtensions 
    {
        public static Type GetClass(this CustomSerializationType type)
        {
            switch(type)
            {
                case CustomSerializationType.MAP_LEVEL_HISTORY :
                    return typeof(MapLevelProgress);
                case CustomSerializationType.GRID_COORDINATE :
                    return typeof(Grid.Coordinate);
            }

            throw new NotImplementedException("CustomSerializationType " + type + " not supported");
        }
    }
}
