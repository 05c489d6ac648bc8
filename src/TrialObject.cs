/*
 * Abstract trial object base that looks up its TextMeshPro text among children when none is
 * assigned, ties text visibility to that text object's active state, and switches clickability on
 * activate, deactivate and disable.
 */
using UnityEngine;
using QuateVia;
using QuateVia.game;

/// <summary>
/// Game object for an item trial
/// </summary>
public abstract class TrialObject : BaseTrialObject
{
    protected virtual void Awake()
    {
        if (text == null)
        {
            text = gameObject.GetComponentInChildrenRecursive<TMPro.TextMeshPro>();
        }
    }

    public override bool TextEnabled
    {
        get { return text != null ? text.gameObject.activeSelf : false; }
        set { if (text != null) text.gameObject.SetActive(value); }
    }

    protected override void Activate()
    {
        gameObject.SetActive(true);
        gameObject.SetClickable(true);
    }

    protected override void Deactivate()
    {
        gameObject.SetClickable(false);
        base.Deactivate();
    }

    /// <summary>
    /// A disabled object stays visible, with its game object kept active, but stops taking clicks;
    /// Deactivate also calls the base Deactivate.
    /// </summary>
    protected override void Disable()
    {
        gameObject.SetActive(true);
        gameObject.SetClickable(false);
    }
}
