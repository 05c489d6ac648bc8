/*
 * Click handler that opens the sticker book scene.
 */
using UnityEngine;

public class StickerBookButton : MonoBehaviour
{
    public StickerBookButton()
    {
    }

    public void OnClick()
    {
        QuateVia.Game.Instance.ActivateModule(SceneName.StickerBook);
    }
}
