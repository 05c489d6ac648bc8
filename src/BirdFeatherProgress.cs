/*
 * Shows a bird feather only when saved progress marks its feather type as grown. GrowFeather grows
 * it only if the feather is not grown yet and that type's progress percent is at least 1. It saves
 * the flag as critical data, then scales the object from zero back to its authored scale over two
 * seconds with quadratic easing.
 */
using UnityEngine;

using QuateVia.player;
using Prime31.GoKitLite;

public class BirdFeatherProgress : MonoBehaviour
{
    public int type; //One of the bird feather types 0-2
    public GameObject particleSystem;

    private bool featherGrown;

    private void Start()
    {
        featherGrown = PlayerHandler.CurrentPlayer.progress.GetFromDictionary<int, bool>(ProgressID.BirdFeathers, type, false);

        if (featherGrown)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void GrowFeather()
    {
        if (!featherGrown && ProgressFeedback.ProgressPercent(type) >= 1)
        {
            PlayerHandler.CurrentPlayer.progress.PutToDictionary<int, bool>(ProgressID.BirdFeathers, type, true, DataChangeImportance.Critical);

            // The scale is read before it is zeroed so the tween knows what size to return to.
            var currentScale = transform.localScale;
            gameObject.SetActive(true);
            gameObject.transform.localScale = Vector3.zero;
            GoKitLite.instance.scaleTo(transform, 2, currentScale, false).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

            if (particleSystem != null)
            {
                particleSystem.gameObject.SetActive(true);
            }

        }
    }
}
