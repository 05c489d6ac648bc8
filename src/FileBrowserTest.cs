/*
 * Opens a file browser on the public ExportedProfiles directory, listing both files and
 * directories, and logs either the chosen directory's full path or that the browser was cancelled.
 */
using UnityEngine;
using System.IO;

using QuateVia.files;

public class FileBrowserTest : MonoBehaviour
{
    public void ShowFileBrowser()
    {
        DirectoryInfo defaultDir = DataStorage.Instance.GetPublicDir("ExportedProfiles");

        FileBrowser.ShowFileBrowser("Test", defaultDir, FileBrowser.FileListType.FilesAndDirectories, (DirectoryInfo dir) =>
            {
                Debug.Log("Selected dir " + dir.FullName);
            }, () => 
            {
                Debug.Log("Canceled");
            });
    }

    public void ExportProfiles()
    {
        
    }
}
