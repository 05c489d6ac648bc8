/*
 * On Awake, loads the sprite named by filename from Resources and assigns it to this object's
 * Image; a missing sprite only logs a message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class LoadTitleLogoSprite : MonoBehaviour
    {
        public bool replaceImage = false;
        public string filename = "logo_wide";
        void Awake()
        {
            Sprite titleSprite = Resources.Load<Sprite>(filename);

            if (titleSprite != null)
            {
                GetComponent<Image>().sprite = titleSprite;
            }
            else
            {
                Debug.Log("TitleSprite not found?!");
            }

        }

    }
}
