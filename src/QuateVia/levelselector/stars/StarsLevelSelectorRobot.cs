/*
 * Plays the star level selector on its own: once enabled, a coroutine waits a second and then
 * sends pointer clicks to the selector's buttons until it clicks a level button, after which it
 * disables itself. While no modal object is open, it backs out of a passed stream and clicks the
 * latest stream button in stream view. OnEnable and OnDisable keep at most one routine through the
 * stored handle.
 */
using System.Collections;
using QuateVia.ui;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.levelselector.stars
{
  public class StarsLevelSelectorRobot : Robot
  {
    [SerializeField]
    StarsLevelSelector module = null;

    Coroutine robotRoutine;

    public UnityEngine.UI.Button exitButton;

    public GameObject shopPanel;
    public bool editingAvatar = false;
    

    void OnDisable()
    {
      if (robotRoutine != null)
      {
        StopCoroutine(robotRoutine);
      }
      robotRoutine = null;
    }

    void OnEnable()
    {
      if (robotRoutine != null)
      {
        StopCoroutine(robotRoutine);
      }
      // Stopping the old routine first means each re-enable starts one fresh run after the
      // one-second delay.
      robotRoutine = StartCoroutine(RunRobot(1f));
    }

    IEnumerator RunRobot(float delay = 0f)
    {
      if (delay > 0f)
      {
        yield return new WaitForSeconds(delay);
      }
      else
      {
        yield return null;
      }

      // This is read only once, so the return-to-stream branch depends on the view the run started
      // in, not the current one.
      StarsLevelSelector.StarsLevelSelectorState originalState = module.State;


      var pointer = new PointerEventData(EventSystem.current);

      while (this.enabled)
      {
        if (GUIHandler.CurrentModalObject == null)
        {
          if ((originalState == StarsLevelSelector.StarsLevelSelectorState.LevelView) && module.currentStreamPassed)
          {
            //Return to previous screen.
            if (module.HasOpenableChests())
            {
              ClickRandomClickable();
              yield return new WaitForSeconds(0.5f);
              continue;
            }
            else
            {
              Debug.Log("Return to stream selection");
              ExecuteEvents.Execute(exitButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
              yield return new WaitForSeconds(.5f);
            }
          }

          if (module.State == StarsLevelSelector.StarsLevelSelectorState.StreamView)
          {
            //Click stream button.
            Debug.Log("Click stream button");
            ExecuteEvents.Execute(module.latestStreamButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);
            yield return new WaitForSeconds(.5f);
          }
        }

        yield return null;


        bool levelButtonAvailable = module.latestLevelButton != null 
          && module.latestLevelButton.isActiveAndEnabled 
          && module.latestLevelButton.IsInteractable();

        // Random.value lies between 0 and 1, so even with a usable level button the robot makes a
        // random click about half the time.
        if (!levelButtonAvailable || Random.value <= 0.5f)
          {
            ClickRandomClickable();
            yield return new WaitForSeconds(.5f);
        }
        else if (levelButtonAvailable)
        {
          Debug.Log("Choose level");

          ExecuteEvents.Execute(module.latestLevelButton.gameObject, pointer, ExecuteEvents.pointerClickHandler);

          // Disabling ends the while loop and triggers OnDisable, so the level click is the run's
          // last action.
          this.enabled = false;
          robotRoutine = null;
        }
      }
    }
  }
}
