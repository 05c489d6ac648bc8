/*
 * Relays page-turn calls to Inspector-bindable UnityEvents; OnPageTurnProgress takes an
 * AnimationEvent and forwards its intParameter and floatParameter.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Concrete subclasses are needed because Unity cannot serialize generic UnityEvent&lt;T&gt; fields
/// for the Inspector.
/// </summary>
[Serializable]
public class PageEvent : UnityEvent<int>
{
}

[Serializable]
public class PageProgressEvent : UnityEvent<int, float>
{
}

public class PageTurnListener : MonoBehaviour
{
	public PageEvent onPageTurnBegin = new PageEvent();

	public PageEvent onPageTurned = new PageEvent();

	public PageProgressEvent onPageTurnProgress = new PageProgressEvent();

	public void OnPageTurnBegin(int delta)
	{
		if (this.onPageTurnBegin != null)
		{
			this.onPageTurnBegin.Invoke(delta);
		}
	}

	public void OnPageTurned(int delta)
	{
		if (this.onPageTurned != null)
		{
			this.onPageTurned.Invoke(delta);
		}
	}

	public void OnPageTurnProgress(AnimationEvent e)
	{
		if (this.onPageTurnProgress != null)
		{
			this.onPageTurnProgress.Invoke(e.intParameter, e.floatParameter);
		}
	}
}
