/*
 * Watches each tracked camera's pixel size and aspect every frame and calls the registered
 * listeners when one changes. It also refreshes ScreenRect from the GUI camera, or the main camera
 * if there is none. A lazily created singleton lives on a GameObject named ResolutionChange, which
 * is found or made on first access. Init snapshots the cameras with sizes of -1, so the first pass
 * always notifies. OnDisable and ForceUpdate clear firstUpdateDone to force another notification.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia;

public class ResolutionChange : MonoBehaviour
{
    struct CameraResolution
    {
        public Camera camera;

        public int width;
        public int height;
        public float aspect;

        /// <summary>
        /// The aspect is read from the camera when the entry is built, so a later aspect change
        /// with unchanged pixels still counts as a change.
        /// </summary>
        public CameraResolution(Camera camera, int width, int height)
        {
            this.camera = camera;
            this.aspect = camera.aspect;
            this.height = height;
            this.width = width;
        }
    }

    private static ResolutionChange instance;

    public static ResolutionChange Instance
    {
	    get
	    {
            // Once the game has exited, the getter throws rather than creating a new handler.
            if (instance == null)
            {
                if (Game.Exited)
                {
                    throw new System.Exception("Trying to instantiate ResolutionChange after game has exited");
                }

	    	    GameObject handlerObj = GameObject.Find("ResolutionChange");

		        if (handlerObj == null)
		        {
			        handlerObj = new GameObject("ResolutionChange");
		        }
		
		        instance = handlerObj.GetComponent<ResolutionChange>();

		        if (instance == null)
		        {
			        instance = handlerObj.AddComponent<ResolutionChange>();
		        }
	        }

	        return instance;
	    }
    }

    //reset static vars

    public void OnDestroy()
    {
        instance = null;
    }

    private List<CameraResolution> lastResolutions;
    private List<DefaultDelegate> listeners = new List<DefaultDelegate>();

    private bool firstUpdateDone;
    private Rect screenRect;

    public Rect ScreenRect
    {
        get { return this.screenRect; }
    }

    void OnDisable()
    {
        this.firstUpdateDone = false;
    }

    public void ForceUpdate()
    {
        this.firstUpdateDone = false;
        this.Update();
    }

    /// <summary>
    /// Duplicate listeners are ignored. The immediate call happens only after a first notification,
    /// so early subscribers wait for the first Update instead.
    /// </summary>
    public void AttachListener(DefaultDelegate listener, bool callImmediately = true)
    {
        if (!this.listeners.Contains(listener))
        {
            this.listeners.Add(listener);
        }

        if (firstUpdateDone && callImmediately)
        {
            listener();
        }
    }

    public static void DetachListener(DefaultDelegate listener)
    {
        // The method is static and null-checked, so detaching never creates the singleton.
        if (instance != null && instance.listeners != null && !Game.Exited)
        {
            instance.listeners.Remove(listener);
        }
    }

    private void Init()
    {
        if (this.lastResolutions == null)
        {
            this.lastResolutions = new List<CameraResolution>();
        }
        else
        {
            this.lastResolutions.Clear();
        }

        // Camera.allCameras holds only enabled cameras, and this snapshot is never rebuilt once
        // the list exists, so cameras enabled later are not watched.
        Camera[] cameras = Camera.allCameras;

        for (int i = 0; i < cameras.Length; i++)
        {
            this.lastResolutions.Add(new CameraResolution(cameras[i], -1, -1));
        }

        this.firstUpdateDone = false;

        if (!Application.isPlaying)
        {
            this.Update();
        }
    }

    private void Update()
    {
        if (this.lastResolutions == null)
        {
            this.Init();
        }

        //Right now, as soon as one cameras resolution
        //changes, we notify every game object
        //so that they can all handle their
        //own resolution changes respective
        //to their set cameras

        //if we notify based on which resolution changes
        //then we only notify which objects we need to
        //for the resolution change, but then we risk
        //some objects not being notified
        //maybe cache game objects next time we do this

        for (int i = 0; i < this.lastResolutions.Count; i++)
        {
            CameraResolution res = this.lastResolutions[i];

            // activeSelf checks only the camera's own object, not its parents.
            if (res.camera == null || !res.camera.gameObject.activeSelf)
            {
                continue;
            }

            var width = res.camera.pixelWidth;
            var height = res.camera.pixelHeight;

            // Listeners run once per changed camera. Two cameras changing in one frame, or the
            // first pass with two cameras, therefore notify every listener twice.
            if (res.width != width || res.height != height || !firstUpdateDone || res.camera.aspect != res.aspect)
            {
                this.firstUpdateDone = true;

                this.UpdateScreenRect();

                for (int j = 0; j < this.listeners.Count; j++)
                {
                    DefaultDelegate listener = this.listeners[j];

                    if (listener != null)
                    {
                        listener();
                    }
                }
                
                // The new entry stores the current size and aspect as the baseline for the next
                // frame.
                this.lastResolutions[i] = new CameraResolution(res.camera, width, height);
            }
        }
    }

    private bool warnedInScene;
    private void UpdateScreenRect()
    {
        var guiCam = Game.GetGUICamera();
        if (guiCam == null)
        {
            // Warns at most once per component instance, and only in debug builds.
            if (!this.warnedInScene && Game.IsDebugBuild)
            {
                this.warnedInScene = true;
                Debug.LogWarning("No camera tagged as GUICamera, using main cam");
            }

            guiCam = Camera.main;
        }

        Rect screenRect = guiCam.pixelRect;

        this.screenRect = screenRect;
    }
}
