/*
 * Per content type, reports whether it is included, how much is known, and its display name.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.adaptation;

namespace QuateVia.adaptation
{
    public interface IDimensionAdaptation 
    {
        Dictionary<ContentType, bool> GetIncludedDimensions();

        float GetPercentageKnown(ContentType type);

        string GetDimensionName(ContentType type);

    }
}
