/*
 * Tweens the main camera in for a fireworks moment and back out again, restoring what it saved.
 * ZoomIn records the current camera, map camera and fog state into fields before starting its
 * tweens, and ZoomOut tweens back to those stored values, so ZoomIn has to run first on the same
 * instance. Off the adventure map it moves, tilts and re-fields the camera; on the map it raises
 * the MapCamera target offset and darkens background and fog. Tween ids go into a shared five-slot
 * array that OnDestroy uses to stop tweens.
 */
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.avatar;
using Prime31.GoKitLite;
using UnityEngine;

public class FireworksCameraZoom : MonoBehaviour
{
    /// <summary>
    /// Picks the branch both ZoomIn and ZoomOut take; it must hold the same value across the pair,
    /// since each branch saves and restores only its own fields.
    /// </summary>
    public bool IsAdventureMap { get; set; }

    private Camera cam;

    /// <summary>
    /// Camera state captured by ZoomIn on the non-map path and tweened back to by ZoomOut.
    /// </summary>
    private float fov;
    private float nearClip;
    private Vector3 position;
    private Quaternion rotation;
    private GameObject playerAvatar;

    /// <summary>
    /// Map camera values saved by ZoomIn; ZoomOut tweens the offset back but writes orbitDistance
    /// straight back without tweening.
    /// </summary>
    private Vector3 targetOffset;
    private float orbitDistance;

    /// <summary>
    /// Background and fog values saved by ZoomIn on the map path, so ZoomOut can tween back to them
    /// and set them exactly when the fog colour tween completes.
    /// </summary>
    private Color bgColor;
    private Color fogColor;
    private float fogStart;
    private float fogEnd;

    private void Awake()
    {
        cam = Camera.main;
        // Looked up once; if no avatar is active, ZoomIn aims at the world origin instead.
        playerAvatar = PlayerAvatar.FindActivePlayerAvatar();

    }

    /// <summary>
    /// One id slot per tween: ZoomIn and ZoomOut overwrite the same slots, 0 to 2 on the camera
    /// path and 0 to 4 on the map path. Zero marks a slot that was never filled, and OnDestroy
    /// skips it.
    /// </summary>
    private int[] tweens = new int[5];

    private void OnDestroy()
    {
        // Tweens are stopped only while a GoKitLite instance exists.
        if (GoKitLite.HasInstance)
        {
            foreach (var tween in tweens)
            {
                if (tween != 0) GoKitLite.instance.stopTween(tween);
            }
        }
    }

    [ContextMenu("ZoomIn")]
    public void ZoomIn(float zoomTime = 1f)
    {

        if (!IsAdventureMap)
        {
            // Saved before anything changes so ZoomOut has a state to return to.
            fov = cam.fieldOfView;
            nearClip = cam.nearClipPlane;
            position = cam.transform.position;
            rotation = cam.transform.rotation;

            Vector3 avPosition = Vector3.zero;
            if (playerAvatar != null)
            {
                avPosition = playerAvatar.transform.position;
            }
            
            // Keeps the camera 7 units in front of the avatar on z and never closer to the origin
            // than z = -8, e.g. avatar z = 3 gives min(-4, -8) = -8, while avatar z = -5 gives
            // -12.
            var z = Mathf.Min(avPosition.z-7f, -8f);

            var camPos = new Vector3(avPosition.x, 4f, z);
            // Euler angles in degrees, the same form ZoomOut passes via rotation.eulerAngles.
            var camRot = new Vector3(.7f, 0, 0);
            
            // Set at once, not tweened; ZoomOut restores it only when its position tween
            // completes.
            cam.nearClipPlane = 1f;

            tweens[0] = GoKitLite.instance.positionTo(cam.transform, zoomTime, camPos)
                .setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut)
                .getId();

            tweens[1] = GoKitLite.instance.rotationTo(cam.transform, zoomTime, camRot, false)
                .setEaseFunction(GoKitLiteEasing.Back.EaseIn)
                .getId();

            // Tweens to a fixed 60 rather than relative to the saved field of view.
            var tweenable = new FloatTweenProperty(cam, "fieldOfView", 60f, false);
            tweens[2] = GoKitLite.instance.propertyTween(tweenable, zoomTime)
                .setEaseFunction(GoKitLiteEasing.Exponential.EaseIn)
                .getId();
        }
        else
        {
            var mapCam = cam.GetComponent<MapCamera>();
            if (mapCam != null)
            {
                targetOffset = mapCam.TargetOffset;
                orbitDistance = mapCam.orbitDistance;

                // Raises the map camera's target offset by 9 units on y over zoomTime.
                var tweenable = new Vector3TweenProperty(mapCam, "TargetOffset", targetOffset + new Vector3(0f, 9, 0),
                    false);
                tweens[0] = GoKitLite.instance.propertyTween(tweenable, zoomTime)
                    .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut)
                    .getId();
            }
            
            fogColor = RenderSettings.fogColor;

            bgColor = cam.backgroundColor;
            // Multiplying a Color by 0.25 scales all four channels, alpha included, e.g. (0.8,
            // 0.4, 0.2, 1) becomes (0.2, 0.1, 0.05, 0.25).
            var tweenableColor = new ColorTweenProperty(cam, "backgroundColor", bgColor * 0.25f, false);
            tweens[1] = GoKitLite.instance.propertyTween(tweenableColor, zoomTime).getId();

            tweenableColor = new ColorTweenProperty(typeof(RenderSettings), "fogColor", fogColor * 0.25f, false);
            tweens[2] = GoKitLite.instance.propertyTween(tweenableColor, zoomTime).getId();

            // Start and end fog distances both shrink to 75%, e.g. 40 to 100 becomes 30 to 75,
            // pulling the fog closer.
            fogStart = RenderSettings.fogStartDistance;
            var tweenableFloat =
                new FloatTweenProperty(typeof(RenderSettings), "fogStartDistance", fogStart * 0.75f, false);
            tweens[3] = GoKitLite.instance.propertyTween(tweenableFloat, zoomTime).getId();

            fogEnd = RenderSettings.fogEndDistance;
            tweenableFloat = new FloatTweenProperty(typeof(RenderSettings), "fogEndDistance", fogEnd * 0.75f, false);
            tweens[4] = GoKitLite.instance.propertyTween(tweenableFloat, zoomTime).getId();
            
        }
    }

    [ContextMenu("ZoomOut")]
    public void ZoomOut(float zoomTime = 1f, DefaultDelegate closeListener = null)
    {
        if (!IsAdventureMap)
        {
            var tweenable = new FloatTweenProperty(cam, "fieldOfView", fov, false);

            // The handle is kept so the completion handler can be attached after the other tweens
            // are started.
            var tween = GoKitLite.instance.positionTo(cam.transform, zoomTime, position)
                .setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut);
            tweens[0] = tween.getId();

            // Back.EaseOut here mirrors the Back.EaseIn used when zooming in.
            tweens[1] = GoKitLite.instance.rotationTo(cam.transform, zoomTime, rotation.eulerAngles, false)
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut)
                .getId();

            tweens[2] = GoKitLite.instance.propertyTween(tweenable, zoomTime)
                .setEaseFunction(GoKitLiteEasing.Exponential.EaseOut)
                .getId();

            // Only the position tween restores the near clip and fires closeListener; the rotation
            // and field-of-view tweens share the same duration.
            tween.setCompletionHandler(trans =>
            {
                cam.nearClipPlane = nearClip;
                if (closeListener != null) closeListener.Invoke();
            });
        }
        else
        {
            var mapCam = cam.GetComponent<MapCamera>();
            if (mapCam != null)
            {
                var tweenable = new Vector3TweenProperty(mapCam, "TargetOffset", targetOffset, false);
                var tween = GoKitLite.instance.propertyTween(tweenable, zoomTime)
                    .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
                tweens[0] = tween.getId();
                // On completion the offset is set exactly to the saved value and closeListener
                // fires; without a MapCamera this branch never calls closeListener.
                tween.setCompletionHandler(tr =>
                {
                    mapCam.TargetOffset = targetOffset;
                    if (closeListener != null) closeListener.Invoke();
                });

                // Restored at once rather than tweened.
                mapCam.orbitDistance = orbitDistance;
            }

            var tweenableColor = new ColorTweenProperty(cam, "backgroundColor", bgColor, false);
            tweens[1] = GoKitLite.instance.propertyTween(tweenableColor, zoomTime).getId();

            tweenableColor = new ColorTweenProperty(typeof(RenderSettings), "fogColor", fogColor, false);
            var tween2 = GoKitLite.instance.propertyTween(tweenableColor, zoomTime);
            tweens[2] = tween2.getId();
            
            var tweenableFloat = new FloatTweenProperty(typeof(RenderSettings), "fogStartDistance", fogStart, false);
            tweens[3] = GoKitLite.instance.propertyTween(tweenableFloat, zoomTime).getId();

            tweenableFloat = new FloatTweenProperty(typeof(RenderSettings), "fogEndDistance", fogEnd, false);
            tweens[4] = GoKitLite.instance.propertyTween(tweenableFloat, zoomTime).getId();
            
            // The fog colour tween's handler snaps fog and background to their saved values when
            // it ends.
            tween2.setCompletionHandler( tr =>
            {
                RenderSettings.fogColor = fogColor;
                RenderSettings.fogStartDistance = fogStart;
                RenderSettings.fogEndDistance = fogEnd;
                cam.backgroundColor = bgColor;
            });
        }
    }
}
