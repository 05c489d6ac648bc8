/*
 * Gives a replayable pseudo-random stream: each draw hashes [draw counter, dimension1Progress,
 * dimension2Progress] with an XXHash seeded by seed, so equal seeds and progress values give equal
 * sequences, and Reset restarts the counter.
 */
using System;
using UnityEngine;
using HashLib;

public class HashRandom
{
    public HashRandom(int seed, int dimension1Progress = 0, int dimension2Progress = 0)
    {
        hash = new XXHash(seed);
        buf = new int[3];
        this.Reset(dimension1Progress, dimension2Progress);
    }
    public void Reset(int dimension1Progress = 0, int dimension2Progress = 0)
    {
        index = 0;
        buf[1] = dimension1Progress;
        buf[2] = dimension2Progress;
        buf[0] = 0;
    }
    public uint Next()
    {
        this.buf[0] = this.index++;
        return this.hash.GetHash(buf);
    }

    public float Value()
    {
        return (float)this.Next() / (float)uint.MaxValue;
    }

    public int Range(int min, int max)
    {
        // Needs max > min; e.g. Range(2, 5) is 2 + hash % 3, so a value from 2 to 4.
        return min + (int)(this.Next() % (max - min));
    }
    public float Range(float min, float max)
    {
        return min + this.Next() * (max - min) / (float)uint.MaxValue;
    }

    private XXHash hash;
    private int[] buf;
    private int index;
}
