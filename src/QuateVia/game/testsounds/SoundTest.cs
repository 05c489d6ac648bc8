/*
 * Builds a sound browser. Start lists the sound assets under "sound", groups them by folder and
 * creates one folder button per folder in sorted order, then selects the first. Selecting a folder
 * highlights its button, hides all sound buttons and fills them again from a pool with that
 * folder's sounds. Start needs at least one sound, otherwise folderButtons[0] throws. Exiting
 * opens the player selector.
 */
namespace QuateVia.game.testsounds
{
	using QuateVia.playerselector;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class SoundTest : GameModule
	{
		public GameObject SoundFolderButtonPrefab;

		public GameObject soundButtonPrefab;

		public RectTransform startingLettersPanel;

		public RectTransform soundButtonsPanel;

		public Color selectedFolderColor;

		private SoundFolderButton selectedButton;

		private List<SoundFolderButton> folderButtons = new List<SoundFolderButton>();

		private List<SoundButton> soundButtons = new List<SoundButton>();

		private List<string> folderNames = new List<string>();

		/// <summary>
		/// Case-insensitive keys merge folders that differ only in case; folderNames keeps the
		/// first spelling seen.
		/// </summary>
		private Dictionary<string, List<string>> soundsMap = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);

		private void Start()
		{
			ListSoundFolders();
			SelectFolder(this.folderButtons[0]);
		}

		private void ListSoundFolders()
		{
			List<string> list = ResourceList.Instance.ListSoundsInDirectory("sound", true, true);
			for (int i = 0; i < list.Count; i++)
			{
				this.AddSound(list[i]);
			}
			// Folder names are sorted before buttons are made, so buttons appear in sorted order;
			// each folder's sound list is sorted afterwards.
			this.folderNames.Sort();
			for (int j = 0; j < this.folderNames.Count; j++)
			{
				this.AddFolderButton(this.folderNames[j]);
			}
			foreach (List<string> current in this.soundsMap.Values)
			{
				current.Sort();
			}
		}

		private void AddFolderButton(string text)
		{
			GameObject original = Instantiate(this.SoundFolderButtonPrefab);
			SoundFolderButton component = original.GetComponent<SoundFolderButton>();
			component.folder = text;
			component.text.text = text;
			this.folderButtons.Add(component);
			component.transform.SetParent(this.startingLettersPanel, false);
		}

		private void AddSound(string soundAssetPath)
		{
			// The folder is the text between the first and last slash. Example:
			// "sound/animals/dog" has slashes at 5 and 13, giving "animals"; "sound/a/b/c" gives
			// "a/b"; "sound/dog" has one slash and gives the empty folder.
			int firstSlash = soundAssetPath.IndexOf('/');
			int lastSlash = soundAssetPath.LastIndexOf('/');
			string folder = string.Empty;
			if (lastSlash > 0 && lastSlash > firstSlash)
			{
				folder = soundAssetPath.Substring(firstSlash + 1, lastSlash - (firstSlash + 1));
			}
			List<string> list = null;
			if (this.soundsMap.ContainsKey(folder))
			{
				list = this.soundsMap[folder];
			}
			else
			{
				list = new List<string>();
				this.soundsMap[folder] = list;
				this.folderNames.Add(folder);
			}
			list.Add(soundAssetPath);
		}

		public void SelectFolder(SoundFolderButton button)
		{
			// Choosing the selected folder again changes nothing.
			if (this.selectedButton == button)
			{
				return;
			}
			if (this.selectedButton != null)
			{
				Button component = this.selectedButton.GetComponent<Button>();
				component.image.color = Color.white;
			}
			this.selectedButton = button;
			this.selectedButton.GetComponent<Button>().image.color = this.selectedFolderColor;
			Resources.UnloadUnusedAssets();
			for (int i = 0; i < this.soundButtons.Count; i++)
			{
				this.soundButtons[i].gameObject.SetActive(false);
			}
			// Every button's folder came from folderNames, so it is always a key here.
			List<string> list = this.soundsMap[button.folder];
			for (int j = 0; j < list.Count; j++)
			{
				string text = list[j];
				SoundButton soundButton = this.GetSoundButton();
				soundButton.soundAsset = text;
				// The label shows only the text after the last slash.
				soundButton.text.text = text.Substring(text.LastIndexOf('/') + 1);
			}
		}

		/// <summary>
		/// Reuses the first inactive button and reactivates it, or else instantiates a new one; the
		/// pool never shrinks, so it grows to the largest folder shown.
		/// </summary>
		private SoundButton GetSoundButton()
		{
			SoundButton soundButton = null;
			for (int i = 0; i < this.soundButtons.Count; i++)
			{
				SoundButton soundButton2 = this.soundButtons[i];
				if (!soundButton2.gameObject.activeSelf)
				{
					soundButton = soundButton2;
					soundButton.gameObject.SetActive(true);
					break;
				}
			}
			if (soundButton == null)
			{
				GameObject gameObject = Instantiate(this.soundButtonPrefab);
				soundButton = gameObject.GetComponent<SoundButton>();
				soundButton.transform.SetParent(this.soundButtonsPanel, false);
				this.soundButtons.Add(soundButton);
			}
			return soundButton;
		}

		public override bool ExitModule()
		{
			PlayerSelector.StartPlayerSelector();
			return true;
		}
	}
}
