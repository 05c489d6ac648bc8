/*
 * Turns clicks on digging-game items into digger movement. Each click records the clicked block's
 * coordinate. A wrong item, or the click that leaves no targets remaining, starts Dig; a correct
 * click with targets still left only grays out its text when correct feedback exists. Dig either
 * digs sideways and then down to the clicked block, or, for a wrong item with wrong feedback,
 * strikes a rock without moving. Re-enabling items and forcing the correct answer after a wrong
 * one both wait on the digger.
 */
using QuateVia.game;
using QuateVia.ingame.digging;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Random = UnityEngine.Random;

namespace QuateVia.ingame
{
  public class DiggingGameItemBehaviour : BaseItemBehaviour
  {
    private DiggingGame _module;

    /// <summary>
    /// Casts baseModule lazily and caches the result once it is non-null.
    /// </summary>
    public DiggingGame Module {
      get {
        if (_module == null) {
          _module = baseModule as DiggingGame;
        }

        return _module;
      }
    }

    private BlockGrid.Coordinate _lastClickedCoordinate = BlockGrid.Coordinate.zero;
    public BlockGrid.Coordinate LastClickedCoordinate => _lastClickedCoordinate;

    /// <summary>
    /// True only while the digger is active and blocks.Center already equals the last clicked
    /// coordinate, which lets waiters continue during the final step of a dig.
    /// </summary>
    public bool IsDiggingLastBlock {
      get {
        if (Module.digger.IsActive) {
          return Module.blocks.Center.Equals(_lastClickedCoordinate);
        }

        return false;
      }
    }

    internal override void ItemClicked(BaseEvent e)
    {
      base.ItemClicked(e);
      var trialObject = e.sender.GetComponent<BlockTrialObject>();

      // Stored before branching, so IsDiggingLastBlock compares against this click.
      _lastClickedCoordinate = trialObject.Block.Coordinate;

      bool hasMoreCorrectAnswers = HasMoreCorrectAnswers();
      if (!trialObject.Item.isTarget || !hasMoreCorrectAnswers) {
        // If all targets items have now been clicked, set grayout property of them to false.
        // Needs to be done before digging.
        if (!hasMoreCorrectAnswers) {
          foreach (var item in Module.TargetObjects) {
            item.GrayOutText = false;
          }
        }

        // A wrong item digs through normally when no wrong feedback is configured.
        var hitObstacle = !trialObject.Item.isTarget && Module.trialBehaviour.feedback.HasWrongTrialFeedback;
        StartCoroutine(Dig(_lastClickedCoordinate, hitObstacle));
      }
      else {
        // Hide the text of the clicked target item only if there is correct feedback.
        if (trialObject.Item.isTarget && Module.trialBehaviour.feedback.HasCorrectTrialFeedback) {
          trialObject.GrayOutText = true;
        }
      }
    }

    private IEnumerator Dig(BlockGrid.Coordinate targetCoordinate, bool hitObstacle)
    {
      // Stays set for the whole dig; the override also reports the digger's own activity.
      Module.levelAnimPlaying = true;

      if (hitObstacle) {
        var direction = DigStep.Down;
        Transform blockGroup = null;

        // Strikes from the side only when the target is on the center's row and the neighbour in
        // that direction is not digged; otherwise it strikes from below. For example, with center
        // (2,3) and target (2,1), direction is Left and (2,2) is checked; if (2,2) is digged, the
        // rock goes at (3,3) with Down.
        if (targetCoordinate.row == Module.blocks.Center.row) {
          // Target is on same row as the module's current center.
          // If block outside target column is digged, we move sideways and start
          // digging on that column.
          direction = targetCoordinate.column < Module.blocks.Center.column ? DigStep.Left : DigStep.Right;

          // If the next horizontal block is not digged, we hit the obstacle
          // from the side.
          blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row, Module.blocks.Center.column + (direction == DigStep.Left ? -1 : 1));
          if (blockGroup != null) {
            var block = Module.blocks.GetBlock<BackgroundBlock>(blockGroup);
            if (block.IsDigged) {
              blockGroup = null;
            }
          }
        }

        if (blockGroup == null) {
          // We will hit the obstacle from below.
          blockGroup = Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row + 1, Module.blocks.Center.column);
          direction = DigStep.Down;
        }

        yield return StartCoroutine(HitObstacle(blockGroup, direction));
      }
      else {
        // Move to target column
        while (Module.blocks.Center.column != targetCoordinate.column) {
          BlockGrid.Coordinate nextCoordinate = Module.blocks.Center;
          DigStep direction;

          if (targetCoordinate.column < Module.blocks.Center.column) {
            --nextCoordinate.column;
            direction = DigStep.Left;
          }
          else {
            ++nextCoordinate.column;
            direction = DigStep.Right;
          }

          Transform blockGroup =
              Module.blocks.Grid.GetBlockGroup(nextCoordinate.row, nextCoordinate.column);

          yield return StartCoroutine(Module.digger.MoveThrough(blockGroup, direction, true));
        }

        // Dig down until reaching correct row
        while (Module.blocks.Center.row != targetCoordinate.row) {
          Transform blockGroup =
              Module.blocks.Grid.GetBlockGroup(Module.blocks.Center.row + 1, Module.blocks.Center.column);

          yield return StartCoroutine(Module.digger.MoveThrough(blockGroup, DigStep.Down, true));
        }
      }

      Module.levelAnimPlaying = false;
    }

    private IEnumerator HitObstacle(Transform blockGroup, DigStep direction)
    {
      // Reuses an existing rock; a newly created one starts invisible.
      if (Module.blocks.GetBlock<RockBlock>(blockGroup) == null) {
        var rock = Module.blocks.CreateRock(blockGroup);
        rock.IsVisible = false;
      }

      yield return StartCoroutine(Module.digger.HitObstacle(blockGroup, direction));
    }

    protected override IEnumerator EnableItemsAfterDelay(float delay)
    {
      if (delay > 0) {
        yield return new WaitForSeconds(delay);
      }

      while (Module.digger.IsActive && !IsDiggingLastBlock) {
        yield return null;
      }

      yield return base.EnableItemsAfterDelay(0);
    }

    protected override void ScheduleForceCorrectAfterWrong()
    {
      StartCoroutine(ScheduleForceCorrectAfterWrongRoutine());
    }

    private IEnumerator ScheduleForceCorrectAfterWrongRoutine()
    {
      // Unlike EnableItemsAfterDelay, this waits for the digger to be fully idle rather than on
      // its last block.
      yield return new WaitForSeconds(GameSettings.generalSettings.defaultWaitAfterWrong);

      while (Module.digger.IsActive) {
        yield return null;
      }

      AfterWrongAnswersFaded();
    }
  }
}
