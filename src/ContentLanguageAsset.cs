/*
 * An asset holding a list of ContentLanguage entries, created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class ContentLanguageAsset : ScriptableObject
{
    public ContentLanguage[] languages;
}
