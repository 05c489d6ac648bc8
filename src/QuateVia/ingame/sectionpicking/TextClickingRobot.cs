using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.sectionpicking {
    /// <summary>
    ///  Small clicking robot for clicking TextMeshPro words.
    /// </summary>
    public class TextClickingRobot : TestRobot {

        protected override IEnumerator TryToFindTargetAnswer() {
            // Runs until the test robot is turned off, clicking at random intervals of up to half
            // a second.
            while (Ekapeli.EkapeliInstance.testRobotActive) {
                if (trialBehaviour != null) {
                    // The module must implement ITextClickingModule, or this cast throws.
                    bool validClickPosition = ((ITextClickingModule) Module).GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos);
                    // valid correct click tried during first attempts as well
                    if (validClickPosition) {
                        ClickUIObjectAtPosition(clickable, clickPos);
                    } else {
                        // just click randomly
                        ClickRandomClickable();
                    }
                }
                yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.5f));
            }
        }

        public static void ClickUIObjectAtPosition(GameObject clickable, Vector2 uiPosition) {
            PointerEventData pointerData = new PointerEventData(EventSystem.current) // current can be null if not set
            {
                position = uiPosition // required, eg. Input.mousePosition
            };

            // use ExecuteEvents for Event delegation
            ExecuteEvents.Execute(clickable, pointerData, ExecuteEvents.pointerClickHandler);
        }
    }
}
