/*
 * Forwards a click to the SoundTest module, passing this button so that module can read its
 * folder.
 */
using QuateVia.game;
using QuateVia.game.testsounds;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.game.testsounds
{
	public class SoundFolderButton : MonoBehaviour
	{
		public string folder { get; set; }

		public Text text;

		public void SelectLetter()
		{
			GameModule.FindModule<SoundTest>().SelectFolder(this);
		}
	}
}
