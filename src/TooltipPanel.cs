/*
 * Fills a panel with an item's title, description and picture and places it beside the given
 * element: to its left on desktop, with the pivot on the panel's right edge, and above it on
 * mobile. It then shifts the panel to stay inside the rendering camera's orthographic view. Start
 * sets the desktop pivot, stops the panel blocking raycasts and can hide the description. Any
 * click on the panel hides it.
 */
using QuateVia;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using game = QuateVia.game;

public class TooltipPanel : MonoBehaviour, IPointerClickHandler
{
    public TextMeshProUGUI title, description;
    public Image picture;
    public Camera renderingCamera;

    /// <summary>
    /// A single static buffer shared by all panels; GetWorldCorners fills bottom-left, top-left,
    /// top-right, bottom-right, so index 0 is bottom-left and index 2 is top-right.
    /// </summary>
    private static Vector3[] corners = new Vector3[4];

    // Cache the RectTransform component
    private RectTransform _transform;

    void Start()
    {
        if(_transform == null)  //cache the transform
        {
            _transform = GetComponent<RectTransform>();
        }
        if(!Game.IsMobile)
        {
            // With the right edge as pivot, the placement below puts the panel's right edge half
            // an element height left of the element's centre.
            _transform.pivot = new Vector2(1, 0.5f);
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
        if(game.GameSettings.researchSettings.hideItemDescription)
        {
            description.enabled = false;
        }
    }

    public void ShowItemTooltip(RectTransform tr, InventoryItem item)
    {
        // A null element or item hides the panel.
        if(tr == null || item == null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        title.text = item.Card.TranslatedTitle;
        description.text = item.Card.TranslatedDescription;
        picture.sprite = item.Card.GetPictureOrOverride();

        // Cached here too because this method can run before Start.
        if (_transform == null)  //cache the transform
        {
            _transform = GetComponent<RectTransform>();
        }

        // Get the world coordinates of the 4 corners of the RectTransform
        tr.GetWorldCorners(corners);
        // The element's world height is used as the placement offset.
        float height = corners[2].y - corners[0].y;
        // Sets the position of the tooltip next to the element

        _transform.position = new Vector3(
            tr.position.x + (Game.IsMobile ? 0 : -height*0.5f),
            tr.position.y + (Game.IsMobile ? height : 0),
            _transform.position.z
        );

        //keep tooltip on screen
        if (renderingCamera != null)
        {
            // Bounds are ±half extents, which describes a view centred on world x = 0, y = 0.
            var verticalBound = renderingCamera.orthographicSize;
            var horizontalBound = renderingCamera.aspect * verticalBound;
            // The corners are read again after moving, now for the panel itself.
            _transform.GetWorldCorners(corners);

            var left = corners[0].x;
            var right = corners[2].x;
            var bottom = corners[0].y;
            var top = corners[2].y;

            float addX = 0;
            float addY = 0;
            // A left overflow takes priority over a right one.
            if (left < -horizontalBound)
            {
                addX = -horizontalBound - left;
            }
            else if (right > horizontalBound)
            {
                addX = horizontalBound - right;
            }


            if(bottom < -verticalBound)  //bottom too low
            {
                addY = -verticalBound - bottom;
            }
            else if (top > verticalBound)  //top too high
            {
                addY = verticalBound - top;
                // The panel also moves down by one element height; with the top at 5.5, a bound of
                // 5 and a height of 1, addY becomes -1.5.
                addY -= height; 
            }

            _transform.position = _transform.position + new Vector3(addX, addY, 0);
        }

        // Activated only after positioning, so the panel first appears in its final place.
        this.gameObject.SetActive(true);
    }


    public void OnPointerClick(PointerEventData eventData)
    {
        this.gameObject.SetActive(false);
    }
}
