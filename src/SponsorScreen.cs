/*
 * Runs the startup logo screen. Awake loads a cached sponsor image and starts a background
 * download when the file is missing or at least four days old. Start waits for the Android OBB
 * download when a downloader is set, then Ready initializes the game and plays a welcome sound.
 * After showTime seconds, or on a click or key press once ready, StartNextModule opens the login
 * screen or the player selector.
 */
using UnityEngine;
using System.Collections;

using System.IO;
using QuateVia;

using QuateVia.ui.menus;
using System;

/// <summary>
/// Logo screen. Can either be a company logo or a sponsor logo. If it's a sponsor logo then the url of the image is set to SponsorImageURL.
/// </summary>
public class SponsorScreen : MonoBehaviour
{
    public AudioClip[] welcomeSounds;

    public OBBDownloader obbDowloader;
    private bool ready = false;
    public string sponsorImageURL;
    public UnityEngine.UI.Image sponsorImage;

    public float showTime = 1.0f;

    public void Awake()
    {
        try
        {
            // Removed again in OnDestroy; while subscribed, Escape quits the application.
            GInput.OnEscapePressedEvent += OnEscPressed;

            if (sponsorImage != null && !String.IsNullOrEmpty(sponsorImageURL))
            {
                bool imageOnStorage = false;

                // Get the sponsor image from the storage if it exists
                string cacheDir = Application.temporaryCachePath;
                // Falls back to persistent storage when the cache path is null or shorter than
                // four characters.
                if (cacheDir == null || cacheDir.Length < 4)
                    cacheDir = Application.persistentDataPath;
                FileInfo sponsorImageFile = new FileInfo(cacheDir + "/sponsors_" + QuateVia.GameID.GRAPHOGAME);
                if (sponsorImageFile != null && sponsorImageFile.Exists)
                {
                    WWW www = new WWW("file:///" + sponsorImageFile.FullName);
                    // Blocks the main thread until the local file has been read.
                    while (!www.isDone)
                    {
                    }
                    if (www.texture != null)
                    {
                        Sprite sprite = Sprite.Create(www.texture,
                        new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                        sponsorImage.sprite = sprite;
                        imageOnStorage = true;
                    }
                }

                // Check if image is older than 4 days, and if so then download a new one
                bool updateImage = true;
                // With no stored timestamp the image is always refreshed; if the text fails to
                // parse, TryParse sets dt to DateTime.MinValue, so the age is huge and a refresh
                // follows.
                string sponsorRetrieved = PlayerPrefs.GetString("sponsorlogoretrieved", null);
                if (sponsorRetrieved != null)
                {
                    DateTime dt = DateTime.Now;
                    DateTime.TryParse(sponsorRetrieved, out dt);
                    // Example: a logo retrieved 3.5 days ago gives 3.5 < 4, so no download happens
                    // if the cached file loaded.
                    if ((DateTime.Now - dt).TotalDays < 4)
                        updateImage = false;
                }

                if (!imageOnStorage || updateImage)
                {
                    // Download image in it's own thread
                    BackgroundDownloader.Download(sponsorImageURL, sponsorImageFile);
                    // The timestamp is saved when the download starts, not when it finishes.
                    PlayerPrefs.SetString("sponsorlogoretrieved", DateTime.Now.ToString());
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

	// Use this for initialization
	protected void Start () 
    {
        if (obbDowloader != null && Application.platform == RuntimePlatform.Android)
        {
            // A false result means the OBB data could not be loaded, so the app quits instead of
            // continuing.
            StartCoroutine(obbDowloader.DownloadOBBRoutine(delegate(bool value) 
            { 
                if (value) 
                {
                    StartCoroutine(Ready());
                }
                else 
                {
                    Debug.LogError("Failed to load OBB");
                    Application.Quit();
                }
            }));
        }
        else
        {
            StartCoroutine(Ready());
        }
	}

    void OnDestroy()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    IEnumerator Ready()
    {
        QuateVia.EkapeliInitializer.Initialize();

        // Waits one frame between engine initialization and the info lookup.
        yield return null;

        InfoLookup.FindInfo();

        if(welcomeSounds != null && welcomeSounds.Length >0)
		{
			// The integer overload of Random.Range excludes its upper bound, so the index stays
			// inside the array.
			QuateVia.sound.SoundEngine.Instance.Play(welcomeSounds[(UnityEngine.Random.Range(0,welcomeSounds.Length))]);
		}

        // Update ignores input until this flag is set.
        ready = true;
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        yield return new WaitForSeconds(showTime);

        // Update disables the component before starting the module itself, so this check prevents
        // a second start after a click.
        if (enabled)
            StartNextModule();
    }

    bool OnEscPressed()
    {
        Application.Quit();
        return true;
    }

    private void Update() 
    {
        if (!ready)
            return;

        if (!MenuManager.Instance.InMenus()) 
        {
            if (Input.GetMouseButtonDown(0) || Input.anyKey) 
            {
                // So Update won't run anymore
                enabled = false; 

                // Start the initial module
                StartNextModule();
            }
        }
    }

    private void StartNextModule()
    {
        // If quitting status, then do not go anywhere!
        if (Game.Exited || QuateVia.ui.menus.ErrorLogView.HasInstance)
            return;

        // Check if it's possible to auto-login
	    QuateVia.user.AutoLoginManager loginManager = new QuateVia.user.AutoLoginManager();
        QuateVia.Protobuf.User.ProtoUserAutoLogin autoLogin = loginManager.GetAutoLogin();

        // Server-backed games without a stored auto-login go to the login screen; every other case
        // opens the player selector.
        if (QuateVia.game.GameSettings.onlineSettings.useServers && autoLogin == null)
        {
            // Online games - redirect to login page!
            Game.Instance.ActivateModule(SceneName.LoginScreen); 
        }
        else
        {
            QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
        }
    }
}
