using TMPro;
using UnityEngine;

/// <summary>
/// Helper class for filtering raycasts on TextMeshPro - only areas covered by visible text lines receive raycasts.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class TMPRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {

    /// <summary>
    /// Lets raycasts through only over lines that are currently shown.
    /// </summary>
    private TextMeshProUGUI tmpText;
    private Camera mainCam;

    void Awake() {
        tmpText = GetComponent<TextMeshProUGUI>();
    }

    void Start() {
        // Fallback camera for canvases that pass no event camera.
        mainCam = Camera.main;
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) {
        TMP_TextInfo textInfo = tmpText.textInfo;
        for (int i = 0; i < textInfo.lineCount; i++) {
            TMP_LineInfo lineInfo = textInfo.lineInfo[i];
            // A line holding only a line break has no visible width to hit.
            bool charIsCarriageReturn = lineInfo.characterCount == 1 && textInfo.characterInfo[lineInfo.firstCharacterIndex].character == '\n';
            // lines after max visible lines are not handled in character loop
            bool validLine = !(charIsCarriageReturn || i > tmpText.maxVisibleLines ||
                               (tmpText.overflowMode == TextOverflowModes.Page &&
                                (textInfo.characterInfo[lineInfo.firstCharacterIndex].pageNumber + 1) != tmpText.pageToDisplay));
            if(!validLine) {
                continue; // do not handle "invalid lines"
            }
            float ascender = lineInfo.ascender;
            float descender = lineInfo.descender;
            // Line box spans from the first character's left edge to the last character's right
            // edge, between ascender and descender.
            Vector3 lowerLeft = tmpText.transform.TransformPoint(new Vector3(textInfo.characterInfo[lineInfo.firstCharacterIndex].bottomLeft.x, descender, 0));
            Vector3 upperRight = tmpText.transform.TransformPoint(new Vector3(textInfo.characterInfo[lineInfo.lastCharacterIndex].topRight.x, ascender, 0));
            // Compares in world space, assuming the text's rotation does not tilt the box.
            Vector3 mouseWorldPos = eventCamera != null ? eventCamera.ScreenToWorldPoint(screenPoint) : mainCam.ScreenToWorldPoint(screenPoint);

            // Given a clicked point 'mouseWorldPos', ascender, descender,
            // and start and end of the character (or word) 'lowerLeft.x' and 'upperRight.x'
            // the following checks if the point is within the bounds of the line:
            // is the cliked point above line ascender
            // is the cliked point below line descender
            // is the point after char start
            // is the point before char end
            if (mouseWorldPos.x >= lowerLeft.x && mouseWorldPos.x <= upperRight.x &&
                mouseWorldPos.y >= lowerLeft.y && mouseWorldPos.y <= upperRight.y) {
                return true;
            }
        }
        // Points outside every shown line let the raycast pass through.
        return false;
    }
}
