/*
 * Inspector-editable description of one content language: its icon, two-letter ISO code, display
 * name and a multi-line description.
 */
using UnityEngine;

[System.Serializable]
public struct ContentLanguage {
    public Sprite languageIcon;

    [Tooltip("Two letter ISO language code, e.g. 'ru'")]
    [Space]
    public string languageCode;
    [Tooltip("User visible language name, e.g. 'Russian'")]
    public string languageName;
    [Multiline]
    public string languageDescription;
}
