/*
 * Builds rows of text and images from a marked-up string. LayoutText clears earlier rows, splits
 * the trimmed text on newlines and clones the row model once per line. LayoutRow empties each
 * clone and fills it with one piece per space- or tab-separated word, or with an image for a
 * {name} token. Sprites come from the collection first, then from Resources, and a missing one
 * shows as red text. A line that throws is logged, and the following lines are still laid out.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class TextWithImages : MonoBehaviour {
	private static readonly char[] SEPARATORS = new char[] {' ', '\t'};
	private static readonly char[] LINE_SEPARATORS = new char[] {'\n'};

	[Space]
	[SerializeField] private Transform rowLayout;

	[Header("Models used to instantiate")]
	[SerializeField] private GameObject rowModel;
	[SerializeField] private GameObject textModel;
	[SerializeField] private GameObject spriteModel;

	[Multiline]
	public string text = string.Empty;

	[Header("Sprites")]
	public SpriteCollection spriteCollection;

	private void Start() {
		LayoutText();
	}

	/// <summary>
	/// Clear all spawned row transforms
	/// </summary>
	public void ClearLayout() {
		// Walks the children backwards so destroying one doesn't shift the indices still to visit.
		// The row model itself is kept as the template.
		for (int i = rowLayout.childCount - 1; i >= 0; i--) {
			var child = rowLayout.GetChild(i).gameObject;
			if (child == rowModel) continue;
			DestroyImmediate(rowLayout.GetChild(i).gameObject);
		}

		rowModel.SetActive(false);
	}

	[ContextMenu("Layout text")]
	public void LayoutText() {
		ClearLayout();

		// Rows are cloned from rowModel, so it must contain a FlowLayoutGroup; otherwise no rows
		// are built.
		var flowRow = rowModel.GetComponentInChildren<FlowLayoutGroup>();
		if (flowRow == null) {
			Debug.LogError("Row model needs to contain FlowLayoutGroup!");
			return;
		}

		// The model is active only while cloning, so the clones start active while the template
		// itself stays hidden.
		rowModel.SetActive(true);

		string processedText = text.Trim();

		string[] splits = processedText.Split(LINE_SEPARATORS);

		foreach (var line in splits) {
			try {
				LayoutRow(line);
			} catch (System.Exception e) {
				Debug.LogError("Error parsing line: " + line + "\n" + e);
			}
		}

		rowModel.SetActive(false);
	}

	public void LayoutText(string text) {
		this.text = text;
		LayoutText();
	}

	private void LayoutRow(string line) {
		// Kick out of processing empty lines.
		bool emptyLine = false;
		string[] splits = null;

		if (string.IsNullOrEmpty(line)) {
			emptyLine = true;
		} else {
			splits = line.Split(SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries);
		}

		if (splits == null || splits.Length <= 0) {
			emptyLine = true;
		}

		// Instantiate a new row.
		GameObject rowGo = Instantiate(rowModel, rowLayout, false);
		// childCount already includes the new row, so the name counts every child of rowLayout
		// before it.
		rowGo.name = "Row" + (rowLayout.childCount - 1);
		Transform rowTr = rowGo.transform;

		// Destroy the placeholder row contents.
		for (int i = rowTr.childCount - 1; i >= 0; i--) {
			DestroyImmediate(rowTr.GetChild(i).gameObject);
		}

		// Force a reflow for the resulting empty row.
		if (emptyLine) return;

		for (int i = 0; i < splits.Length; i++) {
			string split = splits[i].Trim();
			if (string.IsNullOrEmpty(split))
				continue;

			string prefix = null;
			string suffix = null;
			string spriteName = null;

			int openBrace = split.IndexOf('{');
			// The close brace is searched from the open brace onward, or from 0 when there is
			// none. For "a{star}!", open is 1 and close is 6, giving prefix "a", sprite "star" and
			// suffix "!". Only the first pair in a word is read, and anything after it is plain
			// suffix text.
			int closeBrace = split.IndexOf('}', Mathf.Max(0, openBrace));

			if (openBrace >= 0 && closeBrace > openBrace) {
				string spriteString = split.Substring(openBrace, closeBrace - openBrace + 1);
				spriteName = spriteString.Substring(1, spriteString.Length - 2);

				if (openBrace > 0) {
					prefix = split.Substring(0, openBrace);
				}

				if (closeBrace < split.Length - 1) {
					suffix = split.Substring(closeBrace + 1);
				}
			}


			// Prefix, word and suffix pieces all share this name, while an image is named Img plus
			// the same index.
			string goName = "Word" + i;

			// Prefix
			if (!string.IsNullOrEmpty(prefix)) {
				AddTextPiece(rowTr, prefix, goName);
			}

			if (spriteName != null) {
				// Let the collection take priority
				Sprite sprite = null;
				if (spriteCollection != null)
					sprite = spriteCollection.FindSprite(spriteName);
				// Falls back to loading the braced name as a path under a Resources folder.
				if (sprite == null)
					sprite = Resources.Load<Sprite>(spriteName);

				if (sprite != null) {
					GameObject spriteGo = Instantiate(spriteModel, rowTr, false);
					spriteGo.GetComponent<Image>().sprite = sprite;
					spriteGo.name = "Img" + i;
				} else {
					Debug.LogWarning("Didn't find text sprite '" + spriteName + "'!");
					// Shows the unresolved token in red so the missing sprite stands out in the
					// layout.
					AddTextPiece(rowTr, "<color=#ff0000>{" + spriteName + "}", goName);
				}
			} else {
				AddTextPiece(rowTr, split, goName);
			}

			// Suffix
			if (!string.IsNullOrEmpty(suffix)) {
				AddTextPiece(rowTr, suffix, goName);
			}
		}
	}

	/// <summary>
	/// Clones the text model into the row, sets its TMP_Text content and name, and returns the new
	/// object.
	/// </summary>
	private GameObject AddTextPiece(Transform rowTr, string word, string goName) {
		GameObject textGo = Instantiate(textModel, rowTr, false);
		TMP_Text textComp = textGo.GetComponent<TMP_Text>();
		textComp.text = word;
		textGo.name = goName;
		return textGo;
	}
}
