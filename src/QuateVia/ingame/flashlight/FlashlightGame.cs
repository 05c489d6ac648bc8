/*
 * Runs a reading trial in which a spotlight sweeps across a line of text on a wall, after which a
 * question is answered in a dialog or image panel. Start sets up the avatar's look and hand
 * targets and sizes the spotlight from module parameters. It also measures the ground texture
 * tile. GenerateTrial fills in the texts, lays out the wall text, sets the path and duration of
 * MoveLightTarget, and moves the camera, player and ground before enabling the sweep.
 * MovementFinished ends the sweep and opens the answer UI. A ReadingSpeedAjuster, updated after
 * each finished trial, sets the sweep time.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame.flashlight;
using QuateVia.levels;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.flashlight
{
  public class FlashlightGame : BaseTrialGame
  {
    [Header("Flashlight Game")]
    [SerializeField]
    private TextMeshPro wallText;
    [SerializeField]
    private MoveLightTarget lightTarget;
    [SerializeField]
    private ZoomFill spotLightMask;

    /// <summary>
    /// Range that FlashlightSize is clamped to in Start; the inline test level also draws a random
    /// size from it.
    /// </summary>
    private const float SPOTLIGHT_MIN_SIZE = 2f;
    private const float SPOTLIGHT_MAX_SIZE = 10f;
    [SerializeField]
    private AnimationCurve spotlightSizeCurve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField]
    private GameObject dialogContainer;
    [SerializeField]
    private TMP_Text dialogueText;
    [SerializeField]
    private GameObject imageSelection;
    [SerializeField]
    private TMP_Text imageText;

    public enum ModuleParams
    {
      [Template(typeof(TrialType))]
      TrialType,
      [Template(typeof(float))]
      FlashlightSize,
      [Template(typeof(float))]
      FlashlightHeight,
      [Template(typeof(float))]
      ReadingSpeedValue
    }

    [SerializeField]
    private Transform ground;
    [SerializeField]
    private FollowWithOffset spotlightFollow;
    [SerializeField]
    private FollowWithOffset playerFollow;
    [SerializeField]
    private FollowWithOffset cameraFollow;

    [Header("Trial type")]
    [SerializeField]
    private ItemFactory dialogTrials;
    [SerializeField]
    private ItemFactory imageTrials;
    private TrialType trialType;
    private ReadingSpeedAjuster speedAdjuster;
    private GameObject flashlightHalo;
    private AnimatorLookAtTarget lookAt;
    /// <summary>
    /// Ground x at Start; GenerateTrial never leaves the shifted ground further right than this.
    /// </summary>
    private float originalGroundX;
    /// <summary>
    /// World width of one repeat of the ground texture, e.g. an x scale of 40 with a texture scale
    /// of 4 gives 10.
    /// </summary>
    private float groundTileSize;
    
    private float flashlightSize;

    /// <summary>
    /// Uses the named images level in the free-style test; otherwise, or when the lookup returns
    /// null, builds an inline level of four trials, each starting at "group:". That level gets a
    /// random flashlight size within the spotlight limits and a random height between 0.5 and 1.
    /// </summary>
    public override GameLevel GetLevelForTesting()
    {
      GameLevel testLevel = null;
      // in FreestyleTestScene with GameID 13 we want to include level with images (GameID 17 will be including images, no need to test here)
      if (LaunchConfig.Instance.gameID == GameID.FreestyleTest)
      {
        testLevel = GameLevels.Instance.GetLevel("Testing:FlashlightImages");
      }

      // Testing level for random levels created in TestScene:
      if (testLevel == null)
      {
        testLevel = new GameLevel("FlashlightGameDialog");

        testLevel.AddContentRawData("group:");
        testLevel.AddContentRawData(
          "\"Maitoa voi juoda.\" itemType=\"PREVIEW\"");
        testLevel.AddContentRawData(
          "Valitse <color=#004906FF>'Oikein'</color>, jos väite oli totta.\n\nValitse <color=#490000FF>'Väärin'</color>, jos väite oli väärin.\" itemType=\"MODEL\"");
        testLevel.AddContentRawData(
          "<color=#004906FF>Oikein.</color> target=\"true\" sound=\"\"");
        testLevel.AddContentRawData("<color=#490000FF>Väärin.</color>");

        testLevel.AddContentRawData("group:");
        testLevel.AddContentRawData(
          "\"Tämä on väittämä.\" itemType=\"PREVIEW\"");
        testLevel.AddContentRawData("No oliko se väittämä? itemType=\"MODEL\"");
        testLevel.AddContentRawData("Olihan se target=\"true\" sound=\"\"");
        testLevel.AddContentRawData("Ei kai?");
        testLevel.AddContentRawData("Ei välttämättä.");

        testLevel.AddContentRawData("group:");
        testLevel.AddContentRawData(
          "\"Osaatko lukea?\" itemType=\"PREVIEW\"");
        testLevel.AddContentRawData("Valitse vastaus. itemType=\"MODEL\"");
        testLevel.AddContentRawData("Joo target=\"true\" sound=\"\"");
        testLevel.AddContentRawData("Ei");

        testLevel.AddContentRawData("group:");
        testLevel.AddContentRawData(
          "\"Tässä on monivalintakysymys! Mitäs pidät? (Kannattaa vastata, että pidit). Jatkuukohan tämä kuinka pitkään vielä? Ei kai enää kovin kauan..? No nyt! \" itemType=\"PREVIEW\"");
        testLevel.AddContentRawData("Valitse sopiva vaihtoehto\" itemType=\"MODEL\"");
        testLevel.AddContentRawData("En pitänyt.");
        testLevel.AddContentRawData("Mitä?");
        testLevel.AddContentRawData("Pidin kovasti! target=\"true\" sound=\"\"");
        testLevel.AddContentRawData("En lukenut tekstiä...");

        testLevel.moduleSettings.AddModuleParam(ModuleParams.FlashlightSize, Random.Range(SPOTLIGHT_MIN_SIZE, SPOTLIGHT_MAX_SIZE));
        testLevel.moduleSettings.AddModuleParam(ModuleParams.FlashlightHeight, Random.Range(.5f, 1f));
      }

      ApplyFeedbackTestSettings(testLevel);

      return testLevel;
    }

    protected override void InitItemFactory()
    {
      // Dialog is the default, and any other type uses the image factory. Both behaviours are read
      // from the chosen factory's object.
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

      trialBehaviour.trialEvents.TrialFinishedEvent += UpdateTrialSpeed;

      // Adds a look-at component to the avatar's animator object, aiming the look at
      // PlayerLookTarget and the left hand at FlashlightIKPosition. Both are found by name, so
      // those objects must exist in the scene.
      Animator avatarAnimator = sceneAvatar.GetComponentInChildren<Animator>();
      lookAt = avatarAnimator.gameObject.AddComponent<AnimatorLookAtTarget>();
      lookAt.animator = avatarAnimator;
      lookAt.lookAtTarget = GameObject.Find("PlayerLookTarget").transform;
      lookAt.leftHandIKTarget = GameObject.Find("FlashlightIKPosition").transform;
      lookAt.lookAtBodyWeight = .125f;

      originalGroundX = ground.position.x;
      groundTileSize = ground.localScale.x / ground.GetComponent<MeshRenderer>().sharedMaterial.mainTextureScale.x;

      // The halo is also found by name and stays hidden until a sweep starts.
      flashlightHalo = GameObject.Find("Halo");
      flashlightHalo.SetActive(false);

      // A missing size defaults to 3.3333, and any value is held within 2 to 10 before the curve
      // sets the Zoom. The mask stays hidden until GenerateTrial.
      flashlightSize = Mathf.Clamp(GetModuleParam<float>(ModuleParams.FlashlightSize, 3.3333f), SPOTLIGHT_MIN_SIZE, SPOTLIGHT_MAX_SIZE);
      spotLightMask.Zoom = spotlightSizeCurve.Evaluate(flashlightSize);
      spotLightMask.gameObject.SetActive(false);

      // Height is clamped to 0 to 1 and scales the mask vertically only, so 0.5 gives a beam half
      // as tall.
      spotLightMask.scaleMul = new Vector3(1f, Mathf.Clamp01(GetModuleParam<float>(ModuleParams.FlashlightHeight, 1f)), 1f);

      speedAdjuster = new ReadingSpeedAjuster();

      // -1 marks the parameter as absent; any value of 0 or more pins the adjuster.
      float readingSpeedValue = GetModuleParam<float>(ModuleParams.ReadingSpeedValue, -1);
      if (readingSpeedValue >= 0)
      {
        speedAdjuster.FixedValue = readingSpeedValue;
      }

      PlayLevelInstructionsAndStartTrial(.2f);
    }

    private void UpdateTrialSpeed()
    {
      speedAdjuster.UpdateValue(trialResult);
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
      List<TrialItem> items = activeTrial.Items;

      // Both question texts are cleared so only the current trial type's text gets set. The wall
      // text renderer, switched off by MovementFinished, is switched back on.
      imageText.text = string.Empty;
      dialogueText.text = string.Empty;
      wallText.GetComponent<Renderer>().enabled = true;
      for (int i = 0; i < items.Count; i++)
      {
        TrialItem item = items[i];
        if( item.itemType == ItemType.PREVIEW)
        {
          wallText.text = item.RichText;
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
      }

      // The mesh is rebuilt so that textInfo reflects the new text before the extents are read;
      // only the first line is measured.
      wallText.ForceMeshUpdate();
      TMP_TextInfo ti = wallText.textInfo;
      TMP_LineInfo lineInfo = ti.lineInfo[0];
      

      // Test if the text is longer than the screen
      Camera cam = Camera.main;
      Vector3 min = cam.WorldToViewportPoint(lineInfo.lineExtents.min);
      Vector3 max = cam.WorldToViewportPoint(lineInfo.lineExtents.max);
      float viewportTextLength = max.x - min.x;
      const float MAX_TEXT_ON_SCREEN_SCREEN_PERCENTAGE = .9f;
      // Text counts as too long when its first line spans more than 90% of the viewport width,
      // e.g. ends at 0.03 and 0.97 give 0.94.
      bool textDoesntFitOnTheScreen = viewportTextLength > MAX_TEXT_ON_SCREEN_SCREEN_PERCENTAGE;
      if (textDoesntFitOnTheScreen)
      {
        Debug.Log("The text does NOT fit the screen!");
      }
      else
      {
        Debug.Log("The text DOES fit the screen!");
      }

      // Set x position to 0 so we can properly measure the min and max x values of the line
      float wallTextY = wallText.transform.position.y;
      wallText.transform.position = new Vector3(0, wallTextY, wallText.transform.position.z);

      // Long text is left-aligned with its pivot on the left, so it starts at x=0 and runs to the
      // right, where the camera later follows the light. Short text is centred on x=0.
      if (textDoesntFitOnTheScreen)
      {
        wallText.alignment = TextAlignmentOptions.Left;
        wallText.rectTransform.pivot = new Vector2(0, .5f);

        // Set back to x=0 after changing pivot so we get the correct text bounds
        wallText.transform.position = new Vector3(0, wallTextY, wallText.transform.position.z);
      }
      else
      {
        wallText.alignment = TextAlignmentOptions.Center;
        wallText.rectTransform.pivot = new Vector2(.5f, .5f);
      }

      // Update mesh again to get correct char bounds
      wallText.ForceMeshUpdate();
      ti = wallText.textInfo;
      lineInfo = ti.lineInfo[0];

      // The path starts 2.2 units left of the line and ends 3.3 units (2.2 × 1.5) right of it at
      // the text's height, so the sweep begins and ends outside the line.
      float offset = 2.2f;
      lightTarget.start = new Vector3(lineInfo.lineExtents.min.x - offset, wallTextY, 0);
      lightTarget.end = new Vector3(lineInfo.lineExtents.max.x + (offset * 1.5f), wallTextY, 0);

      // Sweep time comes from the adjuster, using TextMeshPro's character and word counts of the
      // laid-out text.
      lightTarget.moveTime = speedAdjuster.GetValue(ti.characterCount, ti.wordCount);

      // Phase of the camera within the ground tiling, taken before the camera is moved below.
      float groundXOffset = (ground.position.x - cameraFollow.transform.position.x) % groundTileSize;
      playerFollow.enabled = false;
      cameraFollow.enabled = false;

      if (GameSettings.logging.fullLogs)
      {
        List<LogEventParameter> eventParameters = new List<LogEventParameter>();
        eventParameters.Add(new LogEventParameter("rawSpeedValue", speedAdjuster.GetRawSpeedValue(ti.characterCount, ti.wordCount)));
        eventParameters.Add(new LogEventParameter("textShowTime", lightTarget.moveTime));
        eventParameters.Add(new LogEventParameter("flashlightSize", flashlightSize));
        GameLogger.instance.LogTrialEvent(GameLogEventType.AdaptationParams, eventParameters);
      }

      // The spotlight starts at the path start. Long text puts the camera there as well; short
      // text places the camera and player at the text, whose x is 0.
      spotlightFollow.transform.position = lightTarget.start + spotlightFollow.offset;
      if (textDoesntFitOnTheScreen)
      {
        cameraFollow.transform.position = lightTarget.start + cameraFollow.offset;
      }
      else
      {
        cameraFollow.transform.position = wallText.transform.position + cameraFollow.offset;
        playerFollow.transform.position = wallText.transform.position + playerFollow.offset;

      }

      // The ground is shifted by the change in phase, then stepped back by SPOTLIGHT_MAX_SIZE
      // until it is no further right than at Start. With tile 10, ground at 0 and the camera
      // moving from 3 to 27, the phases are -3 and -7, giving a shift of 4. The loop takes 4 to
      // -6, and (-6 - 27) % 10 is -3 again, so the texture under the camera is unchanged.
      float groundXOffsetWithText = (ground.position.x - cameraFollow.transform.position.x) % groundTileSize;

      float newOffset = groundXOffset - groundXOffsetWithText;

      float newGroundX = ground.position.x + newOffset;
      while (newGroundX > originalGroundX)
      {
        newGroundX -= SPOTLIGHT_MAX_SIZE;
      }

      ground.position = new Vector3(newGroundX, ground.position.y, ground.position.z);

      // Enabling MoveLightTarget runs its OnEnable, which jumps to start and computes the velocity
      // from start, end and moveTime, so all three must be set before this line.
      lightTarget.enabled = true;
      spotLightMask.gameObject.SetActive(true);

      flashlightHalo.SetActive(true);

      // Only long text turns the follows back on, with the player placed at the path start.
      if (textDoesntFitOnTheScreen)
      {
        cameraFollow.enabled = true;
        playerFollow.transform.position = lightTarget.start + playerFollow.offset;
        playerFollow.enabled = true;
      }

      trialBehaviour.trialAnimPlaying = true;

      if (GameSettings.logging.fullLogs)
      {
        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationStart);
      }

      return items;
    }

    public void MovementFinished()
    {
      if (GameSettings.logging.fullLogs)
      {
        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
      }
      
      wallText.GetComponent<Renderer>().enabled = false;
      trialBehaviour.trialAnimPlaying = false;
      flashlightHalo.SetActive(false);
      spotLightMask.gameObject.SetActive(false);
      lightTarget.enabled = false;
      // The dialog opens 0.3 seconds after the sweep ends; the image selection opens at once.
      if (trialType == TrialType.Dialog)
      {
        EventScheduler.Instance.ScheduleEvent(() =>
        {
          dialogContainer.SetActive(true);
        }, .3f);
      }
      else
      {
        imageSelection.SetActive(true);
      }
    }

    internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = DelayBeforeTrialItemReset)
    {
      // Waits one second beyond the given delay, then resets the answer items and hides both
      // answer panels.
      yield return new WaitForSeconds(delay + 1); //Add time for feedback audio to play
      trialItemFactory.ResetTrialItems();
      dialogContainer.SetActive(false);
      imageSelection.SetActive(false);
    }
  }
}
