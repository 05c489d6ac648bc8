/*
 * Fetches an update list once per application run on platforms treated as desktop and shows a
 * button if a newer build exists. Start classifies the platform and starts Fetch only if a URL is
 * configured. Fetch parses each version element and, at the first entry with this game's id, a
 * date later than the build date and a matching device, stores the link and reveals the button.
 * Clicked then opens that link.
 */
using UnityEngine;
using TMPro;
using System.Xml;
using System.IO;
using System;
using QuateVia;
using game = QuateVia.game;

public class VersionCheck : MonoBehaviour {

    private string link;
    public GameObject button;
    private string ourPlatform;
    /// <summary>
    /// Static, so only the first Start in a run can fetch; later instances skip the fetch even if
    /// the first request failed.
    /// </summary>
    static bool searched = false;

    // Use this for initialization
    void Start()
    {
        button.SetActive(false);
        
        // Our platform identifier string
        ourPlatform = "unknown";
        // Platforms missing from the switch keep "unknown" and stay desktop, so they still fetch
        // but match only entries whose device text equals "unknown". OSX, Android and iPhone are
        // excluded from fetching.
        var desktop = true;
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                ourPlatform = "windows";
                break;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                {
                    ourPlatform = "osx";
                    desktop = false;
                } break;
            case RuntimePlatform.LinuxPlayer:
                ourPlatform = "linux";
                break;
            case RuntimePlatform.Android:
                {
                    ourPlatform = "android";
                    desktop = false;
                } break;
            case RuntimePlatform.IPhonePlayer:
                {
                    ourPlatform = "iphone";
                    desktop = false;
                } break;
        }

        // If we are on a mobile platform, do not set the update info, as we do not want to
        // spam the user with downloading the desktop versions.
        if (desktop && !searched)
        {
            searched = true;
            if (!string.IsNullOrEmpty(game.GameSettings.onlineSettings.updateInfoURL))
            {
                StartCoroutine(Fetch());
            }
        }
    }

    System.Collections.IEnumerator Fetch()
    {
        WWW www = new WWW(game.GameSettings.onlineSettings.updateInfoURL);
        yield return www;

        // A null or empty error string means the request succeeded.
        if (www.error == null || www.error.Length == 0)
        {
            // The try-catch-statements protect the game from bad update info files
            try
            {
                // A quick substring test: a response without this tag is ignored without parsing
                // or logging.
                if (www.text.Contains("<versions>"))
                {
                    using (var reader = XmlReader.Create(new StringReader(www.text)))
                    {
                        //Look for version-elements
                        while (reader.ReadToFollowing("version"))
                        {
                            // A failure in one version element is logged together with the full
                            // response, and the loop moves on to the next ReadToFollowing.
                            try
                            {
                                var sub = reader.ReadSubtree();
                                GameID gameid = GameID.Unknown;
                                string updatelink = null;
                                string btext = null;
                                string platform = null;
                                // Ticks 0 is the earliest DateTime, so an entry without
                                // versionDate fails the newer-than-build check for any later build
                                // date.
                                DateTime versionDate = new DateTime(0);
                                //read GameID 1 = ProgressReading
                                string format = "dd.MM.yyyy";
                                while (sub.Read())
                                {
                                    if (sub.Name == "gameid")
                                    {
                                        // The trimmed text may be an enum name or a number; an
                                        // unknown value throws and is caught below.
                                        gameid = (GameID)Enum.Parse(typeof(GameID), sub.ReadString().Trim());
                                    }
                                    else if (sub.Name == "link")
                                    {
                                        updatelink = sub.ReadString();
                                    }
                                    else if (sub.Name == "device")
                                    {
                                        platform = sub.ReadString();
                                    }
                                    else if (sub.Name == "buttontext") {
                                        btext = sub.ReadString();
                                    }
                                    else if (sub.Name == "versionDate")
                                    {
                                        // Expects day.month.four-digit-year text; any other layout
                                        // throws and skips this entry.
                                        versionDate = DateTime.ParseExact(sub.ReadString(), format, null);
                                    }
                                }

                                // All three conditions must hold; the device text must equal the
                                // platform string exactly, with no trimming or case folding.
                                if (gameid == GameID.ProgressReading &&
                                    VersionInfo.Instance.buildDate < versionDate &&
                                    platform == ourPlatform)
                                {
                                    link = updatelink.Trim();
                                    if (!string.IsNullOrEmpty(btext))
                                    {
                                        TextMeshProUGUI buttonText = button.GetComponentInChildren<TextMeshProUGUI>();
                                        if (buttonText != null)
                                        {
                                            buttonText.text = btext;
                                        }
                                    }
                                    button.SetActive(true);
                                    // Stops at the first match, so later entries are ignored even
                                    // if they are newer.
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                                Debug.Log(www.text);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches errors raised outside a single version element, such as malformed XML
                // around the entries.
                Debug.LogException(e);
                Debug.Log(www.text);
            }
        }
        else
        {
            // On a failed request only the error is logged, and the button stays hidden.
            Debug.Log(www.error);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Clicked()
    {
        // The link is set before the button is activated, so a click from the visible button opens
        // the matched entry's URL.
        Application.OpenURL(link);
    }
}
