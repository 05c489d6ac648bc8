using UnityEngine;
using QuateVia;
using QuateVia.game;
using QuateVia.avatar;
using QuateVia.levels;
using QuateVia.ingame;

[DisallowMultipleComponent]
public abstract class GameModule : MonoBehaviour, IAvatarScaler
{
    public delegate void ForwardAction();

    [Header("GameModule")]
    public GameObject exitButton;
    public GameObject forwardButton;
    public abstract bool ExitModule();

    public virtual bool CanAutoPause {
        get { return true; }
    }

	public bool mustHaveCurrentPlayer = true;
	
	// Camera setup mainly for circleloskula
  	public void InitializeOrtographicCamera() 
    {
        transform.position = new Vector3(0,0,0);
        
        Camera mainCamera = Camera.main;
        
        mainCamera.orthographic = true;
        // Size 1 makes the visible height span -1 to 1 world units, matching GetLogicalCoordinate.
        mainCamera.orthographicSize = 1;

        // Prevent background color of game data larva from raising
        // above objects. It is perhaps better to change the larva
        // (and take it out of regression tests) but fixing it this
        // way is safer.
        if (mainCamera.farClipPlane < 20)
            mainCamera.farClipPlane = 20;

        // The camera sits at z -10, so objects at z 0 fall inside the far plane of 20.
        mainCamera.transform.position = new Vector3(0f,0f,-10f);
        // An all-zero quaternion is not normalized; Unity treats it as no rotation here.
        mainCamera.transform.rotation = new Quaternion(0,0,0,0);
    }

    public float GetLogicalCoordinateX(int pixelX) 
    {
        // Maps pixels to -1..1. Example: width 800, x 200 gives 200/800*2-1 = -0.5.
        return ((float)pixelX/Screen.width * 2.0f) - 1.0f;
    }
    
    public float GetLogicalCoordinateY(int pixelY) 
    {
        return ((float)pixelY/Screen.height * 2.0f) - 1.0f;
    }
	
	public void RemoveObjectsWithTag(GameObjectType layer)
	{
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(layer.tag);

		foreach (GameObject g in gameObjects)
        {
			// Destroy is deferred to the end of the frame, so the objects still exist during the
			// rest of this frame.
			Destroy(g);
        }
	}

	public void DisableObjectsWithTag(GameObjectType layer)
	{
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(layer.tag);

		foreach (GameObject g in gameObjects)
        {
			g.SetActive(false);
        }
	}

    /// <summary>
    /// Standard exit button goes back to trial select scene.
	/// This instances a prefab. for creating exit button in level prefab, just add it in level inspector.
    /// </summary>
    protected GameObject CreateExitButton()
    {
        if(exitButton != null)
        {
            Debug.LogError("Trying to create two exit buttons.");
            return null;
        }

        // Throws if the prefab is missing, because Instantiate gets a null.
        GameObject prefab = Resources.Load("Prefabs/ExitButton") as GameObject;
        exitButton = Instantiate(prefab);
        
        return exitButton;
    }

    /// <summary>
    /// Standard forward button goes to next sound on list, stays in the current level.
    /// </summary>
    protected GameObject CreateForwardButton(ForwardAction action)
    {
        // Reuses an existing button, but every call adds another listener, so repeated calls
        // invoke several actions per click.
        if (forwardButton == null)
        {
            forwardButton = Instantiate(Resources.Load("Prefabs/ForwardButton")) as GameObject;
        }

        forwardButton.AddEventListener<MouseClickedEvent>((e) => action());

        return forwardButton;
    }

    public string GetModuleName() {
        return GetType().Name;
    }

    public virtual bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart) {
        return true;
    }

    public virtual void OnAvatarScaleFinished() {
    }

    /// <summary>
    /// Disables all task buttons (trial buttons). Called when game is paused/level changes
    /// </summary>
    public static void DisableGUIButtons()
    {
        // Try finding dedicated UI camera...
        Camera guiCamera = Game.GetGUICamera();
        // Deactivating the GUI camera also hides every button parented under it.
        if (guiCamera != null)
        {
            // Disable it, along with all children.
            guiCamera.gameObject.SetActive(false);
        }
        else
        {
            // Fallback to old method... this should not get used anymore.
            // Buttons should be children of special camera called "GUICamera".

            // Find all trial buttons and disable them
            GameObject[] buttons = GameObject.FindGameObjectsWithTag("GraphoButton");
            foreach (GameObject button in buttons)
                button.SetActive(false);
        }
    }

    public virtual void ProcessModuleCheat() {
    }

    internal virtual void SetTestRobotActive(bool testRobotActive) {
        Debug.Log(string.Format("Test Robot <color={0}>{1}</color>", testRobotActive ? "green" : "red", testRobotActive));
		// Only finds active Robot components; inactive ones keep their enabled state.
		Robot[] robots = FindObjectsOfType<Robot>();
        foreach (Robot rt in robots) {
            rt.enabled = testRobotActive;
        }
    }

    public static GameModule FindModule()
    {

        return FindModule<GameModule>();
    }

    public static T FindModule<T>() where T:GameModule {

        GameObject controller = GameObject.FindGameObjectWithTag("GameController");
        if (controller != null) {
            // Returns null if the controller has no module of type T.
            return controller.GetComponent<T>();
        }

        return null;
    }
}
