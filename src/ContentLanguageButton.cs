/*
 * Holds inspector references to an icon, name text and description text.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContentLanguageButton : MonoBehaviour
{
    public Image icon;
    public TMP_Text nameText;
    public TMP_Text descriptionText;
}
