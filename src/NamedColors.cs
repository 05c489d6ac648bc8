/*
 * Resolves colour descriptors such as "light blue" into Unity colours. ParseColor splits off a
 * leading modifier word, and GetColor looks the name up in the serialized list and then brightens
 * or darkens the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Named colors")]
public class NamedColors : ScriptableObject
{
    [Serializable]
    public struct NamedColor
    {
        public string name;
        public string synonym;
        public Color color;
    }

    /// <summary>
    /// Searched in order and the first entry whose name or synonym matches wins, so a duplicate
    /// later in the list is never reached.
    /// </summary>
    public List<NamedColor> colors;

    /// <summary>
    /// An unknown name falls back to white. A modifier still applies to that fallback, so "dark" on
    /// an unknown name gives (0.75, 0.75, 0.75).
    /// </summary>
    public Color GetColor(string name, string modifier = null)
    {
        // Default color
        Color color = Color.white;

        foreach (NamedColor colorDef in colors)
        {
            if (colorDef.name.EqualsIgnoreCase(name) || colorDef.synonym.EqualsIgnoreCase(name))
            {
                color = colorDef.color;
                break;
            }
        }

        if (!string.IsNullOrEmpty(modifier))
        {
            switch (modifier.ToLowerInvariant())
            {
                case "bright":
                case "light":
                    // Shifts every channel by the same amount and clamps it, leaving alpha
                    // untouched; for example (0.9, 0.5, 0.1) becomes (1, 0.75, 0.35).
                    color = new Color(Mathf.Clamp01(color.r + 0.25f),
                        Mathf.Clamp01(color.g + 0.25f),
                        Mathf.Clamp01(color.b + 0.25f),
                        color.a);
                    break;
                case "dark":
                case "dim":
                    color = new Color(Mathf.Clamp01(color.r - 0.25f),
                        Mathf.Clamp01(color.g - 0.25f),
                        Mathf.Clamp01(color.b - 0.25f),
                        color.a);
                    break;
            }
        }

        return color;
    }

    public Color ParseColor(string colorDescriptor)
    {
        // Only the first space splits the text, so "very light blue" gives the modifier "very" and
        // the name "light blue".
        int index = colorDescriptor.IndexOf(' ');

        // Modifier - color
        if (index > 0)
        {
            string modifier = colorDescriptor.Substring(0, index).Trim();
            string color = colorDescriptor.Substring(index+1).Trim();

            return GetColor(color, modifier);
        }
        // Color only
        else
            return GetColor(colorDescriptor.Trim());
    }
}
