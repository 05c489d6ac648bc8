/*
 * Debug shortcut: pressing the key, with the modifier held unless it is None, sets the pattern
 * from the text asset's name and advances its progress.
 */
using UnityEngine;
using QuateVia.ingame;

public class DebugStarPattern : MonoBehaviour
{
    [SerializeField]
    private StarPattern pattern;
    [SerializeField]
    private TextAsset patternFile;
    [SerializeField]
    private KeyCode keyModifier = KeyCode.AltGr;
    [SerializeField]
    private KeyCode key = KeyCode.H;
    private void Update()
    {
        if (Input.GetKeyDown(key))
        {
            if (keyModifier == KeyCode.None || Input.GetKey(keyModifier))
            {
                if (!pattern.IsAnimating)
                {
                    pattern.PatternId = patternFile.name;
                    // Progress rises by one less than StarsLeft, e.g. 5 left adds 4.
                    pattern.Progress += pattern.StarsLeft - 1;
                }
            }
        }
    }
}
