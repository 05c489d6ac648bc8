/*
 * Cycles a set of TextMeshPro objects through a list of fonts, one step per ChangeFont call. Each
 * call applies the same font entry to every text, then advances the shared index, wrapping to zero
 * after the last entry.
 */
using UnityEngine;
using TMPro;

public class FontChange : MonoBehaviour{
	public TextMeshPro[] texts;
	
	public TMProHolder[] fonts;

	private int index = 0;

	[System.Serializable]
	public class TMProHolder {
		public TMP_FontAsset font;
		public Material material;
	}

	public void ChangeFont () {
		foreach (var text in texts) {
			var font = fonts[index];

			text.font = font.font;
			// The holder's own material takes priority, then the font asset's default material.
			if (font.material != null) {
				text.fontMaterial = font.material;
			}
			else if (font.font.material != null) {
				text.fontMaterial = font.font.material;
			}
		}

		index++;

		// With three fonts, the index goes 0, 1, 2, then back to 0.
		if (index >= fonts.Length) {
			index = 0;
		}
	}
}
