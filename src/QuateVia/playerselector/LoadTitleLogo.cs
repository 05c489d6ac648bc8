/*
 * On Awake, instantiates the TitleSprite prefab from Resources and either parents it here or, when
 * replaceImage is set, copies its sprite onto this object's Image. A missing prefab only logs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class LoadTitleLogo : MonoBehaviour
    {
        public bool replaceImage = false;
        void Awake()
        {
            GameObject titleSprite = Resources.Load("TitleSprite") as GameObject;

            if (titleSprite != null)
            {
                GameObject s = Instantiate(titleSprite);

                if (!replaceImage)
                    s.transform.SetParent(transform, false);
                else
                {
                    GetComponent<Image>().sprite = s.GetComponentInChildren<Image>().sprite;
                    // The instance served only as a sprite source, so it is removed.
                    DestroyImmediate(s);
                }

            }
            else
            {
                Debug.Log("TitleSprite not found?!");
            }
        }

    }
}
