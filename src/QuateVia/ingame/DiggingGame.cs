

/*
 * Runs a trial game in which each trial's items sit on undigged background blocks around the
 * digger's current position, and clicks on those items drive the digger through the grid. Awake
 * picks a theme from the player's pass count and scales the avatar to the block size. Start places
 * the center one row above row 0, waits one second, digs down one block and then starts the first
 * trial. GenerateTrial recycles the previous item blocks, fills free blocks near blocks.Center in
 * the fixed order of blockOffsets, and connects each item's click to the item behaviour. Hiding
 * items and the ending cinematic both wait on the digger, because levelAnimPlaying also reports
 * true while the digger is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TMPro;

using UnityEngine;

using Random = UnityEngine.Random;

namespace QuateVia.ingame
{
  using adaptation;
  using avatar;
  using digging;
  using game;
  using levels;
  using player;
  using utils;

  public class DiggingGame : BaseTrialGame
  {
    /// <summary>
    /// Candidate (row, column) offsets from the center, checked in this order: directly below, then
    /// one and two columns out on the same row and the row below, then two rows down. Digging down
    /// adds 1 to row, so a larger row is lower. Earlier entries fill first, and the 14 entries cap
    /// a trial at 14 items.
    /// </summary>
    private static readonly BlockGrid.Coordinate[] blockOffsets = {
      new BlockGrid.Coordinate(1, 0),
      new BlockGrid.Coordinate(0, -1), new BlockGrid.Coordinate(0, 1),
      new BlockGrid.Coordinate(1, -1), new BlockGrid.Coordinate(1, 1),
      new BlockGrid.Coordinate(0, -2), new BlockGrid.Coordinate(0, 2),
      new BlockGrid.Coordinate(1, -2), new BlockGrid.Coordinate(1, 2),
      new BlockGrid.Coordinate(2, 0),
      new BlockGrid.Coordinate(2, -1), new BlockGrid.Coordinate(2, 1),
      new BlockGrid.Coordinate(2, -2), new BlockGrid.Coordinate(2, 2),
    };

    [Header("DiggingGame")]
    public GameObject prefabRockHitParticles;

    public DiggingGameSounds sounds;
    public DiggingGameAvatar avatarScript;
    public GameObject haloPrefab;
    
    public Sprite sparkSprite;

    public Blocks blocks;
    public BlockDigger digger;

    /// <summary>
    /// Item blocks of the current trial, recycled at the start of the next GenerateTrial.
    /// </summary>
    private List<ItemBlock> currentTrialBlocks = new List<ItemBlock>(5);

    /// <summary>
    /// Holds only target items; the item behaviour clears their gray-out once the last target is
    /// clicked.
    /// </summary>
    private List<BlockTrialObject> targetObjects = new List<BlockTrialObject>(5);
    public IList<BlockTrialObject> TargetObjects => targetObjects;

    /// <summary>
    /// Also true while the digger moves, so anything waiting on level animation, such as
    /// PlayEndingAnimationRoutine, waits for a dig to finish.
    /// </summary>
    internal override bool levelAnimPlaying {
      get => base.levelAnimPlaying || digger.IsActive;
      set => base.levelAnimPlaying = value;
    }

    /// <summary>
    /// Test level with pseudo-random adaptation, at least 3 items, an item-count multiplier of 2
    /// and 6 trials.
    /// </summary>
    public override GameLevel GetLevelForTesting()
    {
      GameLevel level = new GameLevel("DiggingGame");
      level.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
      level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
      level.settings.adaptationSettings.minItems = 3;
      level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
      level.adaptationSettings.itemCountMultiplier = 2;
      level.settings.adaptationSettings.trialCount = 6;
      ApplyFeedbackTestSettings(level);

      return level;
    }

    protected override void Awake()
    {
      base.Awake();
      SelectTheme();

      // Scales the avatar by the block width and raises it by half a block height.
      avatarScript.transform.localScale = avatarScript.gameObject.transform.localScale * blocks.Grid.BlockSize.x;
      avatarScript.transform.Translate(0, blocks.Grid.BlockSize.y / 2f, 0);
      avatarScript.TrialItemFactory = trialItemFactory;

      blocks.Avatar = avatarScript;
    }

    protected override void Start()
    {
      base.Start();

      // Column 0, one row above row 0; WaitAtBeginning then digs down into row 0 before the first
      // trial.
      blocks.Center = new BlockGrid.Coordinate(-1, 0);
      StartCoroutine(WaitAtBeginning(1f));
    }

    private IEnumerator WaitAtBeginning(float seconds)
    {
      yield return new WaitForSeconds(seconds);
      // The foreground block is created on the group below the center before MoveThrough digs into
      // it.
      Transform blockGroup = blocks.Grid.GetBlockGroup(blocks.Center.row + 1, blocks.Center.column);
      blocks.CreateForegroundBlock(blockGroup);

      yield return StartCoroutine(digger.MoveThrough(blockGroup, DigStep.Down, true));
      PlayLevelInstructionsAndStartTrial(0.2f);
    }

    private void SelectTheme()
    {
      // Let's pick a theme for this game. Theme depends on how many times
      // this item has been played before.
      int timesItemsPassed = PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed();
      // Themes cycle with the pass count: for example, 5 passes and 3 themes select index 2.
      blocks.SelectedThemeIndex = timesItemsPassed % blocks.Themes.Length;
    }

    /// <summary>
    /// Scans blockOffsets in order and keeps groups that exist and whose background block is not
    /// digged, stopping at count. If fewer are found it throws InvalidOperationException, so a
    /// trial with more items than free neighbours fails here.
    /// </summary>
    private List<Transform> GetSurroundingBlockGroups(int count, BlockGrid.Coordinate center)
    {
      List<Transform> groups = new List<Transform>(count);

      for (int i = 0; i < blockOffsets.Length; ++i) {
        Transform group = blocks.Grid.GetBlockGroup(center.row + blockOffsets[i].row, center.column + blockOffsets[i].column);
        if (group != null) {
          var block = blocks.GetBlock<BackgroundBlock>(group);
          if (block != null && !block.IsDigged) {
            groups.Add(group);
            if (groups.Count == count) {
              break;
            }
          }
        }
      }

      if (count > groups.Count) {
        throw new InvalidOperationException($"Unable to fetch {count} blocks since only {groups.Count} are available!");
      }

      return groups;
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
      foreach (var item in currentTrialBlocks) {
        item.Recycle();
      }

      currentTrialBlocks.Clear();
      targetObjects.Clear();

      trialItemFactory.ResetTrialItems();
      List<TrialItem> items = activeTrial.Items;
      SetTrialInstruction();

      // Block i receives item i, so item order maps onto the order of blockOffsets.
      var blockGroups = GetSurroundingBlockGroups(items.Count, blocks.Center);

      var trialObjectTexts = new List<TextMeshPro>(items.Count);

      for (int i = 0; i < items.Count; ++i) {
        Transform group = blockGroups[i];
        TrialItem item = items[i];

        BlockTrialObject obj = trialItemFactory.CreateItem(item) as BlockTrialObject;
        if (item.isTarget) {
          targetObjects.Add(obj);
        }

        ItemBlock itemBlock = blocks.CreateItemBlock(group);
        currentTrialBlocks.Add(itemBlock);

        obj.Block = itemBlock;

        TextMeshPro ob = obj.gameObject.GetComponentInChildren<TextMeshPro>();
        trialObjectTexts.Add(ob);
        // Places the item one unit toward negative z from its block, at the same scale.
        obj.transform.position = itemBlock.transform.position + Vector3.back;
        obj.transform.localScale = itemBlock.transform.localScale;
        obj.GetComponent<Collider2D>().enabled = true;

        // Removing the listener before adding it keeps a reused object from receiving the click
        // handler twice.
        obj.gameObject.RemoveEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
        obj.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
      }

      // Runs once all items exist, so the text sizes are normalized across the whole trial.
      ItemTextResizer.NormalizeTextSize(trialObjectTexts);
      PlayTrialInstruction();

      return items;
    }

    internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
    {
      // For example, a DiggingDuration of 1.0 and a delay of 2 give 0.7, which is doubled to 1.4
      // when wrong feedback will play.
      var removeTime = Mathf.Min(digger.DiggingDuration - 0.3f, delay);
      if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback) {
        // Double the time for items that will be removed if there is
        // wrong feedback to play, since there we wait for the feedback
        // to end before the items are shown with the grayOut affect.
        removeTime *= 2;
      }

      if (trialItemFactory != null) {
        List<BaseTrialObject> delayedTrialObjects = new List<BaseTrialObject>();

        // Skips inactive and POSTVIEW items. When showCorrect is set, targets are held back; every
        // other item fades at once over 0.6 s.
        for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++) {
          var obj = trialItemFactory.activeTrialObjects[i];
          if (!obj.gameObject.activeSelf) {
            continue;
          }

          if (obj.Item != null && obj.Item.itemType == ItemType.POSTVIEW) {
            continue;
          }

          if (showCorrect && obj.Item != null && obj.Item.isTarget) {
            delayedTrialObjects.Add(obj);
          }
          else {
            FadeAndResetTrialItem(obj.gameObject, false, 0.6f, 0f);
          }
        }

        // Held-back targets wait until the digger is idle or on its final block, then fade over
        // 0.3 s after removeTime.
        if (delayedTrialObjects.Count > 0) {
          var ib = itemBehaviour as DiggingGameItemBehaviour;
          while (digger.IsActive && !ib.IsDiggingLastBlock) {
            yield return null;
          }

          foreach (var obj in delayedTrialObjects) {
            FadeAndResetTrialItem(obj.gameObject, false, 0.3f, removeTime);
          }
        }
      }

      yield return new WaitForSeconds(removeTime);
    }

    protected override IEnumerator PlayEndingAnimationRoutine()
    {
      // levelAnimPlaying includes the digger, so the cinematic never starts mid-dig.
      while (trialBehaviour.trialAnimPlaying || levelAnimPlaying) {
        yield return null;
      }

      yield return StartCoroutine(GetComponent<DiggingGameCinematic>().EndCinematic(this));
    }
  }
}
