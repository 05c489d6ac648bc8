/*
 * Scales each TextMesh Pro text under its game object to 1.5 times the size read at Start, or each
 * TextMesh when there is no TMP text. It restores the read sizes on disable and destroy. Start
 * reads the sizes once, applies the scale and registers the instance in a static list. LateUpdate
 * re-applies the scale every frame, so size changes made elsewhere are overwritten.
 * DestroyInstances destroys every registered component, and each one's OnDestroy resets sizes and
 * deregisters it.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagnifyText : MonoBehaviour
{

    private TextMesh[] texts;
    private TMPro.TMP_Text[] tmpTexts;
    /// <summary>
    /// This array is index-aligned with whichever text array is in use, TMP when any exist.
    /// </summary>
    private float[] origSize;
    private bool gotTexts = false;
    private bool gotTMPTexts = false;

    private static List<MagnifyText> instances;

    private void Start()
    {
        texts = GetComponentsInChildren<TextMesh>(true);
        tmpTexts = GetComponentsInChildren<TMPro.TMP_Text>(true);
        gotTexts = (texts != null && texts.Length > 0);
        gotTMPTexts = (tmpTexts != null && tmpTexts.Length > 0);
        if (!gotTexts && !gotTMPTexts)
        {
            Debug.LogError("MagnifyText added to " + gameObject + " without TextMesh / TMP component(s)!");
            // Disabling here triggers OnDisable, whose reset does nothing because both flags are
            // false.
            enabled = false;
            return;
        }

        // When both kinds exist, sizes are sized and saved from the TMP list, as resizing
        // below uses the TMP list, so the two must not be mixed.
        if (gotTMPTexts)
        {
            origSize = new float[tmpTexts.Length];
        }
        else if (gotTexts)
        {
            origSize = new float[texts.Length];
        }

        // For example, a TMP font size of 36 is stored here and shown as 54.
        for (int i = 0; i < origSize.Length; i++)
        {
            if (gotTMPTexts)
            {
                origSize[i] = tmpTexts[i].fontSize;
            }
            else if (gotTexts)
            {
                origSize[i] = texts[i].characterSize;
            }
        }
        MagnifyTextSize();

        if (instances == null)
        {
            instances = new List<MagnifyText>();
        }
        instances.Add(this);
    }

    private void OnEnable()
    {
        // The first OnEnable runs before Start, while both flags are still false, so nothing is
        // resized then.
        MagnifyTextSize();
    }

    private void OnDisable()
    {
        ResetTextSize();
    }

    private void OnDestroy()
    {
        ResetTextSize();
        if (instances != null)
        {
            instances.Remove(this);
        }
    }

    private void LateUpdate()
    {
        MagnifyTextSize();
    }

    private void MagnifyTextSize()
    {
        if (gotTMPTexts)
        {
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                // The size is computed from the stored size, not the current one, so repeated
                // calls don't compound: 36 stays at 54 rather than reaching 81.
                float size = origSize[i] * 1.5f;
                tmpTexts[i].fontSize = size;
            }
        }
        else if (gotTexts)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].characterSize = origSize[i] * 1.5f;
            }
        }
    }

    private void ResetTextSize()
    {
        if (gotTMPTexts)
        {
            for (int i = 0; i < tmpTexts.Length; i++)
            {
                float size = origSize[i];
                tmpTexts[i].fontSize = size;
            }
        }
        else if (gotTexts)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].characterSize = origSize[i];
            }
        }
    }

    public static void DestroyInstances()
    {
        if (instances == null || instances.Count <= 0)
        {
            return;
        }

		// A copy is walked so the list isn't changed mid-loop. Destroy takes effect at the end of
		// the frame, so each later OnDestroy finds the list already cleared.
		MagnifyText[] magnifies = new MagnifyText[instances.Count];
		instances.CopyTo (magnifies);
		foreach (MagnifyText mt in magnifies) {
			Destroy(mt);
		}
        instances.Clear();
    }
}
