/*
 * Holds one house item's id, sprite and letter colour. LetterText gives the first character of the
 * item's translation in the "HousePassCode" category, or of the id when there is no translation.
 */
using System;
using UnityEngine;
using Localization;

[Serializable]
public class HouseItem
{
    public const string HOUSE_ITEM_TRANSLATION_KEY = "houseItem_";
    public string id;
    public Sprite sprite;
    public Color letterColor = Color.white;

    public string LetterText
    {
        get
        {
            string langPack = id;
            string tr = HOUSE_ITEM_TRANSLATION_KEY + id;
            
            if (Language.Has(tr, "HousePassCode"))
            {
                langPack = Language.Get(tr, "HousePassCode");
            }
            
            // If both the id and the translation are empty, index 0 throws.
            return langPack[0].ToString();
        }
    }
}
