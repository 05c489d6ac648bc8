/*
 * Hides both shop scroll buttons when avatarSync can't scroll. Otherwise each button shows unless
 * the view is already at that end.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopButtonScroll : MonoBehaviour
{
    public ScrollRect scrollRect;
    public AvatarSyncWithScrollBar avatarSync;
    public GameObject leftButton;
    public GameObject rightButton;

    internal void UpdateButtons()
    {
        if (!avatarSync.canScroll)
        {
            leftButton.SetActive(false);
            rightButton.SetActive(false);
            return;
        }

        float pos = scrollRect.horizontalNormalizedPosition;
        // The small margins absorb float error at the scroll ends.
        leftButton.SetActive(pos > 0.001f);
        rightButton.SetActive(pos < 0.999f);
    }
}
