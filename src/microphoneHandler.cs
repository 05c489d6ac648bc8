/*
 * Gives static, shared access to microphone recording. Callers poll IsRecording, maxVolume and
 * GetProgress every frame. GetProgress sums per-compressor counters under a lock so it can be read
 * from any thread.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class MicrophoneHandler {

	private static AudioClip data;
	private static int readHead;

	private static float[] temporaryBuffer;
	private static float[][] buffer;

	public static bool ExistsMicrophone()
	{
		return false;
	}

	private class Compressor
	{
		/// <summary>
		/// Amounts of work finished and expected, which GetProgress aggregates.
		/// </summary>
		public int done, total;
		internal FileStream stdout;
	}
	private static List<Compressor> compressors = new List<Compressor>();

	public static bool StartRecording(System.IO.FileInfo OutputFile)
	{
		UnityEngine.Debug.LogError( "USE_MICROPHONE not set" );
		return false;
    }

	// can be called from any thread if you want to display progress
	public static float GetProgress()
	{
		int done = 0, total = 0;
		lock( compressors )
			foreach( var c in compressors )
			{
				done += c.done;
				total += c.total;
			}
		// With compressors reporting 30 done of 120 in total, this returns 0.25.
		if( total > 0 )
			return (float) done / total;
		// Compressors that have not reported any total yet give 0, so callers keep waiting.
		if( compressors.Count > 0 )
			return 0f;
		// No compressors means nothing is pending; FixedUpdate treats 1 as finished.
		return 1f;
	}

	private static void WriteWaitingOggPackets( Compressor c, bool forceAll = false )
	{
	}

	internal static bool IsRecording()
	{
		return false;
	}

	private static void WriteOggPages( bool forceAll, Compressor c )
	{
	}

	internal static void Stop()
	{
	}

	/// <summary>
	/// Read by the recorder game to scale and colour its volume indicator.
	/// </summary>
	public static float maxVolume = 0f; // 0 .. 1

    public static void FeedDataFromMicrophoneToCompressor( bool forceAll = false )
    {
    }
}
