/*
 * Fetches an XML list of timed notices from the configured info URL and, when one is current,
 * switches the game to the info screen to show it. FindInfo creates a single persistent component
 * and starts the LoadInfo coroutine on it. LoadInfo reads each entry element in order and copies
 * the first one whose date window contains the current UTC time into the public fields. It then
 * activates the InfoScreen module, which reads those fields back through the static lookup
 * instance.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuateVia;
using QuateVia.files;
using QuateVia.game;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InfoLookup : MonoBehaviour
{
    private WWW www;
    /// <summary>
    /// Set once by FindInfo, so later calls start no second download; InfoScreen reads the notice
    /// through it.
    /// </summary>
    public static InfoLookup lookup = null;
    public string TextToShow;
    public string link;
    public SceneName NextModule;

    public static void FindInfo()
    {
        var s = new DevSettingsManager();
        // Runs everywhere except WebGL and the Windows editor, unless TestNotices returns true.
        if(((Application.platform != RuntimePlatform.WebGLPlayer) && (Application.platform != RuntimePlatform.WindowsEditor))
            || s.TestNotices())
        {
            if(LaunchConfig.Instance.infoURL != null && lookup == null)
            {
                var load = new GameObject();
                lookup = load.AddComponent<InfoLookup>();
                // The object must survive the scene change into InfoScreen, which reads this
                // instance.
                DontDestroyOnLoad(lookup);
                lookup.StartCoroutine(lookup.LoadInfo());

            }
        }
    }

    IEnumerator LoadInfo()
    {
        www = new WWW(LaunchConfig.Instance.infoURL);
        yield return www;

        if (www.error == null || www.error.Length == 0)
        {
            try
            {
                // If neither scene is active when the download completes, the notice is dropped.
                if (SceneManager.GetActiveScene().name == "SponsorScreen" || SceneManager.GetActiveScene().name == "PlayerSelector")
                {
                    using(var reader = XmlReader.Create(new StringReader(www.text)))
                    {
                        var format = "dd.MM.yyyy";
                        while(reader.ReadToFollowing("entry"))
                        {
                            XmlReader subtree = reader.ReadSubtree();
                            string showText = null;
                            string link = null;
                            SceneName next = 0;
                            // Without an endDate the end stays at tick zero, so the entry can
                            // never be current.
                            DateTime start = new DateTime(0);
                            DateTime end = new DateTime(0);
                            while (subtree.Read())
                            {
                                if (subtree.Name == "startDate")
                                {
                                    start = DateTime.ParseExact(subtree.ReadString(), format, null);
                                }
                                else if (subtree.Name == "endDate")
                                {
                                    end = DateTime.ParseExact(subtree.ReadString(), format, null);
                                }
                                else if (subtree.Name == "content")
                                {
                                    showText = subtree.ReadString();
                                }
                                else if (subtree.Name == "link")
                                {
                                    link = subtree.ReadString();
                                }
                                else if (subtree.Name == "nextModule")
                                {
                                    next = (SceneName)Enum.Parse(typeof(SceneName), subtree.ReadString().Trim());
                                }
                            }

                            DateTime now = DateTime.UtcNow;
                            // Both bounds are exclusive; the first entry inside its window wins
                            // and the rest are skipped.
                            if (now > start && now < end)
                            {
                                TextToShow = showText.Trim();
                                this.link = link?.Trim();
                                NextModule = next;
                                break;
                            }
                        }
                    }
                    // TextToShow stays null when nothing matched, so the screen opens only for a
                    // current notice.
                    if(!string.IsNullOrEmpty(TextToShow))
                        Game.Instance.ActivateModule(SceneName.InfoScreen);
                }


            }
            catch(Exception e)
            {
                // Bad dates or unknown scene names end up here, logged with the raw response.
                Debug.Log("Error reading from " + LaunchConfig.Instance.infoURL);
                Debug.Log(www.text);
                Debug.LogException(e);
            }
        }
        else
        {
            Debug.Log(www.error);
        }

    }
}
