using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dissolves a graphic away over time seconds once dissolving is set; Reset shows it whole again.
/// StarsAnim dissolves the star slots that were not earned.
/// </summary>
public class Dissolve : MonoBehaviour
{
    public float time = 1f;
    public bool dissolving;

    private float amount;

    public void Reset()
    {
        dissolving = false;
        amount = 0f;
        Apply();
    }

    private void Update()
    {
        if (!dissolving)
        {
            return;
        }

        amount = Mathf.Clamp01(amount + Time.deltaTime / time);
        Apply();
        // Stops once fully dissolved; the graphic stays invisible until Reset.
        if (amount >= 1f)
        {
            dissolving = false;
        }
    }

    private void Apply()
    {
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            Color color = graphic.color;
            color.a = 1f - amount;
            graphic.color = color;
        }
    }
}
