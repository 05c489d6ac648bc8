/*
 * On Awake, loads the LinkButtons prefab from Resources and, if found, parents an instance under
 * this object; a missing prefab is silently skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class LoadLinkButtons : MonoBehaviour
    {
        // Use this for initialization
        void Awake()
        {
            GameObject linkButtons = Resources.Load("LinkButtons") as GameObject;

            if (linkButtons != null)
            {
                GameObject s = Instantiate(linkButtons);
                s.transform.SetParent(transform, false);
            }
        }

    }
}
