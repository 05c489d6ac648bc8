/*
 * Shows the notice text that InfoLookup selected and offers buttons to continue to that notice's
 * next module or open its link.
 */
using QuateVia;
using TMPro;
using UnityEngine;

public class InfoScreen : MonoBehaviour
{
    public GameObject continueButton;
    public GameObject readMoreButton;
    public TextMeshProUGUI text;

    protected void Start()
    {
        if(InfoLookup.lookup != null)
        {
            var lookup = InfoLookup.lookup;

            // Only a null link hides the button; an empty trimmed link still shows it.
            if(lookup.link == null)
            {
                readMoreButton.SetActive(false);
            }

            text.text = lookup.TextToShow;
        }
    }

    public void StartNextModule()
    {
        Game.Instance.ActivateModule(InfoLookup.lookup.NextModule);
    }

    public void OpenLink()
    {
        Application.OpenURL(InfoLookup.lookup.link);
    }
}
