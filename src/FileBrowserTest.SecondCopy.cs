/*
 * Unity component whose public methods open a file browser on the "ExportedProfiles" public
 * directory, logging the chosen directory or a cancel, or start a profile export.
 */
using UnityEngine;
using QuateVia;
using QuateVia.files;

	public class FileBrowserTest : MonoBehaviour
{
	/// <summary>
	/// The callbacks are static, so every instance passes the browser the same logging delegates.
	/// </summary>
	private static FileBrowser.DirectorySelectedDelegate DirSelected = (dir) => {
		Debug.Log ("Selected dir " + dir.FullName);
	};
	
	private static DefaultDelegate DialogCanceled = () => {
		Debug.Log ("Canceled");
	};

	public void ShowFileBrowser() {
		var dir = DataStorage.Instance.GetPublicDir ("ExportedProfiles");
		FileBrowser.ShowFileBrowser("Test", dir, FileBrowser.FileListType.FilesAndDirectories, 
		                            DirSelected, DialogCanceled);
	}

	public void ExportProfiles() {
		ProfileExporter.ExportProfiles ();
	}
}
