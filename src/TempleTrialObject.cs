/*
 * A clickable trial object that shows a sprite symbol twice, once on a flat renderer and once on a
 * billboard turned to match a given camera transform, and sits on a TempleTile. SetSymbol must run
 * before the other calls, because it stores the game that the smoke effect reads and it sizes the
 * sprites and the collider. The Correct and Wrong outcomes fire animator triggers and stop the
 * billboard from turning toward the camera. Wrong also starts a rotation tween. ResetTrialObject
 * hides the object, clears its symbol, tile, tween and click listeners, and returns it to its
 * first state.
 */
using System;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class TempleTrialObject : TrialObject {

    [SerializeField] SpriteRenderer symbolRenderer;
    [SerializeField] Transform symbolBillboard;
    [SerializeField] SpriteRenderer symbolBillboardRenderer;

    [SerializeField] private float symbolSizeUnits = 1f;
    [SerializeField] private float billboardSize = 1f;


    static readonly int ANIM_CORRECT = Animator.StringToHash("Correct");
    static readonly int ANIM_WRONG = Animator.StringToHash("Wrong");
    static readonly int ANIM_RESET = Animator.StringToHash("Reset");
    public static readonly int ANIM_FADE = Animator.StringToHash("Fade");

    [SerializeField] Color activatedColor = Color.white;
    [SerializeField] Color deactivatedColor = Color.white;

    public Color BillboardColor
    {
        get
        {
            return symbolBillboardRenderer.color;
        }
        set
        {
            symbolBillboardRenderer.color = value;
        }
    }

    /// <summary>
    /// The prefab's collider radius is read once in Awake, so each SetSymbol rescales from this
    /// value rather than from an earlier rescale.
    /// </summary>
    float colliderSize;

    Animator animator;

    public TempleTile Tile
    {
        get
        {
            return tile;
        }

        set
        {
            // A null tile only clears the link and leaves the position where it was.
            tile = value;
            if( tile != null)
                transform.position = tile.OriginalPos;
        }
    }

    /// <summary>
    /// The child objects are active only while both ShowSymbol and IsVisible are true. The getter
    /// reports the renderer's enabled flag, which holds the last value that was set.
    /// </summary>
    public bool ShowSymbol { get { return symbolRenderer.enabled; } set { symbolRenderer.gameObject.SetActive(value && IsVisible); symbolBillboard.gameObject.SetActive(value && IsVisible); symbolRenderer.enabled = value; } }
    bool isVisible = true;
    public bool IsVisible { get { return isVisible; } set { isVisible = value; symbolRenderer.gameObject.SetActive(value && ShowSymbol); symbolBillboardRenderer.gameObject.SetActive(value && ShowSymbol); } }

    public void AddClickHandler(GameEventListener<MouseClickedEvent> listener) { symbolBillboard.gameObject.AddEventListener<MouseClickedEvent>(listener); }
    public void RemoveClickHandlers() { symbolBillboard.gameObject.RemoveEventListeners<MouseClickedEvent>(); }


    private bool needToFaceCamera;

    private int rotationTweenID;



    private TempleGame game;
    private TempleTile tile;

    protected override void Awake()
    {
        base.Awake();

        colliderSize = symbolBillboard.GetComponent<SphereCollider>().radius;
        animator = GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        StopRotationAnim();
    }

    public void SetSymbol(Sprite symbol, TempleGame game)
    {
        this.game = game;

        symbolRenderer.sprite = symbol;
        symbolBillboardRenderer.sprite = symbol;

        // A sprite 2 by 0.5 units with symbolSizeUnits 1 gives a scale of 0.5, so its longer side
        // fits the set size. A null sprite keeps a scale of 1.
        float scale = symbol != null ? symbolSizeUnits / Mathf.Max(symbol.bounds.size.x, symbol.bounds.size.y) : 1f;


        symbolRenderer.transform.localScale = new Vector3(scale,scale,scale);

        symbolBillboard.localScale = new Vector3(scale*billboardSize,scale*billboardSize,scale*billboardSize);

        SphereCollider collider = symbolBillboard.GetComponent<SphereCollider>();
        // Multiplying by 1/scale cancels the sprite-dependent part of the billboard's scale. With
        // billboardSize 1 and a scale of 0.5, the radius doubles to offset the halved transform,
        // so the hit area keeps the prefab's size relative to its parent.
        collider.radius = colliderSize * ((1F / scale) * billboardSize);

        // The field is set directly so the ShowSymbol setter then activates both symbol objects.
        isVisible = true;
        ShowSymbol = true;
        needToFaceCamera = true;

    }

    public void UpdateBillboard(Transform target)
    {
        if (needToFaceCamera) {
            symbolBillboard.forward = target.forward;
        }
    }

    public void CorrectAnim()
    {
        animator.SetTrigger(ANIM_CORRECT);
        needToFaceCamera = false;
    }

    public void WrongAnim()
    {
        animator.SetTrigger(ANIM_WRONG);
        needToFaceCamera = false;
        // The tween ID is kept so StopRotationAnim can cancel the tween on reset or destroy.
        rotationTweenID = GoKitLite.instance.localRotationTo(symbolBillboard, 1.25f, new Vector3(0, 0, 270), true)
                            .setEaseFunction(GoKitLiteEasing.Back.EaseInOut)
                            .setDelay(.25f).getId();
    }

    void SpawnWrongParticles()
    {
        // This relies on the game stored by SetSymbol.
        GameObject smoke = Instantiate(game.smokePuffPrefab, symbolBillboard.position, game.smokePuffPrefab.transform.rotation);



        ParticleSystem ps = smoke.GetComponent<ParticleSystem>();
        var main = ps.main;
        // Turning off looping makes the puff play once before it is destroyed after 1.5 seconds.
        main.loop = false;

        Destroy(smoke, 1.5f);

        SoundEngine.Instance.Play(game.smokePuffSound, 1f, Random.Range(0.9f,1.1f));
    }


    void StopRotationAnim()
    {
        // An ID of 0 means no tween is running. The HasInstance check means a tween is stopped
        // only while the tween singleton still exists.
        if (rotationTweenID > 0 && GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(rotationTweenID, false);
            rotationTweenID = 0;
        }
    }


    protected override void Activate()
    {
        gameObject.SetActive(true);
        
        symbolBillboard.gameObject.SetClickable(true);
        symbolBillboard.GetComponent<HoverPulse>().enabled = true;
        BillboardColor = activatedColor;
        ShowSymbol = true;
    }

    protected override void Deactivate()
    {
        symbolBillboard.gameObject.SetClickable(false);
        ShowSymbol = false;
    }

    /// <summary>
    /// The symbol stays shown but cannot be clicked and takes the deactivated colour, whereas
    /// Deactivate hides it.
    /// </summary>
    protected override void Disable()
    {
        symbolBillboard.gameObject.SetClickable(false);
        symbolBillboard.GetComponent<HoverPulse>().enabled = false;
        BillboardColor = deactivatedColor;
    }

    public override void ResetTrialObject()
    {
        animator.enabled = true;
        
            // The Reset trigger is sent only to an animator that is already initialized.
            if (animator.isInitialized)
            {
                animator.SetTrigger(ANIM_RESET);
            }

        base.ResetTrialObject();
        gameObject.SetActive(false);
        symbolRenderer.sprite = null;
        symbolBillboardRenderer.sprite = null;
        ShowSymbol = false;
        Tile = null;
        needToFaceCamera = true;
        
        StopRotationAnim();
        symbolBillboardRenderer.gameObject.RemoveEventListeners<MouseClickedEvent>();
    }
}
