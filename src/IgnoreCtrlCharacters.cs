/*
 * Keeps a TMP_Text's control-character parsing matched to a serialized flag, applying it on Awake,
 * on Reset and whenever the property is set.
 */
using UnityEngine;
using TMPro;

using Candlelight;

public class IgnoreCtrlCharacters : MonoBehaviour
{
	public TMP_Text tmpText;

	[SerializeField, PropertyBackingField("parseCtrlCharacters")]
	private bool _parseCtrlCharacters;
	public bool parseCtrlCharacters
	{
		get
		{
			return _parseCtrlCharacters;
		}
		set
		{
			_parseCtrlCharacters = value;

			FindAndSetValue();
		}
	}

	void Awake()
	{
		FindAndSetValue();
	}

	private void Reset()
	{
		FindAndSetValue();
	}
	
	private void FindAndSetValue()
	{
		// Falls back to a TMP_Text on the same GameObject; if none exists, the flag is stored but
		// not applied.
		if (tmpText == null)
		{
			tmpText = GetComponent<TMP_Text>();
		}

		if (tmpText != null)
		{
			tmpText.parseCtrlCharacters = _parseCtrlCharacters;
		}
	}
}
