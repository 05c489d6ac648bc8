/*
 * Fills the shared tooltip with this element's trial and shows it at this element's position while
 * the pointer is pressed, then hides it on release.
 */
using UnityEngine;
using QuateVia.Protobuf.Logging;
using TMPro;
using QuateVia.player;
using UnityEngine.EventSystems;

namespace QuateVia.statistics
{
    public class ItemTrialTooltip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public ItemStatsTooltip tooltipObj;

        public ProtoMiniLogTrial trial;
        public int tryNumber;

        public void OnPointerDown(PointerEventData eventData)
        {
            tooltipObj.SetTrial(trial, tryNumber);
            tooltipObj.gameObject.SetActive(true);
            // The tooltip is moved after it is filled and activated, to this element's world
            // position.
            tooltipObj.transform.position = transform.position;
      
        }

        public void OnPointerUp(PointerEventData eventData)
        {

            tooltipObj.gameObject.SetActive(false);
            

        }
    }
}
