/*
 * Shows a short-lived floating text with an optional icon at a world position. The static ShowText
 * instantiates the prefab and fills it, Update eases the popup part upward, and Start destroys the
 * object after five seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia;

public class MapText : MonoBehaviour
{
    public GameObject popupPart;

    void Start ()
    {
        Destroy(gameObject, 5);
	}
	
	void Update ()
    {
        // Each frame moves a deltaTime*2 fraction of the remaining way toward 1.5 units above the
        // root, so the motion slows as it nears the target.
        popupPart.transform.localPosition = Vector3.Slerp(popupPart.transform.localPosition, new Vector3(0, 1.5f, 0), Time.deltaTime * 2);
	}

    internal void ShowText(string textToShow, Sprite sprite, Vector3 position)
    {
        transform.position = position;

        Image image = GetComponentInChildren<Image>();

        if (sprite != null)
            image.sprite = sprite;
        else
            image.gameObject.SetActive(false);

        var text = GetComponentInChildren<TextMeshProUGUI>();
        text.text = textToShow;
    }

    internal static void ShowText(GameObject textPrefab, string text, Sprite sprite, Vector3 position)
    {
        var go = Instantiate(textPrefab);
        go.GetComponent<MapText>().ShowText(text, sprite, position);
    }
}
