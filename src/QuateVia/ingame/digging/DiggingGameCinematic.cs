/*
 * Plays the end-of-level sequence for the digging game as a coroutine. It waits until the digger
 * stops, makes sure foreground blocks exist below the grid center, and places a diamond under the
 * first of them. It then digs the avatar down onto the diamond. Once the dig finishes, it moves
 * the diamond toward the camera's x/y while scaling it up and re-centering its children, and
 * starts the victory dance and music partway through that growth.
 */
using System.Collections;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.digging {
  public class DiggingGameCinematic : MonoBehaviour {
    public GameObject diamondPrefab;
    public float diamondEndScale;
    public float diamondEndGrowthTime;
  
    private GameObject diamond;
    
    public IEnumerator EndCinematic(DiggingGame module) {
      // Polls once per frame until the digger is idle, so the scripted move below starts only
      // after that.
      while (module.digger.IsActive) {
        yield return null;
      }
      
      Transform blockGroup = module.blocks.Grid.GetBlockGroup(module.blocks.Center.row + 1, module.blocks.Center.column);
      DiggableBlock endBlock = module.blocks.GetBlock<DiggableBlock>(blockGroup);
      // If the cell one row below center has no diggable block, one is created so the digger has a
      // block to move through.
      if (endBlock == null) {
        endBlock = module.blocks.CreateForegroundBlock(blockGroup);
      }
      DiggableBlock extraEndBlock = module.blocks.CreateForegroundBlock(
          module.blocks.Grid.GetBlockGroup(module.blocks.Center.row + 2, module.blocks.Center.column));

      diamond = Instantiate(diamondPrefab);
      diamond.transform.SetParent(module.blocks.transform);
      // Scales the prefab by block height so the diamond's size follows the grid; for example, a
      // block height of 2 doubles the prefab scale.
      diamond.transform.localScale = diamond.transform.localScale * module.blocks.Grid.BlockSize.y;
      // Puts the diamond half a block below the end block's center, at its bottom edge, and 0.25
      // units further along z.
      diamond.transform.position = endBlock.transform.position + Vector3.forward * 0.25f + Vector3.down * module.blocks.Grid.BlockSize.y * 0.5f;
      diamond.SetActive(true);

      yield return StartCoroutine(module.digger.MoveThrough(endBlock.transform.parent, DigStep.Down, true));
      // The second block below center is recycled only after the dig move completes.
      extraEndBlock.Recycle();

      module.avatarScript.LookAt(diamond.transform);
      module.avatarScript.Smile();

      diamond.GetComponent<Diamond>().GrowHighlights(diamondEndGrowthTime / 2);

      Vector3 cameraCenterPosition = Camera.main.transform.position;
      // The target keeps the diamond's own z, so only x and y move to the camera center.
      GoKitLite.instance.positionTo(diamond.transform, diamondEndGrowthTime,
       new Vector3(cameraCenterPosition.x, cameraCenterPosition.y, diamond.transform.position.z), false)
          .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
      GoKitLite.instance.scaleTo(diamond.transform, diamondEndGrowthTime, Vector3.one * diamondEndScale, false)
          .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
      // Children named "Model" get a rotation and a small lift; every other child is pulled to
      // local x=0, y=0 and keeps its z.
      for (int i = 0; i < diamond.transform.childCount; i++) {
        Transform child = diamond.transform.GetChild(i);
        if (child.name == "Model") {
          GoKitLite.instance.localRotationTo(child, diamondEndGrowthTime, Vector3.right * -100, false)
              .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
          GoKitLite.instance.localPositionTo(child, diamondEndGrowthTime,
                  new Vector3(0, 0.05f, child.transform.localPosition.z), false)
              .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
        } else {
          GoKitLite.instance.localPositionTo(child, diamondEndGrowthTime,
                  new Vector3(0, 0, child.transform.localPosition.z), false)
              .setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
        }
      }

      // The victory sequence starts a quarter of the way through the growth time, for example at
      // 0.5 s when the growth time is 2 s.
      yield return new WaitForSeconds(diamondEndGrowthTime / 4);

      module.PlayVictorySequence(true, module.avatarScript.avatarAnimator, "Dance", false);
      module.sounds.PlayDiamondFoundMusic();

      yield return new WaitForSeconds(3f * diamondEndGrowthTime / 4);
      // Spins the first child to 150 degrees around z over 4 seconds with linear easing, while the
      // coroutine itself ends one second later.
      GoKitLite.instance.localRotationTo(diamond.transform.GetChild(0), 4,
          new Vector3(0, 0, 150), true).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

      yield return new WaitForSeconds(1);
    }
  }
}
