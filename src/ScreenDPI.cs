/*
 * Reads Screen.dpi once and caches it, using 96 when the platform reports 0 or less. DPIMultiplier
 * scales against 96, so 192 DPI gives 2.
 */
using UnityEngine;

public class ScreenDPI
{
	public const float DEFAULT_DPI = 96f;
	
    private static float cachedDPI = 0;
	private static bool initialized;

    public static float DPI
    {
        get
        {
			if (!initialized)
			{
				initialized = true;
				cachedDPI = Screen.dpi;

				if (cachedDPI <= 0)
				{
					cachedDPI = DEFAULT_DPI;
				}
			}

            return cachedDPI;
        }
    }

	public static float DPIMultiplier
	{
		get
		{
			return DPI/DEFAULT_DPI;
		}
	}

	public static float SimulatedDPI
	{
		get
		{
			return ScreenDPI.DPI;
		}
	}
}
