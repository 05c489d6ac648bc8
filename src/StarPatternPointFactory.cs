/*
 * Loads star patterns from binary text assets, either by asset name or at random from the given
 * list. Each load is remembered, and the random pick uses it to avoid returning the same asset
 * twice in a row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class StarPatternPointFactory
{
    List<TextAsset> availablePatterns;
    TextAsset latestPattern;


    public StarPatternPointFactory(List<TextAsset> patterns)
    {
        availablePatterns = patterns;
    }


    private StarPatternPoints DeserializeFromBinary(TextAsset assetFile)
    {
        latestPattern = assetFile;
        StarPatternPoints p = null;
        var bytes = assetFile.bytes;
        using (var stream = new MemoryStream(bytes, 0, bytes.Length))
        {
            using (var reader = new BinaryReader(stream))
            {
                p = new StarPatternPoints(assetFile.name);
                p.ReadBinary(reader);
            }
        }
        return p;
    }


    public StarPatternPoints GetRandom()
    {
        int availableCount = availablePatterns.Count;
        int previousPatternIndex = -1;

        // IndexOf gives -1 when the last asset is not in the list, so no index is excluded.
        if (latestPattern != null)
            previousPatternIndex = availablePatterns.IndexOf(latestPattern);

        int patternIndex = 0;

        do
        {
            patternIndex = UnityEngine.Random.Range(0, availableCount);
        }
        while (availableCount >= 2 && patternIndex == previousPatternIndex);

        return DeserializeFromBinary(availablePatterns[patternIndex]);
    }


    internal StarPatternPoints GetByAssetName(string value)
    {
        for (int i = 0; i<availablePatterns.Count; i++)
            if (availablePatterns[i].name == value)
                return DeserializeFromBinary(availablePatterns[i]);

        throw new ArgumentException("Pattern by name " + value + " not found");
    }
}
