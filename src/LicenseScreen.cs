/*
 * Activates a license key against a server and keeps the result in PlayerPrefs. OKPressed starts
 * the Activate coroutine. Activate posts the typed key, reads result, type and validUntil from
 * each response element in the reply XML, then either stores the key and opens the player selector
 * or shows an error. LicenseCodeSet reports whether a key is stored, using a static cache that
 * Activate also updates.
 */
using QuateVia.ui;
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class LicenseScreen : MonoBehaviour
{
    public InputField input;
    public Button okButton;
    public const string LICENSE_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
    public ServerSettings licenseServerSettings = new ServerSettings("https", "license.example", 443, "activate");

    /// <summary>
    /// This field is shared by all instances. LicenseCodeSet fills it lazily and Activate sets it
    /// on success, so a cached false becomes true without PlayerPrefs being read again.
    /// </summary>
    private static bool licenseValid = false;
    private static bool licenseChecked;

    void Start ()
    {
    }
	
	public void OKPressed()
    {
        StartCoroutine(Activate());
    }

    public IEnumerator Activate()
    {
        // Both controls stay disabled while the request is pending, so a second activation cannot
        // start. The failure paths turn them back on; the success path leaves them off.
        input.interactable = false;
        okButton.interactable = false;

        WWWForm form = new WWWForm();
        string key = input.text;
        form.AddField("key", key);

        WWW www = new WWW(licenseServerSettings.ServerURL, form);

        yield return www;

        if (www.error != null)
        {
            MenuManager.Instance.ShowErrorDialog(
                "Lisenssi",
                "Yhteys palvelimeen ei toimi. Yritä myöhemmin uudestaan.",
                null);

            Debug.Log(www.error);
            input.interactable = true;
            okButton.interactable = true;
            yield break;
        }

        // palvelimella OK, todetaan mikä status
        string nextText = null;
        // These are the fallbacks when an element is absent. A missing result stays 0 and gets the
        // status 0 message. A missing validUntil stores the current local time.
        int agorsatus = 0;
        int agreetype = 0;
        System.DateTime agreevaliduntil = System.DateTime.Now;

        var xml = new StringReader(www.text);
        using (XmlReader reader = XmlReader.Create(xml))
        {
            while (reader.ReadToFollowing("response"))
            {
                var xRoot = reader.ReadSubtree();
                while (xRoot.Read())
                {
                    if (xRoot.Name == "result")
                    {
                        agorsatus = int.Parse(xRoot.ReadString().Trim());
                        continue;
                    }
                    if (xRoot.Name == "type")
                    {
                        agreetype = int.Parse(xRoot.ReadString().Trim());
                        continue;
                    }
                    if (xRoot.Name == "validUntil")
                    {
                        // A DateTime tick is 100 nanoseconds, so the text counts milliseconds from
                        // DateTime.MinValue. For example, 1000 becomes 10,000,000 ticks, one
                        // second past that minimum.
                        agreevaliduntil = new System.DateTime(10000 * long.Parse(xRoot.ReadString()));
                        continue;
                    }
                }
            }
        }

        // Only status 3 is accepted. Statuses 0, 1 and 2 each pick their own error text below. Any
        // other value shows no dialog and just re-enables the controls.
        if (agorsatus == 3)
        {
            licenseValid = true;
            PlayerPrefs.SetString("LicenseKey", key);
            PlayerPrefs.SetInt("LicenseType", agreetype);
            PlayerPrefs.SetString("LicenseValidDate", agreevaliduntil.ToString(LICENSE_TIME_FORMAT));
            PlayerPrefs.Save();

            MenuManager.Instance.ShowMessageDialog("Lisenssi", "Lisenssi hyväksytty.", () => QuateVia.playerselector.PlayerSelector.StartPlayerSelector());
            yield break;
        }

        // lisenssi ei ole voimassa...
        if (agorsatus == 0)
        {
            nextText = "Lisenssiavain ei ole kelvollinen. Tarkista oikeinkirjoitus.";
        }

        if (agorsatus == 1)
        {
            nextText = "Lisenssiavain on vanhentunut.";
        }

        if (agorsatus == 2)
        {
            nextText = "Liikaa aktivointeja lisenssiavaimelle. Ota yhteys käyttäjätukeen.";
        }


        if (nextText != null)
            MenuManager.Instance.ShowErrorDialog("Lisenssi", nextText, null);

        input.interactable = true;
        okButton.interactable = true;
    }

    internal static bool LicenseCodeSet()
    {
        if (!licenseChecked)
        {
            // The null default together with IsNullOrEmpty treats a missing key and an empty
            // stored key the same: as no license.
            licenseValid = !string.IsNullOrEmpty(PlayerPrefs.GetString("LicenseKey", null));
            licenseChecked = true;
        }
        return licenseValid;
    }
}
