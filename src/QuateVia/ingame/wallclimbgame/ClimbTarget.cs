/*
 * Makes a rock clickable: a click asks the game's climber to grab it, and the pointer hovering
 * over it enlarges it by 10% until the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.wallclimbgame
{
    public class ClimbTarget : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public WallClimbGame GameModule { get; set; }

        /// <summary>
        /// The scale at Awake is the base for both hover states, so repeated enter events never
        /// compound the enlargement.
        /// </summary>
        private Vector3 origScale;

        private void Awake()
        {
            origScale = transform.localScale;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if(GameModule != null && GameModule.monkeyRobot != null)
            {
                GameModule.monkeyRobot.GrabClimbTarget(this);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            transform.localScale = origScale * 1.1f;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            transform.localScale = origScale;
        }
    }
}
