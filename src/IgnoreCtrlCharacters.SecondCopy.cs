/*
 * Mirrors a serialized flag into the parseCtrlCharacters setting of a TextMeshPro text, which is
 * looked up on this object when none is assigned. The flag is applied in Awake, when the component
 * is reset in the editor, and whenever the property is set.
 */
using UnityEngine;

using TMPro;
using Candlelight;

public class IgnoreCtrlCharacters : MonoBehaviour {
    public TMP_Text tmpText;

    [SerializeField, PropertyBackingField("parseCtrlCharacters")]
    private bool _parseCtrlCharacters;

    public bool parseCtrlCharacters {
        get {
            return _parseCtrlCharacters;
        }
        set {
            _parseCtrlCharacters = value;
            FindAndSetValue();
        }
    }

    private void Awake() {
        FindAndSetValue();
    }

    private void Reset() {
        FindAndSetValue();
    }

    private void FindAndSetValue() {
        // Skips silently when no TMP_Text is assigned or found.
        if(tmpText == null ) {
            tmpText = GetComponent<TMP_Text>();
        }
        if(tmpText != null ) {
            tmpText.parseCtrlCharacters = _parseCtrlCharacters;
        }
    }
}
