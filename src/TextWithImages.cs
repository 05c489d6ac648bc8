using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Builds rows from text: one row per line, one piece per space- or tab-separated word, with a
/// {name} inside a word shown as a sprite.
/// </summary>
public class TextWithImages : MonoBehaviour
{
	private void Start()
	{
		this.LayoutText();
	}

	public void ClearLayout()
	{
		// Runs backwards because destroying a child shifts later indices. The row model is kept as
		// the template.
		for (int i = this.rowLayout.childCount - 1; i >= 0; i--)
		{
			GameObject gameObject = this.rowLayout.GetChild(i).gameObject;
			if (!(gameObject == this.rowModel))
			{
				// Destroyed at once, so childCount is already correct when new rows are named.
				UnityEngine.Object.DestroyImmediate(this.rowLayout.GetChild(i).gameObject);
			}
		}
		this.rowModel.SetActive(false);
	}

	[ContextMenu("Layout text")]
	public void LayoutText()
	{
		this.ClearLayout();
		FlowLayoutGroup componentInChildren = this.rowModel.GetComponentInChildren<FlowLayoutGroup>();
		// Without a FlowLayoutGroup nothing is built and the rows stay cleared.
		if (componentInChildren == null)
		{
			Debug.LogError("Row model needs to contain FlowLayoutGroup!");
			return;
		}
		// The template is active only while cloning, so clones start active; it is hidden again at
		// the end.
		this.rowModel.SetActive(true);
		// Trim drops blank lines at both ends. Empty lines in between become empty spacer rows.
		string[] array = this.text.Trim().Split(TextWithImages.LINE_SEPARATORS, StringSplitOptions.None);
		for (int i = 0; i < array.Length; i++)
		{
			// A line that throws is logged and skipped so the other rows still build.
			try
			{
				this.LayoutRow(array[i]);
			}
			catch (Exception ex)
			{
				Debug.LogError("Error parsing line: " + array[i] + "\n" + ex);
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
		bool flag = false;
		bool flag2 = false;
		string[] array = null;
		if (string.IsNullOrEmpty(line))
		{
			flag = true;
		}
		else
		{
			// A line wrapped in parentheses becomes a highlighted row: padded, centred, background
			// image on, larger font and 150x150 sprites.
			if (line.StartsWith("(") && line.EndsWith(")"))
			{
				flag2 = true;
				line = line.Substring(1, line.Length - 2);
			}
			array = line.Split(TextWithImages.SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		}
		// A line of only spaces or tabs also gives an empty row.
		if (array == null || array.Length <= 0)
		{
			flag = true;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.rowModel, this.rowLayout, false);
		gameObject.name = "Row" + (this.rowLayout.childCount - 1);
		FlowLayoutGroup component = gameObject.GetComponent<FlowLayoutGroup>();
		// Scales the clone's spacing; the template keeps its own value, so repeated layouts do not
		// compound.
		component.Spacing *= this.wordSpacingMul;
		if (flag2)
		{
			component.padding.top = 25;
			component.padding.bottom = 25;
			component.childAlignment = TextAnchor.MiddleCenter;
			gameObject.GetComponent<Image>().enabled = true;
		}
		Transform transform = gameObject.transform;
		// The clone copies the template's children. They are removed so only this line's pieces
		// remain.
		for (int i = transform.childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.DestroyImmediate(transform.GetChild(i).gameObject);
		}
		if (flag)
		{
			return;
		}
		for (int j = 0; j < array.Length; j++)
		{
			string text = array[j].Trim();
			if (!string.IsNullOrEmpty(text))
			{
				string text2 = null;
				string text3 = null;
				string text4 = null;
				// Only the first {...} pair in a word is used. Text around it becomes separate
				// pieces: "a{cat}s" gives "a", sprite cat, "s".
				int num = text.IndexOf('{');
				// Max keeps the start index valid when there is no '{'.
				int num2 = text.IndexOf('}', Mathf.Max(0, num));
				if (num >= 0 && num2 > num)
				{
					string text5 = text.Substring(num, num2 - num + 1);
					text4 = text5.Substring(1, text5.Length - 2);
					if (num > 0)
					{
						text2 = text.Substring(0, num);
					}
					if (num2 < text.Length - 1)
					{
						text3 = text.Substring(num2 + 1);
					}
				}
				string goName = "Word" + j;
				if (!string.IsNullOrEmpty(text2))
				{
					this.AddTextPiece(transform, text2, goName, flag2);
				}
				if (text4 != null)
				{
					// The sprite collection is searched first, then Resources under the same name.
					Sprite sprite = null;
					if (this.spriteCollection != null)
					{
						sprite = this.spriteCollection.FindSprite(text4);
					}
					if (sprite == null)
					{
						sprite = Resources.Load<Sprite>(text4);
					}
					if (sprite != null)
					{
						GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.spriteModel, transform, false);
						gameObject2.GetComponent<Image>().sprite = sprite;
						gameObject2.name = "Img" + j;
						if (flag2)
						{
							LayoutElement component2 = gameObject2.GetComponent<LayoutElement>();
							component2.preferredWidth = 150f;
							component2.preferredHeight = 150f;
						}
					}
					else
					{
						Debug.LogWarning("Didn't find text sprite '" + text4 + "'!");
						// A missing sprite is shown as its name in red so the gap is visible in
						// the layout.
						this.AddTextPiece(transform, "<color=#ff0000>{" + text4 + "}", goName, flag2);
					}
				}
				else
				{
					// A word without a complete {...} pair is shown as is, stray braces included.
					this.AddTextPiece(transform, text, goName, flag2);
				}
				if (!string.IsNullOrEmpty(text3))
				{
					this.AddTextPiece(transform, text3, goName, flag2);
				}
			}
		}
	}

	/// <summary>
	/// All pieces from one word share goName.
	/// </summary>
	private GameObject AddTextPiece(Transform rowTr, string word, string goName, bool wantBiggerFont)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.textModel, rowTr, false);
		TMP_Text component = gameObject.GetComponent<TMP_Text>();
		component.text = word;
		gameObject.name = goName;
		if (wantBiggerFont)
		{
			component.fontSize *= 1.1f;
		}
		return gameObject;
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
