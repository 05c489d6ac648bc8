using UnityEngine;
using UnityEngine.UI;

using QuateVia;
using QuateVia.avatar;


public class AvatarSyncWithScrollBar : MonoBehaviour
{
    public AvatarAnimationAdjuster avatar;
    public Transform targetTransform;
    public ScrollRect scrollRect;
    public Vector3 initialTargetPos;
    bool initialized;
    public RectTransform itemsPanel;
    float scrollSize;

    public bool canScroll { get; private set; }

    float targetDeltaX;

    public ShopButtonScroll scrollButtons;

    public Camera perspectiveCamera;

    float screenWorldWidthAtPlayer;
    float scrollPanelWidth;
    float contentWidth;

    private void Start()
    {
        avatar.targetPosition = avatar.positionTransform.position;
        initialTargetPos = targetTransform.position;
        // Update keeps the avatar this far in x from the target as the target moves.
        targetDeltaX = avatar.positionTransform.position.x - initialTargetPos.x;

        scrollPanelWidth = ((RectTransform)scrollRect.transform).rect.width;
    }

    public void AutoScrollToPos(int dir)
    {
        // This adds to the current velocity, two panel widths per second, and the sign of dir
        // picks the direction.
        scrollRect.velocity += new Vector2(dir * scrollPanelWidth * 2, 0);
    }

    void Update()
    {
        avatar.SetTargetX(targetTransform.position.x + targetDeltaX);
    }

    public void UpdatePosition()
    {
        // Does nothing until Init has run, or when the content fits inside the panel.
        if (initialized && canScroll)
        {
            // Normalized 0 puts the target at its start and 1 puts it scrollSize further right.
            // With scrollSize 4, position 0.5 moves it 2 units.
            targetTransform.position = initialTargetPos + Vector3.right * scrollSize * scrollRect.horizontalNormalizedPosition;
            scrollButtons.UpdateButtons();
        }
    }

    /// <summary>
    /// ContextMenu lets Init be rerun from the inspector.
    /// </summary>
    [ContextMenu("ReInit")]
    internal void Init()
    {
        // calculate the scale factor, for how much GUI space is visible at that distance, compared to the space visible at the avatar distance
        // on the GUI camera:
        Vector3[] corners = new Vector3[4];
        ((RectTransform)itemsPanel.transform).GetWorldCorners(corners);
        float guiScreenWidthWorld = (corners[2].x - corners[0].x);
        // assuming the world space ui is 2 units * screenwidth, we need to divide with the orthographic size:
        guiScreenWidthWorld /= Game.GetGUICamera().orthographicSize;
    
        // get the distance at which the avatar sits, and then get the visible size for that distance:
        Vector3 avatarWorldPos = avatar.transform.position;
        // ViewportToWorldPoint expects distance from the camera as its depth, and the z difference
        // equals that distance only while the camera faces along world z.
        float avatarDistanceFromCamera = avatarWorldPos.z - perspectiveCamera.transform.position.z;

        corners[0] = perspectiveCamera.ViewportToWorldPoint(new Vector3(0, 0.33f, avatarDistanceFromCamera));
        corners[1] = perspectiveCamera.ViewportToWorldPoint(new Vector3(1, 0.33f, avatarDistanceFromCamera));
        screenWorldWidthAtPlayer = corners[1].x - corners[0].x;

        avatarDistanceFromCamera += 1.5f; // we take the difference between the distances between camera <-> items <-> bg, so if we add/subtract a unit, the change will be the same.

        corners[0] = perspectiveCamera.ViewportToWorldPoint(new Vector3(0, 0.33f, avatarDistanceFromCamera));
        corners[1] = perspectiveCamera.ViewportToWorldPoint(new Vector3(1, 0.33f, avatarDistanceFromCamera));
        float itemsScreenWidthWorld = corners[1].x - corners[0].x;

        float scale = itemsScreenWidthWorld / screenWorldWidthAtPlayer;
        // The farther plane shows more world width, so scale is above 1. A GUI width of 10, scale
        // 1.2 and player width 8 give scrollSize 4.
        scrollSize = guiScreenWidthWorld * scale - screenWorldWidthAtPlayer;

        contentWidth = scrollRect.content.rect.width;
        // Refreshes the width taken in Start; AutoScrollToPos also uses this value.
        scrollPanelWidth = ((RectTransform)scrollRect.transform).rect.width;
        canScroll = contentWidth > scrollPanelWidth;

        initialized = true;
        scrollButtons.UpdateButtons();
    }
}
