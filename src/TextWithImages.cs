/*
 * Builds a block of text and images by cloning a row template for each line of text and filling it
 * with pieces cloned from model objects. A line wrapped in parentheses becomes a highlighted row
 * with padding, centred alignment, its background image on, a larger font and 150-unit images.
 * Words are split on spaces and tabs, and a word may carry a {name} token that is looked up first
 * in spriteCollection, then in Resources, and otherwise shown in red as text. The template is
 * active only while rows are being cloned.
 */
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class TextWithImages : MonoBehaviour
{
	private void Start()
	{
		this.LayoutText();
	}

	public void ClearLayout()
	{
		// Counting down keeps the indices of children not yet visited valid as others are
		// destroyed.
		for (int i = this.rowLayout.childCount - 1; i >= 0; i--)
		{
			GameObject child = this.rowLayout.GetChild(i).gameObject;
			if (!(child == this.rowModel))
			{
				UnityEngine.Object.DestroyImmediate(this.rowLayout.GetChild(i).gameObject);
			}
		}
		this.rowModel.SetActive(false);
	}

	[ContextMenu("Layout text")]
	public void LayoutText()
	{
		this.ClearLayout();
		FlowLayoutGroup flowRow = this.rowModel.GetComponentInChildren<FlowLayoutGroup>();
		if (flowRow == null)
		{
			Debug.LogError("Row model needs to contain FlowLayoutGroup!");
			return;
		}
		// The template is activated only while cloning so the clones start active, then hidden
		// again.
		this.rowModel.SetActive(true);
		// Trim drops blank lines at either end, while blank lines inside are kept and become empty
		// spacer rows.
		string[] splits = this.text.Trim().Split(TextWithImages.LINE_SEPARATORS, StringSplitOptions.None);
		for (int i = 0; i < splits.Length; i++)
		{
			try
			{
				// Errors are logged per line, so one bad line does not stop the remaining rows.
				this.LayoutRow(splits[i]);
			}
			catch (Exception ex)
			{
				Debug.LogError("Error parsing line: " + splits[i] + "\n" + ex);
			}
		}
		this.rowModel.SetActive(false);
	}

	public void LayoutText(string text)
	{
		this.text = text;
		this.LayoutText();
	}

	private void LayoutRow(string line)
	{
		bool emptyLine = false;
		bool highlightedRow = false;
		string[] splits = null;
		if (string.IsNullOrEmpty(line))
		{
			emptyLine = true;
		}
		else
		{
			// "(Well done)" becomes a highlighted row holding "Well done"; "()" becomes an empty
			// but still highlighted row.
			if (line.StartsWith("(") && line.EndsWith(")"))
			{
				highlightedRow = true;
				line = line.Substring(1, line.Length - 2);
			}
			splits = line.Split(TextWithImages.SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		}
		if (splits == null || splits.Length <= 0)
		{
			emptyLine = true;
		}
		GameObject rowGo = UnityEngine.Object.Instantiate<GameObject>(this.rowModel, this.rowLayout, false);
		rowGo.name = "Row" + (this.rowLayout.childCount - 1);
		FlowLayoutGroup rowFlow = rowGo.GetComponent<FlowLayoutGroup>();
		// Only the clone's spacing is scaled, so the template's value stays the same between
		// layouts.
		rowFlow.Spacing *= this.wordSpacingMul;
		if (highlightedRow)
		{
			rowFlow.padding.top = 25;
			rowFlow.padding.bottom = 25;
			rowFlow.childAlignment = TextAnchor.MiddleCenter;
			rowGo.GetComponent<Image>().enabled = true;
		}
		Transform rowTr = rowGo.transform;
		// The children copied from the template are removed before the empty-line return, so empty
		// rows stay blank spacers.
		for (int i = rowTr.childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.DestroyImmediate(rowTr.GetChild(i).gameObject);
		}
		if (emptyLine)
		{
			return;
		}
		for (int j = 0; j < splits.Length; j++)
		{
			string split = splits[j].Trim();
			if (!string.IsNullOrEmpty(split))
			{
				string prefix = null;
				string suffix = null;
				string spriteName = null;
				int openBrace = split.IndexOf('{');
				// Searching from the '{' means only a '}' after it counts; Max keeps the start
				// index valid when there is no '{'.
				int closeBrace = split.IndexOf('}', Mathf.Max(0, openBrace));
				// Only the first brace pair is used, so "see{coin}now" gives prefix "see", sprite
				// "coin" and suffix "now"; without a pair the whole word is added as text.
				if (openBrace >= 0 && closeBrace > openBrace)
				{
					string spriteString = split.Substring(openBrace, closeBrace - openBrace + 1);
					spriteName = spriteString.Substring(1, spriteString.Length - 2);
					if (openBrace > 0)
					{
						prefix = split.Substring(0, openBrace);
					}
					if (closeBrace < split.Length - 1)
					{
						suffix = split.Substring(closeBrace + 1);
					}
				}
				// Every piece made from one word gets the same object name.
				string goName = "Word" + j;
				if (!string.IsNullOrEmpty(prefix))
				{
					this.AddTextPiece(rowTr, prefix, goName, highlightedRow);
				}
				if (spriteName != null)
				{
					Sprite sprite = null;
					if (this.spriteCollection != null)
					{
						sprite = this.spriteCollection.FindSprite(spriteName);
					}
					if (sprite == null)
					{
						sprite = Resources.Load<Sprite>(spriteName);
					}
					if (sprite != null)
					{
						GameObject spriteGo = UnityEngine.Object.Instantiate<GameObject>(this.spriteModel, rowTr, false);
						spriteGo.GetComponent<Image>().sprite = sprite;
						spriteGo.name = "Img" + j;
						if (highlightedRow)
						{
							LayoutElement spriteLayout = spriteGo.GetComponent<LayoutElement>();
							spriteLayout.preferredWidth = 150f;
							spriteLayout.preferredHeight = 150f;
						}
					}
					else
					{
						Debug.LogWarning("Didn't find text sprite '" + spriteName + "'!");
						// A missing sprite is shown as red text starting with its opening brace,
						// so it stands out in the layout.
						this.AddTextPiece(rowTr, "<color=#ff0000>{" + spriteName + "}", goName, highlightedRow);
					}
				}
				else
				{
					this.AddTextPiece(rowTr, split, goName, highlightedRow);
				}
				if (!string.IsNullOrEmpty(suffix))
				{
					this.AddTextPiece(rowTr, suffix, goName, highlightedRow);
				}
			}
		}
	}

	private GameObject AddTextPiece(Transform rowTr, string word, string goName, bool wantBiggerFont)
	{
		GameObject textGo = UnityEngine.Object.Instantiate<GameObject>(this.textModel, rowTr, false);
		TMP_Text textComp = textGo.GetComponent<TMP_Text>();
		textComp.text = word;
		textGo.name = goName;
		if (wantBiggerFont)
		{
			// Highlighted rows scale the model's font size by 1.1, so 30 becomes 33.
			textComp.fontSize *= 1.1f;
		}
		return textGo;
	}

	private static readonly char[] SEPARATORS = new char[]
	{
		' ',
		'\t'
	};

	private static readonly char[] LINE_SEPARATORS = new char[]
	{
		'\n'
	};

	[Space]
	[SerializeField]
	private Transform rowLayout;

	[Header("Models used to instantiate")]
	[SerializeField]
	private GameObject rowModel;

	[SerializeField]
	private GameObject textModel;

	[SerializeField]
	private GameObject spriteModel;

	[Header("Sprites")]
	public SpriteCollection spriteCollection;

	[Multiline]
	public string text = string.Empty;

	public float wordSpacingMul = 1f;
}
