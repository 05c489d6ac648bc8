/*
 * Builds and runs the credits screen. Awake spreads the developer avatars evenly across a
 * horizontal range in shuffled order, then creates one text element for each blank-line-separated
 * block of the credits text. Start places the container at the bottom edge of the screen once
 * layout has been rebuilt, and Update scrolls it upward. When the scroll passes the content
 * height, ExitModule returns to the player selector or to the stored previous module.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.player;
using QuateVia.ui;
using TMPro;
using QuateVia.playerselector;

public class Credits : GameModule {
	public TextAsset defaultCreditsFile;
	private TextAsset creditsFile { get; set; }
	
	/// <summary>
	/// Static, so the value set before this module loads is shared by every instance; it defaults
	/// to START_SCREEN.
	/// </summary>
	public static SceneName PreviousModuleType {
		get {
			return previousModuleType;
		}
		set {
			previousModuleType = value;
		}
	}
	
	[SerializeField] GameObject textPrefab;
	
	[SerializeField] RectTransform creditsContainer;

	public GameObject developers;
	
	public GameObject player;
	
	public float developersAreaMin;
	
	public float developersAreaMax;
	
	float speed = 0.2f;
	
	float contentHeight;
	
	public float overallSpeedFactor = 1f;

	/// <summary>
	/// Always returns false and leaves scaleMul unchanged.
	/// </summary>
	public override bool OnAvatarScale(ref Vector3 scaleMul, QuateVia.avatar.AvatarBodyPart bodyPart)
	{
		return false;
	}
	

	void Awake() {
        //generate avatar positions
        
        int numDevs = developers.transform.childCount; //gets overwritten when removing player below
        if(PlayerHandler.CurrentPlayer == null)
        {
	        player.SetActive(false);
	        numDevs--;
        }
        
        // The avatars fill the range end to end, so n avatars have n-1 gaps; with min -4, max 4
        // and 5 avatars the gap is 2, giving slots -4, -2, 0, 2, 4.
        float devDistance = (developersAreaMax - developersAreaMin) / (numDevs - 1);
        
        //generate a list of numbers to shuffle avatar positions
        int[] avatarActivePos = new int[numDevs];
        for (int i = 0; i < numDevs; i++) {
	        avatarActivePos[i] = i;
        }
        avatarActivePos.Shuffle();
        
        int avatarNum = 0;
        for (int i = 0; i<developers.transform.childCount; i++)
        {
	        // Only active children take a slot, and avatarNum indexes the shuffled array, so the
	        // number of active children is expected to equal numDevs.
	        if(developers.transform.GetChild(i).gameObject.activeInHierarchy)
	        {
		        developers.transform.GetChild(i).transform.localPosition = new Vector3(developersAreaMin +  avatarActivePos[avatarNum] * devDistance, 0, 0);
				avatarNum++;        
	        }	        
        }
        
        //Finish generating avatar positions
        
        creditsFile = Resources.Load("credits") as TextAsset;
        if (creditsFile == null) {
	        creditsFile = defaultCreditsFile;
        }
        // Each block separated by a blank line becomes one text object, so "A\n\nB" yields two;
        // RemoveEmptyEntries drops empty blocks from runs of extra newlines.
        string[] lines = creditsFile.text.Split(new string[] {"\n\n"}, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string line in lines) {
	        GameObject text = Instantiate(textPrefab, creditsContainer);
	        text.GetComponent<TMP_Text>().text = PrepareText(line);
        }
    }
    
    private static string PrepareText(string line) {
	    return line.Replace("GraphoGame", "RenviLor").Replace("<color=red>", "<color=orange>");
    }

    void Start() {
	    Camera cam = QuateVia.Game.GetGUICamera();
	    RectTransform canvasTrans = creditsContainer.parent as RectTransform;
	    UnityEngine.Vector2 localPos;
	    // Converts the screen's bottom-left corner into canvas-local coordinates, so the container
	    // starts at the bottom of the visible area.
	    RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasTrans, UnityEngine.Vector2.zero, cam, out localPos);
	    creditsContainer.localPosition = new UnityEngine.Vector3(0, localPos.y, 0);
	    
	    // Forces layout now so sizeDelta includes the text objects added in Awake; without it the
	    // height could still be stale this frame.
	    LayoutRebuilder.ForceRebuildLayoutImmediate(creditsContainer);
	    
	    // The scroll stops once the container has risen by its own height from its start, e.g.
	    // height 2000 and start -540 give 2540.
	    contentHeight = creditsContainer.sizeDelta.y - localPos.y;
	    
    }

    void Update() {
	    Vector3 pos = creditsContainer.position;
	    pos.y += speed * Time.deltaTime * overallSpeedFactor;
	    creditsContainer.position = pos;
	    // Disabling the component stops Update, so ExitModule runs only once.
	    if (creditsContainer.localPosition.y >= contentHeight) {
		    ExitModule();
		    enabled = false;
	    }
    }
    static private SceneName previousModuleType = SceneName.START_SCREEN; 
    public override bool ExitModule() {
	    if (PreviousModuleType == SceneName.START_SCREEN) {
			PlayerSelector.StartPlayerSelector();
		} else {
			QuateVia.Game.Instance.ActivateModule(PreviousModuleType);
		}	    
	    
	    return true;
    }
}
