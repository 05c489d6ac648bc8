/*
 * Provides extension and static helpers for Unity GameObjects, grouped around transform access,
 * world-space bounds, click and event wiring, data attachment, hierarchy searches and visibility
 * tests. The position, width and angle helpers convert between local transform values and a
 * logical space in which x is divided by the main camera's aspect and y is negated, so Camera.main
 * must exist whenever they run. Bounds from GetBounds feed the logical width and height. Event and
 * clickability calls pass through to the EventDispatcher component or static API, and several
 * helpers add their backing component (resolution listener, data script, pulse animation) on first
 * use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//Convenient and clean extensions to handle all transform related stuffs using the ObjectLayer class.
//Use only when it is 100% understood that only the Unity Object should be changed and none of the
//backing logic or memory should change - it can lead to inconsistency errors!!
public static class GameObjectExtensions
{
    /// <summary>
    /// When true, IsVisibleToPlayer returns true at once for every object; being static, the flag
    /// is shared by every caller until it is reset.
    /// </summary>
    public static bool alwaysVisibleToPlayer;

    /// <summary>
    /// Set a new sprite to the gameObject.
    /// </summary>
    public static void SetSprite(this GameObject gameObject, Sprite sprite)
    {
        // Only an existing SpriteRenderer is used; none is added, so a missing renderer leaves the
        // object unchanged apart from the warning.
        SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogWarning("No SpriteRenderer in GameObject, cannot add sprite");
            return;
        }
        spriteRenderer.sprite = sprite;
    }
    
    //All these methods assume logical co-ordinates of screen are x -> (0 to 1), y -> (0 to 1)

    public static float GetAngle(this GameObject gameObject)
    {
        // Converts the z Euler angle from degrees to radians, e.g. 90 degrees gives 90 / 180 * PI
        // = PI / 2.
        return gameObject.transform.localEulerAngles.z / 180 * Mathf.PI;
    }

    public static void SetAngle(this GameObject gameObject, float angleRadians)
    {
        Vector3 rotation = gameObject.transform.localEulerAngles;
        // Only z is replaced, so x and y rotation survive; PI / 2 radians is stored as 90 degrees.
        rotation.z = angleRadians * 180 / Mathf.PI;
        gameObject.transform.localEulerAngles = rotation;
    }

    /// <summary>
    /// Transform scale components cannot be set in place, so each setter copies the vector, edits
    /// it and writes it back.
    /// </summary>
    public static void SetScaleX(this GameObject gameObject, float scale)
    {
        Vector3 scaleVector = gameObject.transform.localScale;
        scaleVector.x = scale;
        gameObject.transform.localScale = scaleVector;
    }

    public static void SetScaleY(this GameObject gameObject, float scale)
    {
        Vector3 scaleVector = gameObject.transform.localScale;
        scaleVector.y = scale;
        gameObject.transform.localScale = scaleVector;
    }


    public static void SetScale(this GameObject gameObject, float scale)
    {
        Vector3 scaleVector = gameObject.transform.localScale;
        // Sets x, y and z alike, so any earlier per-axis scale is lost.
        scaleVector.Set(scale, scale, scale);
        gameObject.transform.localScale = scaleVector;
    }

    public static float GetScaleX(this GameObject gameObject)
    {
        return gameObject.transform.localScale.x;
    }

    public static float GetScaleY(this GameObject gameObject)
    {
        return gameObject.transform.localScale.y;
    }

    public static float GetLogicalPositionX(this GameObject gameObject)
    {
        // Inverse of the x step in SetLogicalPosition; if the aspect changed after the set, this
        // result differs from the x that was passed in.
        return gameObject.transform.localPosition.x / Camera.main.aspect;
    }

    public static float GetLogicalPositionY(this GameObject gameObject)
    {
        // World up is logical down, so y is only negated and never scaled.
        return -gameObject.transform.localPosition.y;
    }

    public static void SetLogicalPosition(this GameObject gameObject, float x, float y)
    {
        // The listener is added lazily and keeps the unscaled x, which stays valid even after the
        // aspect changes.
        GameObjectResolutionChangeListener listener = gameObject.GetComponent<GameObjectResolutionChangeListener>();
        if (listener == null)
        {
            listener = gameObject.AddComponent<GameObjectResolutionChangeListener>();   
        }
        listener.realX = x;
        // Example with aspect 1.5: logical (0.5, 0.25) becomes local (0.75, -0.25) and keeps the
        // current z.
        x *= Camera.main.aspect;
        gameObject.transform.localPosition = new Vector3(x, -y, gameObject.transform.localPosition.z);
    }

    public static void SetLogicalPositionX(this GameObject gameObject, float x)
    {
        // Goes through SetLogicalPosition so that the listener's stored x is refreshed too.
        gameObject.SetLogicalPosition(x, gameObject.GetLogicalPositionY());
    }

    public static void SetLogicalPositionY(this GameObject gameObject, float y)
    {
        gameObject.SetLogicalPosition(gameObject.GetLogicalPositionX(), y);
    }

    /// <summary>
    /// Walks the hierarchy depth first; an object whose activeSelf is false is skipped along with
    /// its whole subtree.
    /// </summary>
    private static void AddChildrenToBounds(Transform child, ref Bounds totalBounds, bool ignoreParticles = false)
    {
        int childCount = child.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform childTransform = child.GetChild(i);
            if (childTransform.gameObject.activeSelf) {
                Renderer childRenderer = childTransform.GetComponent<Renderer>();
                if (childRenderer)
                {
                    // Particle renderers are left out only when asked; their own children are
                    // still visited below.
                    if (!ignoreParticles || !(childRenderer is ParticleSystemRenderer))
                    {
                        // Adding both corners of the child's box grows the total to cover it
                        // without shrinking what is already there.
                        totalBounds.Encapsulate(childRenderer.bounds.min);
                        totalBounds.Encapsulate(childRenderer.bounds.max);
                    }
                }
                AddChildrenToBounds(childTransform, ref totalBounds, ignoreParticles);
            }
        }
    }

    public static Bounds GetBounds(this GameObject gameObject, bool recursive = true, bool ignoreParticles = false)
    {
        // The start is a zero-size box at the pivot, so the result always contains the object's
        // world position when neither a Renderer nor a Graphic supplies bounds.
        Bounds bounds = new Bounds(gameObject.transform.position, Vector3.zero);
        Renderer renderer = gameObject.GetComponent<Renderer>();
        if (renderer)
        {
            // An ignored particle renderer leaves the zero box in place and does not fall through
            // to the Graphic branch.
            if (!ignoreParticles || !(renderer is ParticleSystemRenderer))
            {
                bounds = renderer.bounds;
            }
        }
        else
        {
            Graphic graphic = gameObject.GetComponent<Graphic>();
            if (graphic != null)
            {
                //Calculate using Graphic
                Vector3[] fourCornersArray = new Vector3[4];
                // UI elements have no Renderer, so their extent comes from the four world corners
                // of the RectTransform; taking min and max also handles rotated rects.
                graphic.rectTransform.GetWorldCorners(fourCornersArray);
                var minX = Mathf.Min(Mathf.Min(fourCornersArray[0].x, fourCornersArray[1].x), Mathf.Min(fourCornersArray[2].x, fourCornersArray[3].x));
                var minY = Mathf.Min(Mathf.Min(fourCornersArray[0].y, fourCornersArray[1].y), Mathf.Min(fourCornersArray[2].y, fourCornersArray[3].y));
                var maxX = Mathf.Max(Mathf.Max(fourCornersArray[0].x, fourCornersArray[1].x), Mathf.Max(fourCornersArray[2].x, fourCornersArray[3].x));
                var maxY = Mathf.Max(Mathf.Max(fourCornersArray[0].y, fourCornersArray[1].y), Mathf.Max(fourCornersArray[2].y, fourCornersArray[3].y));
                // The box is centred between the extremes, sits at the object's z and has zero
                // depth; corners spanning x 1 to 3 and y 0 to 2 give centre (2, 1) and size (2,
                // 2).
                bounds = new Bounds(new Vector3(minX + 0.5f * (maxX - minX), minY + 0.5f * (maxY - minY), gameObject.transform.position.z), new Vector3(maxX - minX, maxY - minY, 0));
            }
        }

        if (recursive)
        {
            AddChildrenToBounds(gameObject.transform, ref bounds, ignoreParticles);
        }
        return bounds;
    }
    public static float GetLogicalWidth(this GameObject gameObject)
    {
        Bounds bounds = gameObject.GetBounds();
        float width = bounds.size.x;
        // World width is divided by the aspect to get logical width, e.g. 3.56 world units at
        // aspect 16/9 gives 2.
        width /= Camera.main.aspect;
        return width;
    }

    public static float GetLogicalHeight(this GameObject gameObject)
    {
        Bounds bounds = gameObject.GetBounds();
        // Height is not scaled, matching the y-only negation of logical positions.
        return bounds.size.y;
    }

    /// <summary>
    /// Removes an event listener from this gameObject.
    /// </summary>
    public static void RemoveEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : QuateVia.game.BaseEvent
    {
        // These event helpers add no logic of their own; registration state lives in
        // EventDispatcher.
        EventDispatcher.RemoveEventListener<T>(gameObject, listener);
    }

    /// <summary>
    /// Adds an event listener to this gameObject.
    /// </summary>
    public static void AddEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : QuateVia.game.BaseEvent
    {
        EventDispatcher.AddEventListener<T>(gameObject, listener);
    }

    /// <summary>
    /// Removes all event listeners corresponding to the input type.
    /// </summary>
    public static void RemoveEventListeners<T>(this GameObject gameObject) where T : QuateVia.game.BaseEvent
    {
        EventDispatcher.RemoveEventListeners<T>(gameObject);
    }

    public static bool ExistsEventListener<T>(this GameObject gameObject) where T : QuateVia.game.BaseEvent
    {
        return EventDispatcher.ExistsEventListener<T>(gameObject);
    }

    /// <summary>
    /// Registers a component that SetClickable switches on and off with the clicks of this gameObject.
    /// </summary>
    public static void RegisterClickableItemComponent(this GameObject gameObject, MonoBehaviour component)
    {
        EventDispatcher.RegisterClickableItemComponent(gameObject, component);
    }

    public static void SetEventListenersEnabled(this GameObject gameObject, bool value)
    {
        // Disabling the component switches off every listener on this object at once; without a
        // dispatcher nothing happens.
        EventDispatcher eventDispatcher = gameObject.GetComponent<EventDispatcher>();
        if (eventDispatcher != null)
        {
            eventDispatcher.enabled = value;
        }
    }

    public static void RemoveEventListeners(this GameObject gameObject)
    {
        EventDispatcher eventDispatcher = gameObject.GetComponent<EventDispatcher>();
        if (eventDispatcher != null)
        {
            eventDispatcher.RemoveAll();
        }
    }

    /// <summary>
    /// Defines whether for this gameObject, if it is has event listeners for clicks, whether they will
    /// be executed or not (gameObject is still displayed on screen, but it does not forward the click events)
    /// </summary>
    public static void SetClickable(this GameObject gameObject, bool value)
    {
        EventDispatcher eventDispatcher = gameObject.GetComponent<EventDispatcher>();
        if (eventDispatcher != null)
        {
            // A dispatcher takes priority; the UI Selectable is only consulted when none is
            // attached.
            eventDispatcher.SetClickable(value);
        }
        else
        {
            UnityEngine.UI.Selectable selectable = gameObject.GetComponent<Selectable>();
            if (selectable != null)
            {
                selectable.interactable = value;
            }
        }
    }

    public static bool IsClickable(this GameObject gameObject)
    {
        EventDispatcher eventDispatcher = gameObject.GetComponent<EventDispatcher>();
        if (eventDispatcher != null)
        {
            return eventDispatcher.IsClickable();
        }
        else
        {
            UnityEngine.UI.Selectable selectable = gameObject.GetComponent<Selectable>();
            // With neither a dispatcher nor a Selectable, the object counts as not clickable.
            return selectable != null && selectable.IsInteractable();
        }
    }

    public static object GetInternalData(this GameObject gameObject, string name)
    {
        InternalDataScript internalDataScript = gameObject.GetComponent<InternalDataScript>();
        if (internalDataScript == null)
        {
            // Returns null both when no data script exists and when the stored value is null, so
            // callers cannot tell these apart.
            return null;
        }
        return internalDataScript.GetInternalData(name);
    }

    public static void SetInternalData(this GameObject gameObject, string name, object data)
    {
        InternalDataScript internalDataScript = gameObject.GetComponent<InternalDataScript>();
        if (internalDataScript == null)
        {
            // The data script is created on the first write, so reads before any write return
            // null.
            internalDataScript = gameObject.AddComponent<InternalDataScript>();
        }
        internalDataScript.SetInternalData(name, data);
    }

    public static void SetObjectLayer(this GameObject gameObject, ObjectLayer objectType)
    {
        Vector3 localPosition = gameObject.transform.localPosition;
        // Only z changes; the layer picks the depth and x and y are kept.
        localPosition.z = GameObjectExtensions.getZ(objectType);
        gameObject.transform.localPosition = localPosition;
    }

    public static float getZ(ObjectLayer objectType)
    {
        // Each enum step moves the object 0.05 along negative z, e.g. a layer with value 3 gives z
        // = -0.15.
        return -((int)objectType) * 0.05f;
    }

    public static GameObject Wrap(this GameObject target, string name = null)
    {
        GameObject wrapper = new GameObject(name != null ? name : target.name);
        // The wrapper takes the target's parent, world position, local scale and local rotation,
        // so the target keeps its place on screen after it is re-parented and reset.
        wrapper.transform.parent = target.transform.parent;
        wrapper.transform.position = target.transform.position;
        wrapper.transform.localScale = target.transform.localScale;
        wrapper.transform.localRotation = target.transform.localRotation;

        // With the target at zero local offset, unit scale and no rotation, the wrapper alone now
        // carries the transform.
        target.transform.parent = wrapper.transform;
        target.transform.localPosition = Vector3.zero;
        target.transform.localScale = Vector3.one;
        target.transform.localRotation = Quaternion.identity;


        // The wrapper copies the target's own active flag, so hiding the wrapper later hides the
        // target as well.
        wrapper.SetActive(target.activeSelf);

        return wrapper;
    }

    public static System.Collections.Generic.List<Camera> RenderingCameras(this GameObject target, bool checkOnlyLayer = false)
    {
        var cameras = new System.Collections.Generic.List<Camera>();
        // A new list is filled each call; the ref overload below only appends and never clears.
        target.RenderingCameras(ref cameras, checkOnlyLayer);
        return cameras;
    }

    public static void RenderingCameras(this GameObject target, ref System.Collections.Generic.List<Camera> cameras, bool checkOnlyLayer = false)
    {
        // Without checkOnlyLayer, only objects that have a Renderer are tested at all.
        if (checkOnlyLayer || target.GetComponent<Renderer>() != null)
        {
            Camera[] allCameras = Camera.allCameras;
            Vector3 position = target.transform.position;
            for (int i = 0; i < allCameras.Length; i++)
            {
                Camera camera = allCameras[i];
                // A camera sees the object when its culling mask has the object's layer bit, e.g.
                // layer 8 needs bit value 256.
                if ((camera.cullingMask & (1 << target.layer)) != 0)
                {
                    if (checkOnlyLayer)
                    {
                        cameras.Add(camera);
                    }
                    else if (CameraFrustumPlanes.IsInsideFrustum(camera, position))
                    {
                        cameras.Add(camera);
                    }
                }
            }
        }
    }

    public static void ChangeLayerRecursively(this GameObject playerObject, int layer)
    {
        // Sets the object and every descendant, active or not, because it walks transform children
        // directly; SetLayerRecursively does the same.
        playerObject.layer = layer;
        for (int i = 0; i < playerObject.transform.childCount; i++)
        {
            playerObject.transform.GetChild(i).gameObject.ChangeLayerRecursively(layer);
        }
    }

    public static void StopPulseAnimation(this GameObject gameObject)
    {
        // Unlike StartPulseAnimation, a null object is tolerated here.
        if (gameObject == null)
        {
            return;
        }
        Animation animation = gameObject.GetComponent<Animation>();
        if (animation != null)
        {
            // A legacy Animation with a clip named pulse takes priority; when present, the
            // PulseAnimation component is not touched.
            AnimationState animationState = animation["pulse"];
            if (animationState != null)
            {
                animation.Stop("pulse");
                return;
            }
        }

        PulseAnimation pulseAnimation = gameObject.GetComponent<PulseAnimation>();
        if (pulseAnimation != null)
        {
            // The component is only disabled, not removed, so StartPulseAnimation can re-enable
            // it.
            pulseAnimation.enabled = false;
        }
    }

    public static void StartPulseAnimation(this GameObject gameObject)
    {
        if (gameObject.GetComponent<Animation>() != null)
        {
            AnimationState animationState = gameObject.GetComponent<Animation>()["pulse"];
            if (animationState != null)
            {
                gameObject.GetComponent<Animation>().Play("pulse");
                return;
            }
        }

        PulseAnimation pulseAnimation = gameObject.GetComponent<PulseAnimation>();
        if (pulseAnimation == null)
        {
            // The first start adds the component, which is enabled when it is added.
            gameObject.AddComponent<PulseAnimation>();
        }
        else
        {
            pulseAnimation.enabled = true;
        }
    }

    public static void SetMaterial(this GameObject gameObject, Material material)
    {
        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            // Only a MeshRenderer is handled; any other renderer type leaves the object unchanged.
            meshRenderer.material = material;
        }
    }

    /// <summary>
    /// The active gameObject of the scenes whose name is name ignoring case, else the first whose
    /// name contains it ignoring case; null if none.
    /// </summary>
    public static GameObject FindApproximate(this string name)
    {
        // The default FindObjectsOfType skips inactive objects, so this overload searches only
        // active ones.
        Transform[] transforms = Object.FindObjectsOfType<Transform>();
        Transform result = FindApproximate(transforms, name, null);
        return result != null ? result.gameObject : null;
    }

    /// <summary>
    /// As FindApproximate(name), among the descendants of the transform, inactive ones too.
    /// </summary>
    public static GameObject FindApproximate(this Transform transform, string name)
    {
        // The transform's own entry from GetComponentsInChildren is passed as except, so it can
        // never match itself.
        Transform[] transforms = transform.GetComponentsInChildren<Transform>(true);
        Transform result = FindApproximate(transforms, name, transform);
        return result != null ? result.gameObject : null;
    }

    private static Transform FindApproximate(Transform[] transforms, string name, Transform except)
    {
        // An exact match anywhere wins over a substring match: with FrontDoor listed before Door,
        // searching door returns Door.
        foreach (Transform t in transforms)
        {
            if (t != except && string.Equals(t.name, name, System.StringComparison.OrdinalIgnoreCase))
            {
                return t;
            }
        }
        foreach (Transform t in transforms)
        {
            // The second pass accepts any name that contains the search text; an empty search text
            // matches the first candidate.
            if (t != except && t.name.IndexOf(name, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return t;
            }
        }
        return null;
    }

    /// <summary>
    /// The first T of the loaded scenes, on inactive objects too when includeInactive; null if none.
    /// </summary>
    public static T FindObjectOfType<T>(bool includeInactive) where T : Component
    {
        T[] found = Object.FindObjectsOfType<T>(includeInactive);
        // Which object counts as first follows the order of the array Unity returns.
        return found.Length > 0 ? found[0] : null;
    }

    /// <summary>
    /// Appends every T of the loaded scenes, on inactive objects too when includeInactive, to results.
    /// </summary>
    public static void FindObjectsOfType<T>(bool includeInactive, System.Collections.Generic.List<T> results) where T : Component
    {
        // Appends without clearing, so results can collect several searches.
        results.AddRange(Object.FindObjectsOfType<T>(includeInactive));
    }

    //Finds and returns a gameObject, creates a new one if not found.
    public static GameObject FindOrCreateGameObject(string name)
    {
        // GameObject.Find sees only active objects, so an inactive object of that name leads to a
        // new one at the scene root.
        GameObject obj = GameObject.Find(name);
        if (obj == null)
        {
            obj = new GameObject(name);
        }
        return obj;
    }

    public static T GetComponentOnlyInChildren<T>(this GameObject gameObject) where T : Component
    {
        Transform t = gameObject.transform;
        // The object's own components are skipped; each child subtree is searched in order and the
        // first hit is returned.
        for (int i = 0, j = t.childCount; i < j; i++)
        {
            Transform child = t.GetChild(i);
            // GetComponentInChildren without arguments checks the child itself and only active
            // objects.
            T result = child.GetComponentInChildren<T>();
            if (result)
            {
                return result;
            }
        }
        return null;
    }

    public static T GetComponentInChildrenRecursive<T>(this GameObject gameObject) where T : Component
    {
        {
            // Unlike GetComponentOnlyInChildren, this checks the object itself first and, using
            // GetComponent and transform children, also finds components on inactive objects.
            T result = gameObject.GetComponent<T>();
            if (result != null)
            {
                return result;
            }
        }

        Transform t = gameObject.transform;
        for (int i = 0, j = t.childCount; i < j; i++)
        {
            Transform child = t.GetChild(i);
            T result = child.gameObject.GetComponentInChildrenRecursive<T>();
            if (result)
            {
                return result;
            }
        }
        return null;
    }

    public static void GetComponentsInChildrenRecursive<T>(this GameObject gameObject, System.Collections.Generic.List<T> components) where T : Component
    {
        {
            // GetComponent gives at most one T per object, so a second T on the same object is not
            // added; the list is appended to and never cleared.
            T result = gameObject.GetComponent<T>();
            if (result != null)
            {
                components.Add(result);
            }
        }

        Transform t = gameObject.transform;
        for (int i = 0, j = t.childCount; i < j; i++)
        {
            Transform child = t.GetChild(i);
            child.gameObject.GetComponentsInChildrenRecursive<T>(components);
        }
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;

        Transform t = gameObject.transform;
        for (int i = 0, j = t.childCount; i < j; i++)
        {
            Transform child = t.GetChild(i);
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// Instantiates a new gameObject from the prefab.
    /// </summary>
    public static GameObject InstantiateCustom(this GameObject prefab, QuateVia.DefaultGameObjectDelegate listener)
    {
        // Deactivating the prefab makes the clone start inactive, so the listener runs before the
        // clone's components receive Awake or OnEnable.
        bool lastActive = prefab.activeSelf;
        prefab.SetActive(false);
        GameObject instance = GameObject.Instantiate(prefab);
        if (instance == null)
        {
            throw new System.InvalidOperationException("Failed to instantiate Object " + prefab);
        }
        if (listener != null)
        {
            listener(instance);
        }
        // Both prefab and clone end with the prefab's original active flag.
        prefab.SetActive(lastActive);
        instance.SetActive(lastActive);
        return instance;
    }

	public static bool IsVisibleToPlayer(this GameObject gameObject, bool checkAlpha = false)
    {
        if (GameObjectExtensions.alwaysVisibleToPlayer)
        {
            return true;
        }
        // A near-zero world scale counts as invisible, e.g. scale (1e-6, 1e-6, 1e-6) has square
        // length 3e-12, which is below 1e-11.
        Vector3 scale = gameObject.transform.lossyScale;
        if (scale.sqrMagnitude <= 1e-11f)
        {
            return false;
        }
        // Only active descendants are returned by default, and a renderer counts only when it is
        // enabled and drawn by some camera.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        bool isRendererVisibleInCamera = false;
        foreach (var renderer in renderers)
        {
            if (!renderer.enabled)
            {
                continue;
            }
            if (!renderer.isVisible)
            {
                continue;
            }
            isRendererVisibleInCamera = true;
        }

        if (!isRendererVisibleInCamera)
        {
            // A UI Graphic counts when it is enabled, with no camera test.
            Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
            foreach (var graphic in graphics)
            {
                if (graphic.enabled)
                {
                    isRendererVisibleInCamera = true;
                    break;
                }
            }

            if (!isRendererVisibleInCamera)
            {
                //Still not visible
                return false;
            }
        }

        // Without the alpha check, passing the renderer or Graphic test is enough.
        if (!checkAlpha)
        {
            //Only interested if it is visible in the camera's viewport
            return true;
        }
        
        //Check if any alpha is visible
        SpriteRenderer[] spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
        // Any enabled sprite with alpha above zero counts, even if it was not the renderer that
        // passed the camera test.
        foreach (var renderer in spriteRenderers)
        {
            if (!renderer.enabled)
            {
                continue;
            }
            Color color = renderer.color;
            if (color.a > 0)
            {
                return true;
            }
        }

        // TextMeshProUGUI is a Graphic, so it is covered here; the 3D TextMeshPro is checked next.
        Graphic[] graphicsArray = gameObject.GetComponentsInChildren<Graphic>();
        foreach (var graphic in graphicsArray)
        {
            if (!graphic.enabled)
            {
                continue;
            }
            Color color = graphic.color;
            if (color.a > 0)
            {
                return true;
            }
        }

        TextMeshPro[] tmpArray = gameObject.GetComponentsInChildren<TextMeshPro>();
        foreach (var graphic in tmpArray)
        {
            if (!graphic.enabled)
            {
                continue;
            }
            Color color = graphic.color;
            if (color.a > 0)
            {
                return true;
            }
        }

        TextMesh[] textMeshes = gameObject.GetComponentsInChildren<TextMesh>();
        foreach (var textMesh in textMeshes)
        {
            // TextMesh has no enabled flag, so only its alpha is tested.
            Color color = textMesh.color;
            if (color.a > 0)
            {
                return true;
            }
        }

		// Every checked color was fully transparent, or no such component was found.
		return false;
    }
}
