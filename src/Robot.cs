/*
 * Drives automated test play when the game's test-robot flag is on: the component stays enabled
 * and attaches a watchdog with a 600 second timeout, which ends the batch when a batch run is
 * active. ClickObject simulates a click on a target through its EventDispatcher or, failing that,
 * through a UI Selectable with a pointer-click event. ClickRandomClickable picks one eligible
 * TestRobotClickable, with each one's chance weighted by its click probability.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.RobotRunner;
using UnityEngine;
using UnityEngine.UI;
using Ekapeli = QuateVia.Ekapeli;
using Random = UnityEngine.Random;

public class Robot : MonoBehaviour {

    const float robotIdleTimeout = 600f;

    List<TestRobotClickable> clickTargets = new List<TestRobotClickable>(20);

    public virtual void Awake() {
        this.enabled = ((Ekapeli)Game.Instance).testRobotActive;
        if (this.enabled)
        {
            var wd = gameObject.AddOrGetComponent<Watchdog>();
            wd.timeoutValue = robotIdleTimeout;
            if(RobotBatchRunner.isRunning)
            {
                // When the watchdog times out, this listener ends the batch run with false;
                // outside a batch run the watchdog gets no listener here.
                wd.WatchdogTimeoutListeners += (Watchdog w) => {
                    RobotBatchRunner.Exit(false);
                };
            }
        }
    }

    public void ClickObject(GameObject targetObject) {
        var eventDispatcher = targetObject.GetComponentInChildrenRecursive<EventDispatcher>();
        // An EventDispatcher found in the hierarchy takes precedence. If it is disabled or
        // inactive, nothing is clicked and the Selectable path is not tried.
        if (eventDispatcher != null) {
            if(eventDispatcher.enabled && eventDispatcher.gameObject.activeInHierarchy) {
                eventDispatcher.NotifyMouseClicked();
            }
        } else {
            var selectable = targetObject.GetComponentInChildrenRecursive<Selectable>();
            if (selectable != null) {
                if(selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable()) {
                    var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
                    UnityEngine.EventSystems.ExecuteEvents.Execute(selectable.gameObject, pointer, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
                }
            } else {
                Debug.LogWarning("Wisp/Robot didn't find a way to click an item!");
            }
        }
    }

    /// <summary>
    /// Searches for all TestRobotClickables and clicks one of them by random.
    /// The probability of a TestRobotClickable getting clicked is directly proportional to its TestRobotClickable.clickProbability.
    /// <see cref="TestRobotClickable"/>
    /// </summary>
    public bool ClickRandomClickable()
    {
        clickTargets.Clear();
        float totalProbability = 0.0f;
        var allObjects = Object.FindObjectsOfType<TestRobotClickable>();
        foreach (var obj in allObjects)
        {
            if (obj.gameObject.activeInHierarchy && obj.enabled &&
                obj.ClickProbability > 0.0f &&
                obj.gameObject.IsVisibleToPlayer() && obj.IsClickable)
            {
                clickTargets.Add(obj);
                totalProbability += obj.ClickProbability;
            }
        }

        // Weighted pick: with weights 1, 3 and 1 the total is 5, so a draw of 2.2 passes the first
        // running sum of 1 and falls under 4, which selects the second target.
        float randomValue = Random.Range(0.0f, totalProbability);
        float clickProbabilitySum = 0.0f;
        for (int i = 0; i < clickTargets.Count; i++)
        {
            clickProbabilitySum += clickTargets[i].ClickProbability;
            // If the chosen target's Click returns false, the loop moves on to the next target,
            // whose running sum still exceeds the draw, so later targets act as fallbacks. With no
            // eligible targets, the method returns false.
            if (randomValue < clickProbabilitySum && clickTargets[i].Click())
            {
                return true;
            }
        }
        return false;
    }
}
