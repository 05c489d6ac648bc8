/*
 * Trial object backed by a HotAirBalloon component on the same GameObject, which Balloon looks up
 * lazily. Activate and Disable flip IsDisabled, and its setter recolours the text.
 * ResetTrialObject returns the balloon to an unclickable, unhit, text-hidden state before the base
 * reset.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ingame;
using QuateVia.adaptation;

public class PirateTrialObject : TrialObject
{
    HotAirBalloon m_balloon;
    public HotAirBalloon Balloon
    {
        get
        {
            if (m_balloon == null)
            {
                m_balloon = GetComponent<HotAirBalloon>();
            }
            return m_balloon;
        }
    }

    bool _isDisabled = false;
    public bool IsDisabled
    {
        get { return _isDisabled; }
        private set
        {
            _isDisabled = value;
            UpdateFontTint();
        }
    }

    public override TrialItem Item
    {
        set
        {
            base.Item = value;
            // The GameObject name mirrors the assigned item, with "-" when the item is cleared.
            name = value == null ? "-" : value.name;
        }
        get { return base.Item; }
    }

    public Color TextColor = Color.white;
    void UpdateFontTint()
    {
        if (text != null)
        {
            var color = TextColor;
            if (IsDisabled)
            {
                // Dims RGB to 60% but keeps the text's current alpha rather than TextColor's. For
                // example, white becomes (0.6, 0.6, 0.6).
                color = new Color(color.r * 0.6f, color.g * 0.6f, color.b * 0.6f, text.color.a);
            }
            bool restoreFade = false;
            // A running balloon text fade is stopped around the colour change and restarted
            // afterwards.
            if (Balloon.IsTextFading)
            {
                restoreFade = true;
                Balloon.StopTextFade();
            }
            text.color = color;
            if (restoreFade)
            {
                Balloon.RestartTextFade();
            }
        }
    }

    protected override void Activate()
    {
        base.Activate();
        IsDisabled = false;
    }

    protected override void Disable()
    {
        base.Disable();
        IsDisabled = true;
    }
    public override void ResetTrialObject()
    {
        gameObject.SetClickable(false);
        // Going through the Item override also renames the object to "-".
        Item = null;
        transform.localRotation = Quaternion.identity;
        Balloon.FadeText(true, 0f);
        Balloon.isHit = false;
        Balloon.GetComponent<Collider>().enabled = true;
        Balloon.exploder.ResetExploder();
        base.ResetTrialObject();
    }
}
