/*
 * Probes once per run, on a background thread, whether a 2 MiB temporary file can be written to
 * the common data folder, then deletes it. If the write raised an IOException, the disk space
 * warning is queued back on the main thread; any other exception is only logged.
 */
using System;
using System.IO;
using UnityEngine;
using QuateVia.files;
using QuateVia;

public class DiskSpaceChecker
{
	const int TEST_DATA_SIZE = 2 * 1024 * 1024;
	static bool tested = false;

	public DiskSpaceChecker()
	{
	}

	public static void PerformDiskSpaceCheck()
	{
		if( tested )
		{
			Debug.LogWarning("Prevented trying to rerun disk space check.");
			return;
		}
		FileInfo checkFile = DataStorage.Instance.GetCommonFile("disk_space_check" + DateTime.Now.Ticks/10000 + ".tmp");
		// Set before the async work starts, so a second call made while the probe is still running
		// is also refused.
		tested = true;
		Loom.RunAsync(() => 
		{
			bool showDiskSpaceIssue = false;
			try
			{
				if( ! checkFile.Directory.Exists )
					checkFile.Directory.Create();
				using(FileStream fs = new FileStream(checkFile.FullName, FileMode.CreateNew, FileAccess.ReadWrite))
				{
					byte[] data = new byte[1024*512];
					int written = 0;
					while( written < TEST_DATA_SIZE )
					{
						fs.Write(data, 0, data.Length);
						written += data.Length;
					}
				}
			}
			catch(IOException e)
			{
				Debug.Log("Disk space check: Writing test data failed! " + e.Message);
				showDiskSpaceIssue = true;
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				if( checkFile.Exists )
				{
					try { checkFile.Delete(); } catch(Exception) { }
				}
				if( showDiskSpaceIssue )
				{
					Loom.QueueOnMainThread( 
						() => { Ekapeli.EkapeliInstance.DiskSpaceWarning(); } );
				}
			}
		});
	}
	
}
