using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

using QuateVia.sound;
using QuateVia.files;
using System.IO;

namespace QuateVia {
    public class ResourceList {
        private enum ExtensionType {
            NONE,
            SOUND,
            IMAGE,
            OTHER
        };

        struct ResourceStruct {
            public string resourceName;
            public string nameWithoutExtension;
            public string directory;
        }

        private ResourceData resourceData;

        static ResourceList instance;

        public static ResourceList Instance { get { return instance; } }

        private static int totalLinkCount = 0;

        private ResourceList() {
            LoadResourceList();
#if USE_EXTERNAL_RES
            LoadExternalResources();
#endif
        }

        public static void ForceInit() {
            instance = null;
            instance = new ResourceList();
        }

        public static void DeInit() {
            instance = null;
        }

        private void LoadResourceList() {
            resourceData = new ResourceData();

            TextAsset textAsset = (TextAsset) Resources.Load("resources");
            if (textAsset != null) {
                List<string> list = FileOperations.ReadTextLinesList(textAsset.bytes, false);
                resourceData.soundFileNames = new Dictionary<string, List<ResourceVersion>>(list.Count + 100, StringComparer.OrdinalIgnoreCase);
                resourceData.imageFileNames = new Dictionary<string, List<ResourceVersion>>(list.Count / 2, StringComparer.OrdinalIgnoreCase);

                for (int idx = 0; idx < list.Count; idx++) {
                    string line = list[idx];
                    ExtensionType extensionType = GetExtensionType(line);

                    if (extensionType == ExtensionType.NONE) {
                        continue;
                    }

                    ResourceStruct resource = ParseResourceStruct(line);

                    if (extensionType == ExtensionType.SOUND) {
                        AddTo(resourceData.soundFileNames, resource);
                    } else if (extensionType == ExtensionType.IMAGE) {
                        AddTo(resourceData.imageFileNames, resource);
                    }
                }

                Resources.UnloadAsset(textAsset);
            }
		}

        public string FindImage(string imageFolder, string image) {
            List <ResourceVersion> res;
            if(resourceData.imageFileNames.TryGetValue(image, out res) && res.Count > 0) {
                if(string.IsNullOrEmpty(imageFolder)) {
                    return res[0].filePath;
                }

                for(int i = 0; i < res.Count; ++i) {
                    if(res[i].directoryPath.StartsWith(imageFolder, StringComparison.InvariantCultureIgnoreCase)) {
                        return res[i].filePath;
                    }
                }
            }
            return null;
        }

        [Conditional("USE_EXTERNAL_RES")]
        private void LoadExternalResources()
        {
            var names = ExternalResourceLoader.instance.GetAvailableResources();
            if(names != null) {
                for(int i = 0; i < names.Count; ++i) {
                    var item = names[i];
                    var rs  = ParseResourceStruct(item);

                    if(rs.resourceName.EndsWith(".wav", StringComparison.InvariantCultureIgnoreCase)) {
                        AddTo(resourceData.soundFileNames, rs);
                    } else if(rs.resourceName.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase)) {
                        AddTo(resourceData.imageFileNames, rs);
                    }
                }
            }
        }

        ResourceStruct ParseResourceStruct(string line) {
            return new ResourceStruct() {
                resourceName = line,
                nameWithoutExtension = Path.GetFileNameWithoutExtension(line),
                directory = string  // store normalized directory names to save memory since many entries will share the same directory
                    .Intern(ResourceListHelper.NormalizeDirectory(Path.GetDirectoryName(line)) + "/") 
            };
        }

        private static ExtensionType GetExtensionType(string filename) {
            int index = filename.LastIndexOf(".");
			if (index < 0) {
				return ExtensionType.NONE;
			}

            string extension = filename.Substring(index);
            if(extension.EqualsIgnoreCase(".mp3") ||
               extension.EqualsIgnoreCase(".ogg") ||
               extension.EqualsIgnoreCase(".wav")) {
                return ExtensionType.SOUND;
            }
            if(extension.EqualsIgnoreCase(".png") ||
               extension.EqualsIgnoreCase(".jpg") || extension.EqualsIgnoreCase(".psd") || extension.EqualsIgnoreCase(".tiff") || extension.EqualsIgnoreCase(".gif")) {
                return ExtensionType.IMAGE;
            }
            return ExtensionType.OTHER;
        }

        private void AddTo(Dictionary<string, List<ResourceVersion>> mapToAddFileNames, ResourceStruct resi) {
            ResourceVersion res = new ResourceVersion(resi.resourceName, resi.directory);

            string fileName = resi.nameWithoutExtension;
            // remove the last part starting with '$'
            fileName = fileName.ToLower();
            int index = fileName.IndexOf('$');
            if (index >= 0)
            {
                fileName = fileName.Substring(0, index);
                // add also the original name in case the resource has a '$' and play is called with a full name
                AddToSoundMap(mapToAddFileNames, res, fileName);
                AddToSoundMap(mapToAddFileNames, res, resi.nameWithoutExtension);
            }
            else
            {
                AddToSoundMap(mapToAddFileNames, res, fileName);
            }
        }

        static void AddToSoundMap(Dictionary<string, List<ResourceVersion>> mapToAddFileNames, ResourceVersion res, string fileName) {
            List<ResourceVersion> list;
            mapToAddFileNames.TryGetValue(fileName, out list);
            if (list == null)
            {
                list = new List<ResourceVersion>(1);
                mapToAddFileNames[fileName] = list;
            }
            ++totalLinkCount;
            list.Add(res);
        }

        public static string TrimResourcePath(string resourcePath, bool removeExtension = true) {
            while (resourcePath.Contains("\\"))
                resourcePath = resourcePath.Replace("\\", "/");
            while (resourcePath.Contains("//"))
                resourcePath = resourcePath.Replace("//", "/");
            if (resourcePath.StartsWith("/")) {
                resourcePath = resourcePath.Substring(1);
            }

            if(removeExtension) {
                var idx = resourcePath.LastIndexOf(".");
                var idx2 = resourcePath.LastIndexOf("/");
                if (idx >= 0 && idx > idx2) {
                    resourcePath = resourcePath.Substring(0, idx);
                }
            }
            return resourcePath;
        }

        public UnityEngine.Object GetSound(string resourcePath) {
            resourcePath = TrimResourcePath(resourcePath);

            UnityEngine.Object sound = Resources.Load<UnityEngine.Object>(resourcePath);

            if (sound == null) {
                Debug.LogWarning($"File \"{resourcePath}\" (resource path: {resourcePath}) does not exist");
            }

            return sound;
        }

        public string GetText(string resourcePath) {
            TextAsset textAsset = GetTextAsset(resourcePath);
            if (textAsset != null) {
                return textAsset.text;
            }
            return null;
        }

        private TextAsset GetTextAsset(string resourcePath) {
            resourcePath = TrimResourcePath(resourcePath);

            TextAsset textAsset = Resources.Load<TextAsset>(resourcePath);
            if (textAsset == null) {
                Debug.LogWarning($"File \"{resourcePath}\" (resource path: {resourcePath}) does not exist");
            }
            return textAsset;
        }

        public QuateVia.sound.RandomSound GetRandomSound(string soundFolder, string soundName) {
			
            soundName = soundName.ToLower();
            soundFolder = ResourceListHelper.NormalizeDirectory(soundFolder);

            // split it into folder and soundname so we can find the folder the sound exists
            soundName = ResourceListHelper.NormalizeDirectory(soundName);
            int i = soundName.LastIndexOf('/');
            if (i >= 0) {
                if (soundFolder.Length > 0) {
                    soundFolder = (soundFolder + "/");
                }
                soundFolder += soundName.Substring(0, i);
                soundName = soundName.Substring(i + 1);
            }

            if (!soundName.EndsWith(".")) {
                // remove extension from soundName
                try
                {
                    soundName = Path.GetFileNameWithoutExtension(soundName);
                }
                catch (ArgumentException e)
                {
                    Debug.LogError($"Invalid sound name: '{soundName}', is the item/level defined correctly?");
                    Debug.LogException(e);
                }
            }
            string soundPath = soundFolder + "/";

            // is it even in the folder
            List<ResourceVersion> files;

            List<string> soundFilePaths = new List<string>();
            if (resourceData.soundFileNames.TryGetValue(soundName, out files)) {
                foreach (var resv in files) {
                    if (resv.directoryPath.StartsWith(soundPath, StringComparison.InvariantCultureIgnoreCase) ||
                        resv.directoryPath.Equals(soundFolder, StringComparison.InvariantCultureIgnoreCase)) {
                        soundFilePaths.Add(resv.filePath);
                    }
                }
            }

            if (soundFilePaths.Count > 0) {
                return new RandomSound(soundFilePaths.ToArray());
            }

            return null;
        }

        public List<string> ListSoundsInDirectory(string directory, bool includeSubDirectories = false, bool removeExtensions = false) {
            directory = ResourceListHelper.NormalizeDirectory(directory);
            if(!directory.EndsWith("/"))
                directory += "/";
            var lst = new List<string>();
            listDirectoryContents(directory, resourceData.soundFileNames, lst, includeSubDirectories);

            if(removeExtensions) {
                for(int i = 0; i < lst.Count; ++i) {
                    var item = lst[i];
                    int pointPos = item.LastIndexOf('.');
                    if(pointPos >= 0) {
                        lst[i] = item.Substring(0, pointPos);
                    }
                }
            }
            return lst;
        }

        public List<string> ListImagesInDirectory(string directory, bool includeSubDirectories = false, bool removeExtensions = false) {
            directory = ResourceListHelper.NormalizeDirectory(directory);
            if (!directory.EndsWith("/"))
                directory += "/";
            var lst = new List<string>();
            listDirectoryContents(directory, resourceData.imageFileNames, lst, includeSubDirectories);

            if(removeExtensions) {
                for(int i = 0; i < lst.Count; ++i) {
                    var item = lst[i];
                    int pointPos = item.LastIndexOf('.');
                    if(pointPos >= 0) {
                        lst[i] = item.Substring(0, pointPos);
                    }
                }
            }

            return lst;
        }

        void listDirectoryContents(string directory, Dictionary<string, List<ResourceVersion>> resources, List<string> files, bool includeSubDirectories) {
            foreach(var list in resources.Values) {
                foreach(var e in list) {
                    if((includeSubDirectories && e.directoryPath.StartsWith(directory, StringComparison.InvariantCultureIgnoreCase)) ||
                        e.directoryPath.Equals(directory, StringComparison.InvariantCultureIgnoreCase)) {
                        if(!files.Contains(e.filePath)) files.Add(e.filePath);
                    }
                }
            }
        }

        UnityEngine.Object GetSoundResource(string fileName) {
            if (fileName == null || fileName.Length == 0) {
                return null;
            }
            return GetSound(fileName);
        }

        public bool Exists(string fileName) {
            if (fileName == null || fileName.Length == 0) {
                return false;
            }
            ExtensionType extensionType = GetExtensionType(fileName);
            if (extensionType == ExtensionType.SOUND) {
                return ExistsSoundResource(fileName);
            }
            Debug.LogError("Only sound file names are stored in the resource list");
            return false;
        }

        public bool ExistsSoundResource(string resourcePath) {
            UnityEngine.Object s = GetSound(resourcePath);
            return s != null;
        }

        public Sprite GetSprite(string resourcePath) {
            if (resourcePath == null || resourcePath.Length == 0) {
                throw new ArgumentException("No sprite file name given");
            }

            string spriteFile = resourcePath;
            if (IsImageResource(spriteFile)) {
                spriteFile = spriteFile.Substring(0, spriteFile.Length - 4);
            }

            spriteFile = TrimResourcePath(spriteFile);
            Sprite sprite = Resources.Load<Sprite>(spriteFile);
            if (sprite == null) {
                Debug.LogWarning($"Sprite \"{resourcePath}\" (resource path: {spriteFile}) does not exist");
            }
            return sprite;
        }

        private static float ParsePixelsPerUnit(string metaFile) {
            float pixelsPerUnit = 100;

            try {
            } catch (Exception e) {
                Debug.LogError($"Failed to parse .meta-file {metaFile}");
                Debug.LogException(e);
            }
            return pixelsPerUnit;
        }

        public static bool IsSoundResource(string resourcePath) {
            return GetExtensionType(resourcePath) == ExtensionType.SOUND;
        }

        public static bool IsImageResource(string resourcePath) {
            return GetExtensionType(resourcePath) == ExtensionType.IMAGE;
        }

        public UnityEngine.Object GetResource(string resourcePath, bool complainIfNotFound = true) {
            if (resourcePath == null || resourcePath.Length == 0) {
                return null;
            }
            UnityEngine.Object foundObject = GetSoundResource(resourcePath);
            if (foundObject == null && complainIfNotFound) {
                Debug.Log($"--------------ResourceLoader cannot find resource: {resourcePath}");
            }
            return foundObject;
        }
    }

}
