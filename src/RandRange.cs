/*
 * Random helpers over UnityEngine.Random or a supplied MersenneTwister.
 */
using UnityEngine;
public static class RandRange
{		
	public static int RandInt(int low, int high)
	{
		return Random.Range(low, high);
	}
	
	public static int RandInt(MersenneTwister presetRandom, int low, int high)
	{
		int range = high - low;
		if (range == 0) return low;
		// Yields low to high - 1 when high > low; equal bounds return low.
		return low + (int)(presetRandom.genrand_int32() % range);		
	}

	public static float RandFloat(float low, float high)
	{
		return Random.Range(low, high);
	}

	public static float RandFloat(MersenneTwister presetRandom, float low, float high)
    { 
		float range = high - low;
		// MersenneTwister doesn't override NextDouble, so this uses System.Random's own sequence.
		return low + (float)presetRandom.NextDouble() * range;
    }		
	
	public static bool RandBool()
	{
		return Random.value > 0.5f;
	}

}
