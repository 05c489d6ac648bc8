/*
 * Fades and shrinks a sprite flare according to how directly its transform faces the camera. Awake
 * caches the starting color and scale and hides the sprite, Start picks a camera, and LateUpdate
 * rebuilds alpha and size every frame from the cached values.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class FlareSprite : MonoBehaviour
{
    private SpriteRenderer flareSprite;
    private Transform _transform, mainCamTr;

    private Color flareColor;
    private Vector3 scale;


    void Awake()
    {
        this._transform = base.transform;
        this.flareSprite = base.GetComponent<SpriteRenderer>();
        this.flareSprite.enabled = false;
        this.flareColor = this.flareSprite.color;
        this.scale = this._transform.localScale;
    }

    void Start()
    {
        var mainCam = Camera.main;
        if (mainCam == null && Camera.allCamerasCount > 0)
            mainCam = Camera.allCameras[0];

        // With no camera the component disables itself, so LateUpdate never reads a null
        // mainCamTr.
        if (mainCam == null)
            this.enabled = false;
        else 
            this.mainCamTr = mainCam.transform;
    }

    void LateUpdate()
    {
        // f is 1 when this forward points straight against the camera's forward and 0 at ninety
        // degrees or beyond. Squaring sharpens the falloff, so a dot of -0.5 gives 0.25.
        var f = Mathf.Clamp01(-Vector3.Dot(this._transform.forward, this.mainCamTr.forward));
        f *= f;
        if (f < 0.001f)
        {
            this.flareSprite.enabled = false;
            return;
        }

        this.flareSprite.enabled = true;
        this.flareSprite.color = new Color(this.flareColor.r, this.flareColor.g, this.flareColor.b, this.flareColor.a * f);
        // Only the cached x scale is used, so the flare stays uniformly scaled.
        var s = this.scale.x * f;
        this._transform.localScale = new Vector3(s, s, s);
    }
}
