/*
 * Shows a UI panel that pops in from almost nothing with an elastic ease, plays an optional sound,
 * then shrinks away and finally destroys its parent object. If an object named "AvatarButton"
 * exists, the panel also flies toward it while shrinking. Start sets up the canvas and camera and
 * begins the effect. The first tween's completion handler runs Completed, which starts the exit
 * tweens. The tween ids are stored so OnDestroy can stop whichever tweens are still running.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.GoKitLite;

[SelectionBaseAttribute]
public class ColorUnlockEffectUGUI : MonoBehaviour
{
    public Image[] coloredImages;
    public AudioClip unlockSound;
    
    private Color color = Color.white;
    private int tweenId1;
    private int tweenId2;
    
    private Vector3 zeroScale;
    private Camera guiCamera;
    private Canvas canvas;
    private RectTransform panel;
    
    
    /// <summary>
    /// Setting this recolors every image in coloredImages to the same value.
    /// </summary>
    public Color Color
    {
        get { return this.color; }
        set
        {
            this.color = value;

            for (int i = 0; i < coloredImages.Length; i++)
            {
                coloredImages[i].color = this.color;
            }
        }
    }
    
    void Start()
    {
        this.canvas = GetComponent<Canvas>();

        // Assumes the first child is the panel; the cast throws if that child is not a
        // RectTransform.
        this.panel = (RectTransform)this.transform.GetChild(0);

        this.guiCamera = QuateVia.Game.GetGUICamera();
        if(this.guiCamera != null)
        {
            canvas.worldCamera = this.guiCamera;
        }
        else
        {
            this.canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        // The start and end scale is 0.001 of the panel's own scale, e.g. (1,1,1) becomes
        // (0.001,0.001,0.001).
        this.zeroScale = this.panel.transform.localScale * 0.001f;

        this.StartEffect();
    }

    void OnDestroy()
    {
        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(this.tweenId1, false);
            GoKitLite.instance.stopTween(this.tweenId2, false);
        }
    }

    void StartEffect()
    {
        if (unlockSound)
        {
            QuateVia.sound.SoundEngine.Instance.Play(unlockSound, 1f, 1f);
        }

        var scaleTween = GoKitLite.instance.scaleFrom(this.panel, 0.75f, this.zeroScale, false);
        scaleTween.setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);

        tweenId1 = scaleTween.getId();

        scaleTween.setCompletionHandler(delegate(Transform trans)
        {
            this.Completed();
        } );    // end setCompletionHandler
    }

    void Completed()
    {
        GameObject avatarButton = GameObject.Find("AvatarButton");
        if (avatarButton)
        {
            var toPos = avatarButton.transform.position;
            // Keeps the panel's own depth, so the move only changes x and y.
            toPos.z = this.panel.position.z;

            var tween = GoKitLite.instance.positionTo(this.panel, 0.5f, toPos, false);
            tween.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            tweenId1 = tween.getId();
        }
        
        
        var tween2 = GoKitLite.instance.scaleTo(this.panel, 0.46f, this.zeroScale, false);
        tween2.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
        tweenId2 = tween2.getId();

        tween2.setCompletionHandler(delegate (Transform trans)
        {
            // Destroys the parent, so this component must sit under a parent object.
            Destroy(transform.parent.gameObject);
        });    // end setCompletionHandler
    }
}
