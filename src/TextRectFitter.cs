/*
 * Each frame, the TextMeshPro text's preferred size is copied into the LayoutElement. The width is
 * capped at preferredWidth, and unless compact is set, the height is raised to at least 100.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
[RequireComponent(typeof(LayoutElement))]
public class TextRectFitter : MonoBehaviour
{
	private TextMeshProUGUI tmp;
	private LayoutElement layoutElement;

	[SerializeField] private bool compact;
	
	public float preferredWidth = 600;

	private void Awake()
	{
		tmp = GetComponent<TextMeshProUGUI>();
		layoutElement = GetComponent<LayoutElement>();
	}

	private void LateUpdate()
	{
		UpdateLayoutSize();
	}

	public void UpdateLayoutSize()
	{
		var width = Mathf.Min(preferredWidth, tmp.preferredWidth);
		// For example, a preferred height of 40 gives 100 normally and 40 when compact.
		var height = compact ? tmp.preferredHeight : Mathf.Max(100, tmp.preferredHeight);
		
		layoutElement.preferredWidth = width;
		layoutElement.preferredHeight = height;
	}
}
