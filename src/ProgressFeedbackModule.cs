/*
 * Shows bars for letter, syllable and word progress and animates the gains queued during play.
 * AddProgress collects per-type increments in a static list that outlives module instances. Start
 * loads the stored values into the bars, saves the increased values to the player's progress, and
 * passes a copy of the increments to the IncreaseValues coroutine. The coroutine raises each bar
 * one step at a time with sound and particles. When every bar ends full after a gain, it opens the
 * quest completion banner.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using QuateVia.ingame;
using System.Collections;
using QuateVia.adventuremap;
using QuateVia.player;

public class ProgressFeedbackModule : GameModule
{
	/// <summary>
	/// Pending increments indexed by progress type. The list is static so that AddProgress calls
	/// made during a level reach the module instance created later; Start clears it once it has
	/// been used.
	/// </summary>
	private static List<int> increaseToTypes = new List<int>();

	public Slider[] bars;
	public AudioSource sound1, sound2, barFullFanfare;

	bool progressThrough = false;

	public ParticleSystem particles;


	public void Start()
	{
		// Pads the list to at least bars.Length + 1 entries so every bar index can be read; with 3
		// bars, an empty list becomes four zeros.
		while (increaseToTypes.Count <= bars.Length)
			increaseToTypes.Add(0);

		for (int i = 0; i < bars.Length; i++)
		{
			bars[i].maxValue = ProgressFeedback.GetMaxValue(i);
			// Bars start at the stored value from before this visit's increments are saved, so the
			// coroutine can animate the climb to the new value.
			bars[i].value = ProgressFeedback.GetCurrentValue(i);
			SetNumber(bars[i], increaseToTypes[i]);
		}


		//LearnedLetters is LetterScreen
		int lettersKnown = LearnedLettersScreen.GetLettersKnownInAnyCase();

		// For now, letter progress visual decrement the letters known in any case just to be sure, because the letter rect count is not updated at the right time.
		bars[0].value = lettersKnown - increaseToTypes[0];
		// Letter progress does not come from the queue. It is overwritten with the count from the
		// letter screen, which is why the save loop below starts at type 1.
		PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.ProgressFeedback, 0, lettersKnown, DataChangeImportance.Normal);

		bool increase = false;

		for (int i = 1; i < increaseToTypes.Count; i++)
		{

			if (increaseToTypes[i] > 0)
			{
				PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.ProgressFeedback, i, ProgressFeedback.GetCurrentValue(i) + increaseToTypes[i], DataChangeImportance.Critical);
				increase = true;
			}
		}

		int fulls = 0;
		for (int i = 0; i < bars.Length; i++)
		{
			if (ProgressFeedback.GetCurrentValue(i) >= ProgressFeedback.GetMaxValue(i))
			{
				fulls++;
			}
		}
		// Both conditions are needed: all bars full and a queued gain on this visit. Reopening the
		// module with full bars and nothing new does not show the banner again.
		if (fulls == (bars.Length) && increase) // the end
			progressThrough = true;

		StartCoroutine(IncreaseValues(new List<int>(increaseToTypes)));
		increaseToTypes.Clear(); // The coroutine works on its own copy, so the original can be cleared.
	}


	private void SetNumber(Slider slider, int number)
	{
		// Children are looked up by name, so the slider hierarchy must contain Number, Background,
		// barfullparticles and feather objects.
		var txt = slider.transform.FindTransformInChildren("Number").GetComponent<TextMeshProUGUI>();
		if (number > 0)
		{
			txt.text = number.ToString();
			txt.gameObject.SetActive(true);
		}
		else
		{
			txt.gameObject.SetActive(false);
		}

		// Full-bar styling is only switched on here, never off, so once applied it stays on that
		// slider.
		if (slider.value == slider.maxValue)
		{
			slider.transform.FindTransformInChildren("Background").GetComponent<Image>().color = new Color32(253, 255, 129, 255);
			slider.transform.FindTransformInChildren("barfullparticles").gameObject.SetActive(true);
			slider.transform.FindTransformInChildren("feather").gameObject.SetActive(true);
		}
	}


	private IEnumerator IncreaseValues(List<int> increaseToTypesVisual)
	{
		for (int type = 0; type < increaseToTypesVisual.Count; type++)
		{
			int amountToIncrease = increaseToTypesVisual[type];
			for (int increment = 0; increment < amountToIncrease; increment++)
			{
				var bar = bars[type];

				// A bar already at its maximum skips the animation, but the count still drops. For
				// example, 2 queued syllables with the bar at 39 of 40 animate once to 40 with the
				// fanfare; the second pass only lowers the shown number to 0, which hides it.
				if (bar.value < bar.maxValue)
				{
					// Cannot use unscaled time in coroutine other than "WaitForSecondsRealtime".
					yield return new WaitForSecondsRealtime(1);

					var anim = bar.gameObject.GetComponent<Animation>();
					anim.Play();
					sound1.Play();

					yield return new WaitForSecondsRealtime(1);

					sound2.Play();

					bars[type].value++;
					if (bars[type].value == bars[type].maxValue)
					{
						barFullFanfare.Play();
					}

					var p = new ParticleSystem.EmitParams();
					var corners = new Vector3[4];
					bars[type].fillRect.GetWorldCorners(corners);
					// GetWorldCorners orders corners bottom-left, top-left, top-right,
					// bottom-right, so the midpoint of 2 and 3 is the right edge of the fill,
					// where the bar just grew.
					p.position = (corners[2] + corners[3]) * 0.5f;

					for (int i = 0; i < 10; i++)
					{
						p.velocity = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), 0);
						particles.Emit(p, 1);
					}
				}
				increaseToTypesVisual[type]--;
				SetNumber(bars[type], increaseToTypesVisual[type]);
			}
		}

		if (progressThrough)
		{
			yield return new WaitForSecondsRealtime(2);
			// Runs two real seconds after the last bar step, once every queued increment has been
			// shown.
			QuestCompletionBanner.Open(0f, QuestAsset.QuestRewardType.None);
		}
	}


	public override bool ExitModule()
	{
		GameHandler.Instance.StartNextModule();
		return true;
	}

	internal static void AddProgress(int type)
	{
		// Grows the list so any type index can be incremented; AddProgress(2) on an empty list
		// yields 0, 0, 1.
		while (increaseToTypes.Count <= type)
			increaseToTypes.Add(0);
		increaseToTypes[type]++;
	}




	// Debug cheat methods

	public void Cheat1()
	{
		PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.ProgressFeedback, 0, ProgressFeedback.GetMaxValue(0), DataChangeImportance.Critical);
		// Start recalculates the letter bar from learned letters, so each configured letter's
		// knowledge is raised too; otherwise Start would overwrite the stored maximum.
		foreach (string s in QuateVia.game.GameSettings.generalSettings.letterScreenLetters)
			QuateVia.adaptation.PlayerKnowledge.ChangeKnowledge(s.ToUpperInvariant(), 5);

		// Start reloads the bars from stored values and starts another coroutine. Because the
		// earlier Start cleared the queue, only increments added since then are animated.
		this.Start();
	}

	public void Cheat2()
	{
		PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.ProgressFeedback, 1, ProgressFeedback.GetMaxValue(1), DataChangeImportance.Critical);
		this.Start();
	}

	public void Cheat3()
	{
		PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.ProgressFeedback, 2, ProgressFeedback.GetMaxValue(2), DataChangeImportance.Critical);
		this.Start();
	}
}
