/*
 * Plays an overlay demo of a trial. RunDemo fades the overlay in, starts RunDemoInternal and polls
 * DemoRunning until ContinueButtonPressed clears it, then fades out and destroys the target
 * object. RunDemoInternal spells out the non-target items as one spaced text, shrinks the spacing
 * through MoveLetters while PlayLetterSounds highlights each item as its sound plays, then plays
 * the target's sound twice. These coroutines share highlightedIndex, spacingOriginal and
 * LetterSoundsPlayed, which SpaceText reads on every redraw. ReplayButtonPressed restarts
 * RunDemoInternal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.adaptation;

public class TrialDemoShower : MonoBehaviour
{

	public Image backGround;
	public GameObject trialDemoItem;
	public Canvas canvas;
	int LetterSoundsPlayed;
	float spacingOriginal;
	int highlightedIndex;
	public GameObject continueButton;
	public GameObject replayButton;
	bool DemoRunning;
	Trial trialDemo;
	TMPro.TextMeshProUGUI text;
	GameObject target;
	Coroutine RunningDemo;
	public AudioSource DemoEndSoundEffect;

	QuateVia.sound.BaseSoundEngine soundEngine;
	int SeenDemosCount;

	protected internal virtual IEnumerator RunDemo(Trial trialDemo)
	{
		// Reads the stored demo count (0 if unset) and saves it incremented by one.
		SeenDemosCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(QuateVia.player.ProgressID.SeenDemosCount, 0);
		QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(QuateVia.player.ProgressID.SeenDemosCount, SeenDemosCount + 1);
		soundEngine = GameObject.FindObjectOfType<QuateVia.ingame.BaseTrialGame>().trialSoundEngine;
		this.trialDemo = trialDemo;
		continueButton.SetActive(true);
		replayButton.SetActive(false);
		// Alpha is set to 0 instantly so the 0.5 s fade to 0.8 always starts from transparent.
		backGround.CrossFadeAlpha(0, 0, true);
		backGround.CrossFadeAlpha(0.8f, 0.5f, true);
		DemoRunning = true;
		canvas.enabled = true;
		Camera cam = QuateVia.Game.GetGUICamera();
		if (cam != null)
		{
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = cam;
			canvas.planeDistance = 1f;
		}
		yield return new WaitForSeconds(0.5f);
		RunningDemo = StartCoroutine(RunDemoInternal());
		
		// Only ContinueButtonPressed clears DemoRunning, so this loop waits for the player.
		while(DemoRunning)
		{
			yield return new WaitForSeconds(0.2f);
				
		}

		if(DemoEndSoundEffect != null)
		{
			DemoEndSoundEffect.Play();
		}
		text.CrossFadeAlpha(0, 0.25f, true);
		backGround.CrossFadeAlpha(0, 0.25f, true);
		yield return new WaitForSeconds(0.5f);
		canvas.enabled = false;
		Destroy(target);
		target = null;
		yield return new WaitForSeconds(0.75f);
	}

	protected internal virtual IEnumerator RunDemoInternal()
	{

		// A replay starts here again, so the previous target object is removed first.
		if (target != null)
		{
			Destroy(target);
			target = null;
		}
		highlightedIndex = -1;
		LetterSoundsPlayed = 0;
		continueButton.SetActive(true);
		Rect canvasRect = canvas.GetComponent<RectTransform>().rect;



		List<TrialItem> items = new List<TrialItem>();
		TrialItem targetItem = null;
		for (int e = 0; e < trialDemo.Items.Count; e += 1)
		{
			TrialItem ti = trialDemo.Items[e];
			if (!ti.isTarget)
			{
				items.Add(ti);
			}
			else
			{
				GameObject go = Create(ti.PlainText);
				target = go;
				targetItem = ti;
			}
		}
		// Requires a target item in the trial, since text comes from the object created for it.
		text = target.GetComponentInChildren<TMPro.TextMeshProUGUI>();
		// The area is a square centred on the canvas with side equal to canvas height; e.g. height
		// 600 and 4 items gives 0.2 * 600 / 3 = 40 spacing.
		float areaXMin = (canvasRect.center.x) - (canvasRect.height * 0.5f);
		float areaXMax = (canvasRect.center.x) + (canvasRect.height * 0.5f);
		spacingOriginal = 0.2f * ((areaXMax - areaXMin) / (items.Count - 1));
		text.text = SpaceText(spacingOriginal, items);
		Coroutine LetterMover = StartCoroutine(MoveLetters(text, items));
		yield return new WaitForSeconds(0.4f);
		// First pass runs while MoveLetters shrinks the spacing; the count change makes
		// MoveLetters speed up.
		yield return StartCoroutine(PlayLetterSounds(text, items, targetItem, soundEngine, 0.5f));
		LetterSoundsPlayed++;
		yield return LetterMover;
		// Second pass after the letters have closed up, with a negative gap so each sound starts
		// 0.2 s before the previous one ends.
		yield return StartCoroutine(PlayLetterSounds(text, items, targetItem, soundEngine, -0.2f));
		LetterSoundsPlayed++;





		// Shows the whole target word in orange twice, restoring plain text when its sound
		// finishes.
		for (int i = 0; i < 2; ++i)
		{
			yield return new WaitForSeconds(1f);
			bool playedTarget = false;
			if (text == null)
			{
				yield break;
			}
			text.text = "<#FF8000>" + targetItem.PlainText + "</color>";
			if (DemoRunning)
			{
				soundEngine.LoadAndQueueSounds(targetItem.ItemSounds, delegate (QuateVia.sound.QueuedSound obj)
				{
					playedTarget = true;
					if (text == null)
					{
						return;
					};
					text.text = targetItem.PlainText;
				}, null);
				while (!playedTarget)
				{
					yield return new WaitForSeconds(0.2f);
				}
				continueButton.SetActive(true);
				replayButton.SetActive(true);
			}
		}
		if (DemoRunning)
		{
			continueButton.SetActive(true);
			replayButton.SetActive(true);
		}
	}

	/// <summary>
	/// If every item's first clip has a positive length, plays them on a timer of length plus gap;
	/// otherwise falls back to queued playback whose callbacks set and clear the highlight.
	/// </summary>
	protected internal virtual IEnumerator PlayLetterSounds(TMPro.TextMeshProUGUI text, List<TrialItem> items, TrialItem targetItem, QuateVia.sound.BaseSoundEngine soundEngine, float timeInBetweenSounds)
	{
		var lengths = new List<float>();
		var clips = new List<AudioClip>();
		bool lengthsFound = true;
		for (int ca = 0; ca < items.Count; ca++)
		{
			AudioClip clip = QuateVia.sound.BaseSoundEngine.LoadClip(items[ca].FirstItemSound);
			float length = clip.length;
			if (length <= 0)
			{
				lengthsFound = false;
			}
			lengths.Add(length);
			clips.Add(clip);
		}


		if (lengthsFound)
		{
			for (int ib = 0; ib < items.Count; ib++)
			{
				highlightedIndex = ib;
				if (text == null)
				{
					yield break;
				}
				text.text = SpaceText(spacingOriginal, items);
				soundEngine.PlayIndependent(clips[ib], 1, 1);
				yield return new WaitForSeconds(lengths[ib] + timeInBetweenSounds);
				highlightedIndex = -1;
				if (text == null)
				{
					yield break;
				}
				text.text = SpaceText(spacingOriginal, items);
			}
		}
		else
		{
			for(int ib = 0; ib < items.Count; ib++)
			{
				bool played = false;
				TrialItem item = items[ib];
				soundEngine.LoadAndQueueSounds(item.ItemSounds, delegate (QuateVia.sound.QueuedSound obj)
				{
					highlightedIndex = -1;
					text.text = SpaceText(spacingOriginal, items);
					played = true;
				}, delegate(QuateVia.sound.QueuedSound arg)
				{
					// Runs as the sound starts, highlighting item ib; the other callback runs when
					// it ends and releases the wait loop.
					highlightedIndex = ib;
					text.text = SpaceText(spacingOriginal, items);
				}, 0f, 1.5f);
				while (!played)
				{
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Joins item texts with TextMeshPro space tags when the spacing exceeds 0.01, wrapping the
	/// highlighted item in orange.
	/// </summary>
	string SpaceText(float spacingOriginal, List<TrialItem> items)
	{
		var sb = new System.Text.StringBuilder();
		for (int c = 0; c < items.Count; c++)
		{
			if (c > 0 && spacingOriginal > 0.01f)
			{
				sb.Append("<space=" + spacingOriginal + ">");
			}
			if (highlightedIndex == c)
			{
				sb.Append("<#FF8000>");
			}
			sb.Append(items[c].PlainText);
			if (highlightedIndex == c)
			{
				sb.Append("</color>");
			}
		}
		return sb.ToString();
	}


	protected internal virtual IEnumerator MoveLetters(TMPro.TextMeshProUGUI text, List<TrialItem> items)
	{
		float speed = 0;

		// animation reducing the between letter spacing over time
		while (spacingOriginal > 0)
		{
			// After the first sound pass, speed eases quickly toward 10; otherwise it creeps
			// toward 0.7, so letters barely move until then.
			if (LetterSoundsPlayed == 1)
			{
				speed = Mathf.Lerp(speed, 10, Time.deltaTime * 2f);
			}
			else
			{
				speed = Mathf.Lerp(speed, 0.7f, Time.deltaTime * 0.047f);
			}

			spacingOriginal = Mathf.Lerp(spacingOriginal, 0f, Time.deltaTime * speed);
			// Below 10 it also drops linearly by 10 per second, so the ease toward 0 ends at
			// exactly 0 and the loop exits.
			if (spacingOriginal < 10)
			{
				spacingOriginal -= Time.deltaTime * 10;
				if (spacingOriginal < 0)
				{
					spacingOriginal = 0;
				}
			}

			if (text == null)
			{
				yield break;
			}
			text.text = SpaceText(spacingOriginal, items);
			yield return null;
		}
	}

	private GameObject Create(string textToShow)
	{
		GameObject obj = Instantiate(trialDemoItem);
		obj.SetActive(true);

		TMPro.TextMeshProUGUI textField = obj.GetComponentInChildren<TMPro.TextMeshProUGUI>();
		RectTransform objRectTransform = obj.GetComponent<RectTransform>();
		objRectTransform.SetParent(canvas.transform, true);

		textField.text = textToShow;
		textField.ForceMeshUpdate();

		objRectTransform.localScale = Vector3.one;
		objRectTransform.anchoredPosition = Vector2.zero;
		
		// Sizes the box from the first line's width; e.g. font size 36 gives padding 76, so width
		// + 38 by 76.
		float width = textField.textInfo.lineInfo[0].length;
		float padding = textField.fontSize + 40f;
		objRectTransform.sizeDelta = new Vector2(width + padding * 0.5f, padding);

		return obj;
	}

	public void ContinueButtonPressed()
	{
		continueButton.SetActive(false);
		replayButton.SetActive(false);
		// Ends RunDemo's wait and stops further target replays in RunDemoInternal.
		DemoRunning = false;
		soundEngine.StopAllSounds(true);
	}

	public void ReplayButtonPressed()
	{
		// RunDemoInternal clears its own state and old target on entry, so restarting it replays
		// from the beginning.
		if (RunningDemo != null)
		{
			StopCoroutine(RunningDemo);
		}

		RunningDemo = StartCoroutine(RunDemoInternal());
	}

}
