/*
 * Runs a reading trial that flashes a text briefly and then asks a question about it.
 * InitItemFactory picks the dialog or the image item factory from the TrialType module parameter.
 * GenerateTrial fills in the flashed text and the question, creates the answer items and works out
 * the display time from a ReadingSpeedAjuster. Timing then runs through EventScheduler: the
 * countdown, then ShowText, a half-second pause, the text for textShowTime, and finally HideText,
 * which opens the answer panel. After each finished trial the adjuster is given the trial result,
 * so the next text's time comes from the updated value.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame.flashlight;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.ingame.flashingtext
{
  public class FlashingTextGame : BaseTrialGame
  {
    [Header("FlashingTextGame")]
    [SerializeField]
    private TMPro.TMP_Text trialText;
    [SerializeField]
    private GameObject trialPanel;
    [SerializeField]
    private Countdown countdown;
    [SerializeField]
    private GameObject dialogContainer;
    [SerializeField]
    private TMPro.TMP_Text dialogueText;
    [SerializeField]
    private GameObject imageSelection;
    [SerializeField]
    private TMPro.TMP_Text imageText;

    /// <summary>
    /// Created in Start; its FixedValue is set only when the ReadingSpeedValue parameter is given.
    /// </summary>
    private ReadingSpeedAjuster speedAdjuster;

    public enum ModuleParams
    {
      [Template(typeof(TrialType))]
      TrialType,
      [Template(typeof( float ) )]
      ReadingSpeedValue
    }

    [Header("Trial type")]
    [SerializeField]
    private ItemFactory dialogTrials;
    [SerializeField]
    private ItemFactory imageTrials;
    private TrialType trialType;
    /// <summary>
    /// Seconds the flashed text stays visible, set in GenerateTrial and read when ShowText
    /// schedules HideText.
    /// </summary>
    private float textShowTime;
    /// <summary>
    /// Uses a named level for the free-style test and pretest game IDs; otherwise, or when the
    /// lookup returns null, builds an inline level. In it each "group:" line starts a trial made of
    /// a PREVIEW text, a MODEL question and answers, one of them marked target. Feedback test
    /// settings are applied in every case.
    /// </summary>
    public override GameLevel GetLevelForTesting()
    {
      GameLevel testLevel = null;
      // in FreestyleTestScene with GameID 13 we want to include level with images (GameID 17 will be including images, no need to test here)
      if (LaunchConfig.Instance.gameID == GameID.FreestyleTest)
      {
        testLevel = GameLevels.Instance.GetLevel("Testing:FlashingTextImages");
      }
      else if (LaunchConfig.Instance.gameID == GameID.Pretest)
      {
        testLevel = GameLevels.Instance.GetLevel("Pretest:InitialLetter_pretest");
      }

      // Testing level for random levels created in TestScene:
      
      if (testLevel == null)
      {
        testLevel = new GameLevel("FlashingTextGameDialog");

        testLevel.AddContentRawData("group:");
        testLevel.AddContentRawData("\"Kuningas.\" itemType=\"PREVIEW\"");
        testLevel.AddContentRawData("Valitse lukemasi sanan kategoria.\" itemType=\"MODEL\"");
        testLevel.AddContentRawData("Hallitsijat. target=\"true\" sound=\"\"");
        testLevel.AddContentRawData("Hedelmät.");
        testLevel.AddContentRawData("Maat.");

        testLevel.AddContentRawData("group:");
        testLevel.AddContentRawData(
          "\"Maitoa voi juoda.\" itemType=\"PREVIEW\"");
        testLevel.AddContentRawData(
          "Valitse <color=#004906FF>'Oikein'</color>, jos väite oli totta.\n\nValitse <color=#490000FF>'Väärin'</color>, jos väite oli väärin.\" itemType=\"MODEL\"");
        testLevel.AddContentRawData(
          "<color=#004906FF>Oikein.</color> target=\"true\" sound=\"\"");
        testLevel.AddContentRawData("<color=#490000FF>Väärin.</color>");

      }

      ApplyFeedbackTestSettings(testLevel);

      return testLevel;
    }

    protected override void InitItemFactory()
    {
      // Dialog is the default when the parameter is missing, and every other trial type takes the
      // image branch. Only the chosen factory's object is activated, and both behaviours are read
      // from that same object.
      trialType = GetModuleParam<TrialType>(ModuleParams.TrialType, TrialType.Dialog);

      if (trialType == TrialType.Dialog)
      {
        dialogTrials.gameObject.SetActive(true);
        trialItemFactory = dialogTrials;
        _trialBehaviour = dialogTrials.GetComponent<BaseTrialBehaviour>();
        _itemBehaviour = dialogTrials.GetComponent<BaseItemBehaviour>();
      }
      else
      {
        imageTrials.gameObject.SetActive(true);
        trialItemFactory = imageTrials;
        _trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
        _itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
      }
    }

    protected override void Start()
    {
      base.Start();

      // Each finished trial passes trialResult to the adjuster, so the next GenerateTrial reads an
      // updated time.
      trialBehaviour.trialEvents.TrialFinishedEvent += UpdateTrialSpeed;

      speedAdjuster = new ReadingSpeedAjuster();

      // -1 marks the parameter as absent; any value of 0 or more, zero included, pins the adjuster
      // to that fixed value.
      float readingSpeedValue = GetModuleParam<float>(ModuleParams.ReadingSpeedValue, -1);
      if (readingSpeedValue >= 0)
      {
        speedAdjuster.FixedValue = readingSpeedValue;
      }
    }

    private void UpdateTrialSpeed()
    {
      speedAdjuster.UpdateValue(trialResult);
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
      List<TrialItem> items = activeTrial.Items;

      // PREVIEW is the text to flash, and MODEL is the question placed in the dialog or image
      // panel. Every other item is built as an answer by the factory. hasAudio turns true once any
      // item has a sound.
      bool hasAudio = false;
      for (int i = 0; i < items.Count; i++)
      {
        TrialItem item = items[i];
        if (item.itemType == ItemType.PREVIEW)
        {
          trialText.text = item.RichText;
        }
        else if (item.itemType == ItemType.MODEL)
        {
          if (trialType == TrialType.Dialog)
          {
            dialogueText.text = item.RichText;
          }
          else
          {
            imageText.text = item.RichText;
          }
        }
        else
        {
          trialItemFactory.CreateItem(item);
        }

        if (!hasAudio && item.HasItemSound)
          hasAudio = true;
      }

      // Both counts come from the rich text, so markup tags add to the character count.
      // GetWordCount splits on whitespace.
      int charCount = trialText.text.Length;
      int wordCount = GetWordCount(trialText.text);
      textShowTime = speedAdjuster.GetValue(charCount, wordCount);

      if (GameSettings.logging.fullLogs)
      {
        List<LogEventParameter> eventParameters = new List<LogEventParameter>();
        eventParameters.Add(new LogEventParameter("rawSpeedValue", speedAdjuster.GetRawSpeedValue(charCount, wordCount)));
        eventParameters.Add(new LogEventParameter("textShowTime", textShowTime));
        GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, eventParameters);
      }

      trialBehaviour.trialAnimPlaying = true;

      trialPanel.SetActive(true);
      countdown.Activate(true);
      // The text stays hidden under the countdown until ShowText reveals it.
      trialText.gameObject.SetActive(false);

      EventScheduler.Instance.ScheduleEvent(ShowText, countdown.countdownTime);

      if (hasAudio)
      {
        SetTrialInstruction();
        // The instruction audio is delayed so it starts as the countdown ends.
        PlayTrialInstruction(delay: countdown.countdownTime);
      }
      return items;
    }

    /// <summary>
    /// Counts runs of non-whitespace in the trimmed string: each loop pass skips one word, counts
    /// it, then skips the whitespace after it. An empty or all-whitespace string gives 0, and "a
    /// b" gives 2 because repeated spaces are skipped together.
    /// </summary>
    public int GetWordCount(string s)
    {
      string trimmed = s.Trim();
      int wordCount = 0;
      int i = 0;
      while (i < trimmed.Length)
      {
        while (i < trimmed.Length && !char.IsWhiteSpace(trimmed[i]))
          i++;
        wordCount++;
        while (i < trimmed.Length && char.IsWhiteSpace(trimmed[i]))
          i++;
      }
      return wordCount;
    }

    private void ShowText()
    {
      // From GenerateTrial to HideText takes countdownTime + 0.5 + textShowTime seconds.
      countdown.gameObject.SetActive(false);
      EventScheduler.Instance.ScheduleEvent(() =>
        // This delay is to give a single word a little extra time to prepare itself
        {
          if (GameSettings.logging.fullLogs)
          {
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationStart);
          }

          // show
          trialText.gameObject.SetActive(true);

          EventScheduler.Instance.ScheduleEvent(() =>
            {
              // hide
              HideText();
            },
            textShowTime);
        }, .5f);
    }

    private void HideText()
    {
      if (GameSettings.logging.fullLogs)
      {
        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
      }
      
      trialPanel.SetActive(false);
      trialText.gameObject.SetActive(false);
      trialBehaviour.trialAnimPlaying = false;
      if (trialType == TrialType.Dialog)
      {
        dialogContainer.SetActive(true);
      }
      else
      {
        imageSelection.SetActive(true);
      }
    }

    internal override System.Collections.IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = DelayBeforeTrialItemReset)
    {
      // Waits one second beyond the given delay, then resets the answer items and hides both
      // answer panels, whichever was open.
      yield return new WaitForSeconds(delay + 1); //Add time for feedback audio to play
      trialItemFactory.ResetTrialItems();
      dialogContainer.SetActive(false);
      imageSelection.SetActive(false);
    }
  }
}
