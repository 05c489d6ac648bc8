/*
 * Opens the target of a clicked TextMeshPro link with Application.OpenURL. Awake caches the text,
 * its parent canvas and the camera used to map screen points, which is none for overlay canvases.
 * Each click tests the mouse position against the text's link regions.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;


public class EULALink : MonoBehaviour, IPointerClickHandler {
    private TextMeshProUGUI m_TextMeshPro;
    private Canvas m_Canvas;
    private Camera m_Camera;


    void Awake() {
        m_TextMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        m_Canvas = gameObject.GetComponentInParent<Canvas>();

        // Get a reference to the camera if Canvas Render Mode is not ScreenSpace Overlay.
        if (m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            m_Camera = null;
        else
            m_Camera = m_Canvas.worldCamera;
    }

    public void OnPointerClick(PointerEventData eventData) {
        // Tests Input.mousePosition rather than the event's position; the result is -1 when no
        // link lies under the point.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_Camera);

        if (linkIndex != -1) { // was a link clicked?
            TMP_LinkInfo linkInfo = m_TextMeshPro.textInfo.linkInfo[linkIndex];

            // The link's ID, the value inside its link tag, is used directly as the URL.
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
