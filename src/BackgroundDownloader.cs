/*
 * Downloads a URL in the background and saves the response bytes to a file. Download makes a
 * GameObject that survives scene loads, adds this component and sets url and file before Start
 * runs. Start then launches a coroutine that waits for the request, writes non-empty bytes, logs
 * IO failures and destroys the object in every case.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BackgroundDownloader : MonoBehaviour
{
    private string url;
    private FileInfo file;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(DownloadInternal());
    }

    private IEnumerator DownloadInternal()
    {
        WWW www = new WWW(url);
        yield return www;
        var bytesRead = www.bytes;
        // A null or empty response writes nothing, so any existing file is left as it was.
        if (bytesRead != null && bytesRead.Length > 0)
        {
            try
            {
                File.WriteAllBytes(file.FullName, bytesRead);
                Debug.Log("Downloaded " + bytesRead.Length + " bytes to " + file.FullName);
            }
            catch (IOException e)
            {
                // File may be locked by another copy of the game in this install
                Debug.LogWarning("Unable to save downloaded file " + file.FullName);
                Debug.LogWarning(e);
            }
        }
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }

    internal static void Download(string url, FileInfo file)
    {
        var go = new GameObject();
        go.name = "Background download";
        DontDestroyOnLoad(go);
        var downloader = go.AddComponent<BackgroundDownloader>();
        downloader.url = url;
        downloader.file = file;
    }
}
