/*
 * Automated player for the desk selector. While enabled, a coroutine clicks the level button about
 * once a second, and at most every 30 seconds it checks whether the chooser has any level left.
 * When none is left, it resets a Watchdog component on the same object, if one exists.
 */
using QuateVia.levels;
using QuateVia.levelselector;
using System.Collections;
using UnityEngine;


public class RobotDeskLevelSelector : Robot
{
    const float WATCHDOG_TEST_INTERVAL = 30f;

    float lastWatchdogTest;

    DeskLevelSelector _module;

    /// <summary>
    /// Looked up lazily and cached; the lookup is repeated on each access until a module is found.
    /// </summary>
    public DeskLevelSelector Module
    {
        get
        {
            if (_module == null)
            {
                _module = GameModule.FindModule<DeskLevelSelector>();
            }

            return _module;
        }
    }

    private Watchdog _watchdog;

    private void Start()
    {
        lastWatchdogTest = Time.time;
    }

    private Coroutine _robotRoutine;

    private void OnEnable()
    {
        // Started on every enable and stopped on disable, so the handle tracks the single running
        // routine.
        _robotRoutine = StartCoroutine(RunRobot());
    }

    private void OnDisable()
    {
        if (_robotRoutine != null)
        {
            StopCoroutine(_robotRoutine);
            _robotRoutine = null;
        }
    }

    private IEnumerator RunRobot()
    {
        while (true)
        {
            float initialWait = 1f;

            yield return new WaitForSeconds(initialWait);

            // The desk has a single button that starts the next level
            Module.levelButton.GetComponent<EventDispatcher>().NotifyMouseClicked();

            float time = Time.time;

            // Example: with the last test at 10 s, the check runs on the first click at or after
            // 40 s.
            if (time - lastWatchdogTest >= WATCHDOG_TEST_INTERVAL)
            {
                GameLevel level = Module.GetNextLevel();

                // A null level is the case in which the desk shows the diploma.
                if (level == null)
                {
                    if (_watchdog == null)
                    {
                        _watchdog = gameObject.GetComponent<Watchdog>();
                    }

                    if (_watchdog != null)
                    {
                        _watchdog.Reset();
                    }
                }

                lastWatchdogTest = time;
            }
        }
    }
}
