/*
 * Indexes and reads loose resource files kept in an ExternalRes folder that sits beside the
 * application's data folder. The lazily created singleton scans that folder once and maps each
 * file's relative resource path to its absolute file URI. ContainsResource and
 * GetAvailableResources answer from that map. The blocking loaders ignore the map: they join the
 * folder with the caller's relative path and read the file synchronously. On OSX, map keys are
 * stored in Unicode decomposed form, while loader paths are converted to composed form before
 * reading.
 */
using QuateVia.files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using WaveLoader;

namespace QuateVia
{
    public class ExternalResourceLoader
    {
        private static ExternalResourceLoader _instance;
        /// <summary>
        /// Maps relative resource path to absolute file URI. It stays null when the external folder
        /// is missing, so ContainsResource returns false and GetAvailableResources returns null.
        /// </summary>
        private Dictionary<string, string> externalFiles;
        private DirectoryInfo externalDir;

        public bool OnOSX
        {
             get { return (Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.OSXPlayer);
             }
        }
        

        public static ExternalResourceLoader instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExternalResourceLoader();
                    // The scan runs only here, so files added to the folder after first access are
                    // not listed.
                    _instance.ListExternalResources();
                }
                return _instance;
            }
        }

        private void ListExternalResources()
        {
            if (externalFiles != null)
            {
                return;
            }
            DirectoryInfo dataDir = new DirectoryInfo(Application.dataPath);
            // The folder is a sibling of the data folder under the same parent.
            externalDir = new DirectoryInfo(Path.Combine(dataDir.Parent.FullName, "ExternalRes"));
            if (!externalDir.Exists)
            {
                Debug.Log("No external resource directory at " + externalDir.FullName);
                return;
            }
            externalFiles = new Dictionary<string, string>();
            foreach (FileInfo childFile in externalDir.GetFiles("*", SearchOption.AllDirectories))
            {
                //ignore hidden or system files
                if (childFile.Name.IndexOf('.') == 0)
                {
                    continue;
                }

                string resPath = childFile.DirectoryName;
                // Example: for a file at <root>/img/a.png, DirectoryName is <root>/img and the
                // substring skips the root and its separator, giving img; the key is then img
                // passed through NormalizeDirectory plus /a.png. A file directly in the root keeps
                // its full directory name at this step.
                if (resPath.Length > externalDir.FullName.Length)
                {
                    resPath = resPath.Substring(externalDir.FullName.Length + 1);
                }
                resPath = ResourceListHelper.NormalizeDirectory(resPath) + "/" + childFile.Name;
                Uri uri = new Uri(childFile.FullName);
                string filePath = uri.AbsoluteUri;

                if (OnOSX)
                {
                    // Keys are decomposed on OSX, so callers of ContainsResource there must pass
                    // decomposed strings to get a match.
                    resPath = resPath.Normalize(NormalizationForm.FormD);
                    filePath = filePath.Normalize(NormalizationForm.FormD);
                }
                // Indexer assignment lets a later duplicate key overwrite an earlier one instead
                // of throwing.
                externalFiles[resPath] = filePath;
            }
            Debug.Log(externalFiles.Count + " external files");
        }

        public Texture2D LoadTextureBlocking(string resourcePath)
        {
            // Uses the raw relative path rather than the map, so a file the scan skipped can still
            // be read; if resourcePath is rooted, Path.Combine returns it unchanged.
            string filePath = Path.Combine(externalDir.FullName, resourcePath);
            if (OnOSX)
            {
                filePath = filePath.Normalize(NormalizationForm.FormC);
            }
            
            byte[] data = File.ReadAllBytes(filePath);
            // The 1x1 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(data);
            return texture; 
        }

        public string LoadTextBlocking(string resourcePath)
        {
            string filePath = Path.Combine(externalDir.FullName, resourcePath);
            if (OnOSX)
            {
                filePath = filePath.Normalize(NormalizationForm.FormC);
            }
            return File.ReadAllText(filePath,Encoding.UTF8);
        }

        public AudioClip LoadAudioBlocking(string resourcePath)
        {
            string filePath = Path.Combine(externalDir.FullName, resourcePath);
            if (OnOSX)
            {
                filePath = filePath.Normalize(NormalizationForm.FormC);
            }
            byte[] data = File.ReadAllBytes(filePath);

            // The clip is named after the file-name part of the resource path.
            AudioClip audioClip = WaveLoader.WaveLoader.LoadWaveToAudioClip(data,Path.GetFileName(resourcePath));
            return audioClip;
        }

        public bool ContainsResource(string resPath)
        {
            return externalFiles != null && externalFiles.ContainsKey(resPath);
        }

        public List<string> GetAvailableResources()
        {
            if (externalFiles == null || externalFiles.Count <= 0)
            {
                // Returns null rather than an empty list when nothing was found; otherwise it
                // returns a fresh copy of the keys.
                return null;
            }
            List<string> l = new List<string>();
            l.AddRange(externalFiles.Keys);
            return l;
        }
    }
}
