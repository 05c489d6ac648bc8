using System;

/// <summary>
/// 32-bit Mersenne Twister held in longs masked to 32 bits. Only Next(int) is overridden;
/// NextDouble and the other Random members use the base class state.
/// </summary>
public class MersenneTwister : Random
{
	//
	// Mersenne Twister Random Number Generator
	//
	//

	// Period parameters
	private int N_RANDOM;
	private int M_RANDOM;
	private long MATRIX_A;   // constant vector a
	private long UPPER_MASK; // most significant w-r bits
	private long LOWER_MASK; // least significant r bits

	private long[] mt; // the array for the state vector
	private int mti; // mti==N_RANDOM+1 means mt[N_RANDOM] is not initialized

	public MersenneTwister()
	{
		// Only the low 32 bits of the tick count survive the seed mask.
		init_genrand( DateTime.Now.Ticks  );
	}
	
	/// <summary>
	/// The base Random receives the same seed, so its own members repeat for a given seed too.
	/// </summary>
	public MersenneTwister(int seed) : base(seed)
	{
		init_genrand( seed );
	}
	
	private void Init()
	{
		N_RANDOM = 624;
		M_RANDOM = 397;
		MATRIX_A = 2567483615L;   // constant vector a
		UPPER_MASK = 2147483648L; // most significant w-r bits
		LOWER_MASK = 2147483647L; // least significant r bits
		mt = new long[N_RANDOM];
		mti = N_RANDOM + 1; // mti==N_RANDOM+1 means mt[] is not initialized
	}
	
	// initializes mt[N_RANDOM] with a seed
	private void init_genrand( long s )
	{
		// Init must run first because it sizes mt and sets the constants used below.
		Init();
		
		mt[0] = s & 0xffffffffL;
		
		for (mti = 1; mti < N_RANDOM; mti++)
		{
			// Both factors are below 2^32, so the product (at most about 7.8e18) fits in a long
			// before masking.
			mt[mti] = (1812433253L * (mt[mti-1] ^ (mt[mti-1] >> 30)) + mti);
			// See Knuth TAOCP Vol2. 3rd Ed. P.106 for multiplier.
			// In the previous versions, MSBs of the seed affect
			// only MSBs of the array mt[].
			mt[mti] &= 0xffffffffL;
			// for >32 bit machines
		}
	}
	
	// generates a random number on [0,0xffffffff]-interval
	public long genrand_int32()
	{
		long y;
		long[] mag01 = new long[] {0x0L, MATRIX_A};
		// mag01[x] = x * MATRIX_A  for x = {0, 1}
		if (mti >= N_RANDOM) 
		{ // generate N_RANDOM words at one time
			if (mti == N_RANDOM + 1)    // if init_genrand() has not been called,
				init_genrand( 5489L ); // a default initial seed is used
			
			int kk;
			// The refill is split so kk + M_RANDOM never leaves the array. The second loop wraps
			// by subtracting N_RANDOM, and the last word pairs with mt[0].
			for (kk = 0; kk < N_RANDOM - M_RANDOM; kk++)
			{
				y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
				mt[kk] = mt[kk + M_RANDOM] ^ (y >> 1) ^ mag01[(int)(y & 0x1L)];
			}
			for (; kk < N_RANDOM - 1; kk++)
			{
				y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
				mt[kk] = mt[kk + (M_RANDOM - N_RANDOM)] ^ (y >> 1) ^ mag01[(int)(y & 0x1L)];
			}
			y = (mt[N_RANDOM - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
			mt[N_RANDOM - 1] = mt[M_RANDOM - 1] ^ (y >> 1) ^ mag01[(int)(y & 0x1L)];
			
			mti = 0;
		}
		
		y = mt[mti++];
		y ^= y >> 11;
		// y has at most 32 bits and each left shift is masked by a 32-bit constant, so the
		// tempered value stays in [0, 2^32-1].
		y ^= (y << 7) & 0x9d2c5680L;
		y ^= (y << 15) & 0xefc60000L;
		y ^= y >> 18;
		
		return y;
	}
	
	// generates a random number on [0,0x7fffffff]-interval
	private long genrand_int31()
	{
		return genrand_int32() >> 1;
	}
	
	// generates a random number on [0,1]-real-interval
	private double genrand_real1()
	{
		return (double)genrand_int32()*(1.0/4294967295.0); 
		// divided by 2^32-1
	} 
	
	// generates a random number on [0,1)-real-interval
	private double genrand_real2()
	{
		return (double)genrand_int32()*(1.0/4294967296.0); 
		// divided by 2^32
	}
	
	// generates a random number on (0,1)-real-interval
	private double genrand_real3()
	{
		return (((double)genrand_int32()) + 0.5)*(1.0/4294967296.0); 
		// divided by 2^32
	}
	
	// generates a random number on [0,1) with 53-bit resolution
	private double genrand_res53() 
	{ 
		// Combines 27 and 26 bits into a 53-bit integer, a * 2^26 + b, then scales by 2^-53.
		long a = genrand_int32() >> 5;
		long b = genrand_int32() >> 6; 
		return (((double)a) * 67108864.0 + (double)b) * (1.0/9007199254740992.0); 
	} 
	
	// ******
	// Overrides
	
	public override int Next(int maxValue)
	{			
		// The result is in [0, maxValue). A maxValue of 0 throws DivideByZeroException.
		return (int)genrand_int31() % maxValue;
	}
}
