using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using QuateVia.sound;
using QuateVia.files;
using Object = UnityEngine.Object;

namespace QuateVia {
/// <summary>
/// Singleton built by ForceInit from the "resources" text asset, which lists one resource path per
/// line.
/// </summary>
public class ResourceList {
	private ResourceData resourceData;
	private static ResourceList instance;
	private static int totalLinkCount;
	
	private ResourceList()  {
		LoadResourceList();
	}
	
	/** Get the only instance of ResourceList */
	public static ResourceList Instance {
		// Null until ForceInit runs, and again after DeInit.
		get { return instance; }
	}
	
	public static void ForceInit() {
		instance = null;
		instance = new ResourceList();
	}
	
	public static void DeInit() {
		instance = null;
	}
	
	
	private void LoadResourceList()  {
		// For the keys of the dictionaries, case-insensitivity of ordinal comparison allows catching wrong letter-cases
		// as well as avoids culture-specific shenanigans of default string comparison.
		resourceData = new ResourceData();
		var resourceListFileText = (TextAsset)Resources.Load("resources");
		if (resourceListFileText != null) {
			var resourceListFileContents = FileOperations.ReadTextLinesList(resourceListFileText.bytes, false);
			resourceData.soundFileNames = new Dictionary<string, List<ResourceVersion>>(resourceListFileContents.Count + 100, StringComparer.OrdinalIgnoreCase);
			resourceData.imageFileNames = new Dictionary<string, List<ResourceVersion>>(resourceListFileContents.Count / 2, StringComparer.OrdinalIgnoreCase);

			for (int i = 0; i < resourceListFileContents.Count; ++i) {
				string line = resourceListFileContents[i];
				ExtensionType extType = GetExtensionType(line);
				if (extType == ExtensionType.NONE) {
					continue; // Empty line, or other format
				}
				ResourceStruct resourceStruct = ParseResourceStruct(line);
				// OTHER lines, like NONE ones, are left out of both maps.
				if (extType == ExtensionType.SOUND) {
					AddTo(resourceData.soundFileNames, resourceStruct);
				} else if (extType == ExtensionType.IMAGE) {
					AddTo(resourceData.imageFileNames, resourceStruct);
				}
			}

			Resources.UnloadAsset(resourceListFileText);
		}
		
		// totalLinkCount is static and not reset by ForceInit. It counts a "$"-numbered file
		// twice, once per key.
		Debug.Log("Resource list elements " + totalLinkCount);
	}

	public string FindImage(string imageFolder, string image) {
		// When multiple variations of the same image resource exist, use the version from correct language folder
		List<ResourceVersion> versions;
		if (resourceData.imageFileNames.TryGetValue(image, out versions) && versions.Count > 0) {
			if (string.IsNullOrEmpty(imageFolder)) {
				return versions[0].filePath;
			} else {
				for (int i = 0; i < versions.Count; ++i) {
					// This prefix test has no trailing slash, so folder "en" also matches
					// "english/". The first matching version in list order wins.
					if (versions[i].directoryPath.StartsWith(imageFolder, StringComparison.OrdinalIgnoreCase)) {
						return versions[i].filePath;
					}
				}
			}
		}

		return null;
	}

	

	/// <summary>
	/// Calls to this method compile away unless USE_EXTERNAL_RES is defined. External files count
	/// only as .wav sounds or .png images.
	/// </summary>
	[System.Diagnostics.Conditional("USE_EXTERNAL_RES")]
	private void LoadExternalResources() {
		List<string> resourceFileContents = ExternalResourceLoader.instance.GetAvailableResources();
		if (resourceFileContents != null) {
			for (int i = 0; i < resourceFileContents.Count; ++i) {
				string line = resourceFileContents[i];
				var resourceStruct = ParseResourceStruct(line);
				if (resourceStruct.resourceName.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) {
					AddTo(resourceData.soundFileNames, resourceStruct);
				} else if (resourceStruct.resourceName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) {
					AddTo(resourceData.imageFileNames, resourceStruct);
				}		
			}
		}
	}
	
	private ResourceStruct ParseResourceStruct(string line) {
		ResourceStruct resourceStruct = new ResourceStruct();
		resourceStruct.resourceName = line;
		resourceStruct.nameWithoutExtension = Path.GetFileNameWithoutExtension(line);
		// Directories always end in "/", and a file at the root gets "/". Interning shares one
		// string among the many files of a folder.
		resourceStruct.directory = string.Intern(Path.GetDirectoryName(line) + "/");
		return resourceStruct;
	}

	private static ExtensionType GetExtensionType(string filename) {
		// The last dot decides. A path without any dot is NONE, and a dot only in a folder name,
		// as in "a.b/c", gives OTHER.
		int dotIndex = filename.LastIndexOf(".");
		if (dotIndex < 0) {
			return ExtensionType.NONE;
		}
		string extension = filename.Substring(dotIndex);
		if (extension.Equals(".mp3", StringComparison.OrdinalIgnoreCase) || extension.Equals(".ogg", StringComparison.OrdinalIgnoreCase)
			|| extension.Equals(".wav", StringComparison.OrdinalIgnoreCase))
		{
			return ExtensionType.SOUND;
		}
		if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase) || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
			|| extension.Equals(".psd", StringComparison.OrdinalIgnoreCase) || extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase)
			|| extension.Equals(".gif", StringComparison.OrdinalIgnoreCase))
		{
			return ExtensionType.IMAGE;
		}
		return ExtensionType.OTHER;
	}

	/** Converts given resource struct into ResourceVersion and adds it to the map of resources,
	 * including both the unmodified and simplified name versions. */
	private void AddTo(Dictionary<string, List<ResourceVersion>> mapToAddFileNames, ResourceStruct resi)
	{
		ResourceVersion res = new ResourceVersion(resi.resourceName, resi.directory);
		string fileName = resi.nameWithoutExtension;

		// Also add lower case and simplified versions of resource names to the map.
		fileName = fileName.ToLower();
		
		// The multi-instance resources have names ending for instance to "$12", which need to be removed for indexing
		int dollarIndex = fileName.IndexOf('$');
		if (dollarIndex >= 0) {
			fileName = fileName.Substring(0, dollarIndex);
			AddToSoundMap(mapToAddFileNames, res, fileName);
			AddToSoundMap(mapToAddFileNames, res, resi.nameWithoutExtension); // Also add the same ResourceVersion both with and without numbers
		} else {
			AddToSoundMap(mapToAddFileNames, res, fileName);
		}
	}

	private static void AddToSoundMap(Dictionary<string, List<ResourceVersion>> mapToAddFileNames, ResourceVersion res, string fileName) {
		List<ResourceVersion> versions;
		mapToAddFileNames.TryGetValue(fileName, out versions);
		if (versions == null) {
			versions = new List<ResourceVersion>(1);
			mapToAddFileNames[fileName] = versions;
		}
		totalLinkCount++;
		versions.Add(res);
	}

	/// <summary>
	/// Example: "\\sounds//dog.wav" becomes "sounds/dog", the form Resources.Load expects. The loop
	/// repeats because one Replace turns "///" into "//".
	/// </summary>
	public static string TrimResourcePath(string resourcePath) {
		while (resourcePath.Contains("\\")) {
			resourcePath = resourcePath.Replace("\\", "/");
		}
		while (resourcePath.Contains("//")) {
			resourcePath = resourcePath.Replace("//", "/");
		}
		// Remove first / if necessary
		if (resourcePath.StartsWith("/")) {
			resourcePath = resourcePath.Substring(1);
		}
		// Remove file type if necessary
		int dotIndex = resourcePath.LastIndexOf(".");
		int slashIndex = resourcePath.LastIndexOf("/");
		// Only a dot after the last slash counts as an extension, so "a.b/c" is left unchanged.
		if (dotIndex >= 0 && dotIndex > slashIndex) {
			resourcePath = resourcePath.Substring(0, dotIndex);
		}
		return resourcePath;
	}
	
	/** Gives the sound at the given location in the game file,
	 * i.e. full file name including path within the game file but not the game file location, i.e. it should not include paths like "stash/".
	 * 
	 * @return The sound resource */
	public Object GetSound(string resourcePath) {
		resourcePath = TrimResourcePath(resourcePath);
		Object soundFile = Resources.Load<Object>(resourcePath);
		if (soundFile == null) {
			Debug.LogWarning("File \"" + resourcePath + "\" (resource path: " + resourcePath + ") does not exist");
		}
		return soundFile;
	}

	public string GetText(string resourcePath) {
		Object textResource = GetOther(resourcePath);
		if (textResource != null && textResource is TextAsset) {
			return ((TextAsset) textResource).text;
		}
		return null;
	}

	public Object GetOther(string resourcePath) {
		resourcePath = TrimResourcePath(resourcePath);
		// Loads only as TextAsset, so any other asset type at the path yields null and a warning.
		TextAsset textFile = Resources.Load<TextAsset>(resourcePath);
		if (textFile == null) {
			Debug.LogWarning("File \"" + resourcePath + "\" (resource path: " + resourcePath + ") does not exist");
		}
		return textFile;
	}
	
	/** Gets a RandomSound object, that may contain only one element. Also accepts random sound file names (ending with '.') which are resolved to more specific file names
	 * @param soundFolder The root folder of the sounds to search.
	 * @param soundName File name without folder, without extension. When randomness required, filename path ends with '.'
	 * */
	public RandomSound GetRandomSound(string soundFolder, string soundName) {
		// Some files are stored in the resource list with lower case only
		soundName = soundName.ToLower();
		
		soundFolder = ResourceListHelper.NormalizeDirectory(soundFolder);
		soundName = ResourceListHelper.NormalizeDirectory(soundName);
		
		// A subfolder in the name moves into the folder: folder "sounds" with name "animals/dog"
		// searches "sounds/animals" for "dog".
		int index = soundName.LastIndexOf('/');
		if (index >= 0) {
			soundFolder = soundFolder + "/" + soundName.Substring(0, index);
			soundName = soundName.Substring(index + 1);
		}
		
		// Names ending in '.' select numbered variants: "dog.$3.wav" is indexed under "dog.", so
		// the dot must stay; stripping it would look up "dog" instead.
		if (!soundName.EndsWith(".")) {
			// Need to remove the extension, because we index the resources without extensions
			soundName = Path.GetFileNameWithoutExtension(soundName);
		}
		
		string soundFolderSlash = soundFolder + "/";
		List<ResourceVersion> versions;
		List<string> fileNames = new List<string>();
		if (resourceData.soundFileNames.TryGetValue(soundName, out versions)) {
			foreach (ResourceVersion version in versions) {
				// Comparing with the folder plus "/" matches the folder and its subfolders but not
				// siblings sharing a prefix, so "dog" does not match "dogs/".
				if (version.directoryPath.StartsWith(soundFolderSlash, StringComparison.OrdinalIgnoreCase) ||
					version.directoryPath.Equals(soundFolder, StringComparison.OrdinalIgnoreCase)
				) {
					fileNames.Add(version.filePath);
				}
			}
		} 
		
		if (fileNames.Count > 0)
		{
			return new RandomSound(fileNames.ToArray());
		}
		
		// Returns null, not an empty RandomSound, when no version lies in the folder.
		return null;
	}

	public List<string> ListSoundsInDirectory(string directory, bool includeSubDirectories = false, bool removeExtensions = false) {
		directory = ResourceListHelper.NormalizeDirectory(directory);
		// Stored directories end in "/", so the exact-folder Equals test needs the same ending.
		if (!directory.EndsWith("/")) directory += "/";
		List<string> files = new List<string>();
		listDirectoryContents(directory, resourceData.soundFileNames, files, includeSubDirectories);
		if (removeExtensions) {
			for (int i = 0; i < files.Count; i++) {
				string fileName = files[i];
				int index = fileName.LastIndexOf('.');
				if (index >= 0) {
					files[i] = fileName.Substring(0, index);
				}
			}
		}
		return files;
	}

	public List<string> ListImagesInDirectory(string directory, bool includeSubDirectories = false, bool removeExtensions = false) {
		directory = ResourceListHelper.NormalizeDirectory(directory);
		if (!directory.EndsWith("/")) directory += "/";
		List<string> files = new List<string>();
		listDirectoryContents(directory, resourceData.imageFileNames, files, includeSubDirectories);
		if (removeExtensions) {
			for (int i = 0; i < files.Count; i++) {
				string fileName = files[i];
				int index = fileName.LastIndexOf('.');
				if (index >= 0) {
					files[i] = fileName.Substring(0, index);
				}
			}
		}
		return files;
	}

	
	private void listDirectoryContents(string directory, Dictionary<string, List<ResourceVersion>> resources, List<string> files, bool includeSubDirectories)
	{
		// Scans every key. A "$"-numbered file is stored under two keys, so a path already in the
		// list is skipped.
		foreach (var entry in resources.Values)
		{
			foreach (var version in entry)
			{
				if ((includeSubDirectories && version.directoryPath.StartsWith(directory, StringComparison.OrdinalIgnoreCase)) ||
					version.directoryPath.Equals(directory, StringComparison.OrdinalIgnoreCase))
				{
					if (!files.Contains(version.filePath)) files.Add(version.filePath);
				}
			}
		}
	}
	
	private Object GetSoundResource(string fileName) {
		if (fileName == null || fileName.Length == 0) {
			return null;
		}
		return GetSound(fileName);
	}
	
	public bool Exists(string fileName) {
		if (fileName == null || fileName.Length == 0) {
			return false;
		}
		// Only sound extensions are checked. Any other name logs an error and returns false.
		ExtensionType type = GetExtensionType(fileName);
		
		if (type == ExtensionType.SOUND) {
			return ExistsSoundResource(fileName);
		}
		else {
			Debug.LogError("Only sound file names are stored in the resource list");
		}
		
		return false;
	}
	
	public bool ExistsSoundResource(string resourcePath) {
		// Checks by loading the asset, which logs a warning when it is missing.
		Object source = GetSound(resourcePath);
		return (source != null);
	}
	
	public Sprite GetSprite(string resourcePath) {
		if (resourcePath == null || resourcePath.Length == 0) {
			// Unlike the other getters, a missing name throws instead of returning null.
			throw new ArgumentException("No sprite file name given");
		}
		// If the sprite name ends in .ext for some extension, remove it
		string spriteName = resourcePath;
		if (IsImageResource(spriteName)) {
			spriteName = spriteName.Substring(0, spriteName.Length - 4); 
		}
		
		spriteName = TrimResourcePath(spriteName);
		Sprite sprite = Resources.Load<Sprite>(spriteName);
		if (sprite == null) {
			Debug.LogWarning("Sprite \"" + resourcePath + "\" (resource path: " + spriteName + ") does not exist");
		}
		return sprite;
	}

	private static float ParsePixelsPerUnit(string metaFile) {
		float pixelsPerUnit = 100;
		try {
		}
		catch (Exception e) {
			Debug.LogError("Failed to parse .meta-file " + metaFile);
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

	public Object GetResource(string resourcePath, bool complainIfNotFound = true) {
		if (resourcePath == null || resourcePath.Length == 0) {
			return null;
		}
		
		// Try each type of resource listing
		Object source = GetSoundResource(resourcePath);
		
		if (source == null) {
			if (complainIfNotFound) {
				Debug.Log("--------------ResourceLoader cannot find resource: " + resourcePath);
			}
		} 
		return source;
	}

	enum ExtensionType {
		NONE,
		SOUND,
		IMAGE,
		OTHER
	}

	struct ResourceStruct {
		public string resourceName;
		public string nameWithoutExtension;
		public string directory;
	}
}

}
