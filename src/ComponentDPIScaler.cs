/*
 * Keeps a UI element's on-screen size within a physical range in centimetres and, optionally,
 * within a fraction of the screen. In Start it subscribes to a GraphoResolution found with
 * GetComponentUpwards. It then recomputes whenever that component calls back or the
 * RectTransform's dimensions change. With a LayoutElement and constrainWithScale off, it rewrites
 * preferred and actual sizes from the preferred sizes captured in Awake. Otherwise it only sets
 * localScale and leaves the rect's size alone. Both paths start from base sizes that the result
 * does not change, so repeated callbacks give the same result instead of compounding.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ComponentDPIScaler : UIBehaviour 
{
	/// <summary>
	/// Chooses which side is measured against the physical limits and the screen fractions; Both
	/// takes the larger of width and height.
	/// </summary>
	[System.Serializable]
	public enum ConstraintDirection
	{
		Width,
		Height,
		Both,
	}

	/// <summary>
	/// from inch to centimeters
	/// </summary>
	public const float INCH_TO_CM = 2.54f;

	public ConstraintDirection constraintDirection = ConstraintDirection.Both;

    /// <summary>
    /// Turns on a second pass that shrinks the element to fit within the percentage fields' share
    /// of the screen; that pass can only shrink, never enlarge.
    /// </summary>
    public bool constrainToPercentage = false;

    public bool constrainToPhysicalSize = true;
    /// <summary>
    /// Physical limits in centimetres for the measured side; if minSizeCM exceeds maxSizeCm, the
    /// minimum check is tested first and wins.
    /// </summary>
    public float minSizeCM = 1.35f;
    public float maxSizeCm = 2.2f;

    /// <summary>
    /// Screen fractions in 0..1. When the horizontal one is 0, the vertical one is applied to
    /// whichever sides constraintDirection selects; otherwise horizontal limits width and vertical
    /// limits height, whatever the direction. FormerlySerializedAs loads data stored under
    /// constrainPercentage into the vertical field.
    /// </summary>
    [Range(0, 1)]
    [FormerlySerializedAs("constrainPercentage")]
    public float constrainPercentageVertical = 1f;
    [Range(0, 1)] 
    public float constrainPercentageHorizontal = 0f;
    
    /// <summary>
    /// When true, or when no LayoutElement is present, the element is resized through localScale;
    /// when false with a LayoutElement, its size values are rewritten instead.
    /// </summary>
    public bool constrainWithScale = true;

    private RectTransform rectTrans;
    private GraphoResolution graphoRes;
    private LayoutElement layout;
    /// <summary>
    /// Preferred sizes read once in Awake; the rect path always scales from these, so they must
    /// hold the element's base size at that moment.
    /// </summary>
    private float OriginalWidth;
    private float OriginalHeight;
    /// <summary>
    /// Reused buffer for GetWorldCorners, which fills an array of four.
    /// </summary>
    private Vector3[] corners = new Vector3[4];

	protected override void Awake()
	{
        base.Awake();

        rectTrans = (RectTransform) transform;
        graphoRes = transform.GetComponentUpwards<GraphoResolution>();

        // An unset LayoutElement preferred size reads as -1, which later makes the rect path
        // return without changes.
        layout = GetComponent<LayoutElement>();
        if (layout != null)
        {
            // make sure that the layout element is currently disabled
            // this way we get the original width and height values
            OriginalWidth = layout.preferredWidth;
            OriginalHeight = layout.preferredHeight;
        }
    }

	/// <summary>
	/// Repeats the Awake lookup if it found nothing and throws if both fail, since every update
	/// goes through graphoRes.
	/// </summary>
	protected override void Start()
    {
        base.Start();

        if (graphoRes == null)
        {
            graphoRes = transform.GetComponentUpwards<GraphoResolution>();
        }

        if (graphoRes == null)
            throw new System.InvalidOperationException("Could not find GraphoResolution component");

        // Registers OnCanvasScale as the callback; OnDestroy removes the same method, so the two
        // must stay matched.
        graphoRes.AddCanvasScaleListerer(OnCanvasScale, true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (graphoRes != null)
            graphoRes.RemoveCanvasScaleListener(OnCanvasScale);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        // Until a GraphoResolution has been found, dimension changes are ignored rather than
        // calling into a null reference.
        if (graphoRes != null)
            ForceScaleUpdate();
    }

    /// <summary>
    /// Asks graphoRes to invoke OnCanvasScale; the canvas, scale factor, screen size and dpi come
    /// from graphoRes, not from this component.
    /// </summary>
    public void ForceScaleUpdate()
    {
        graphoRes.CallListener(OnCanvasScale);
    }

    /// <summary>
    /// OnCanvasScale gets called when graphoRes GameObject is enabled and
    /// by the RectTransform receives a call to 
    /// OnRectTransformDimensionsChange(). For example, when the width and
    /// height properties are changed or when the size of the parent of the
    /// RectTransform changes.
    /// </summary>
    void OnCanvasScale(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        // The rect path needs the LayoutElement and its captured sizes, so without one the scale
        // path runs even when constrainWithScale is false.
        if (!constrainWithScale && layout != null)
        {
            OnCanvasScaleRect(canvas, scaleFactor, screenSize, dpi);
        }
        else
            OnCanvasScaleScale(canvas, scaleFactor, screenSize, dpi);
    }

    void OnCanvasScaleRect(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        Rect rect = rectTrans.rect;

        float period;
        switch(constraintDirection)
        {
            default:
            case ConstraintDirection.Both:
                period = Mathf.Max(OriginalWidth, OriginalHeight);
                break;
            case ConstraintDirection.Width:
                period = OriginalWidth;
                break;
            case ConstraintDirection.Height:
                period = OriginalHeight;
                break;
        }

        // A zero or negative base size, such as an unset LayoutElement's -1, leaves the element
        // untouched and avoids dividing by a zero size below.
        if (period <= 0)
        {
            return;
        }

        float scale = 1f;

        if (constrainToPhysicalSize)
        {
            // constrain by estimating physical size
            float length = period * scaleFactor;
            // Canvas units times scaleFactor give pixels, and pixels divided by dpi give inches.
            // Example: period 100, scaleFactor 1.5, dpi 160 gives 150 px and 150 * 2.54 / 160 ≈
            // 2.38 cm, above 2.2, so scale becomes 2.2 / 2.38 ≈ 0.92. Period 50 at factor 1 gives
            // ≈ 0.79 cm and scale 1.35 / 0.79 ≈ 1.70.
            float sizeCm = length * INCH_TO_CM / dpi;

            // scale does not need to depend on direction
            if (sizeCm < minSizeCM)
            {
                scale *= minSizeCM / sizeCm;
            }
            else if (sizeCm > maxSizeCm)
            {
                scale /= sizeCm / maxSizeCm;
            }
        }

        // Sizes are rebuilt from the originals, not from the current rect, so a second call with
        // the same inputs produces the same size.
        layout.preferredWidth = OriginalWidth * scale;
        layout.preferredHeight = OriginalHeight * scale;
        // rect is a copy of rectTrans.rect; its new width and height reach the transform only
        // through SetSizeWithCurrentAnchors at the end.
        rect.width = OriginalWidth * scale;
        rect.height = OriginalHeight * scale;

        // make sure that the panel is not too big at all.

        if (constrainToPercentage)
        {
            float width = layout.preferredWidth;
            float height = layout.preferredHeight;

            // Screen pixels divided by scaleFactor give the screen in canvas units, matching the
            // layout sizes. Example: 1920 px at factor 2 is 960 units; with percentage 0.5 the
            // limit is 480, so a width of 600 gives limitScale 0.8.
            float maxWidth = screenSize.x / scaleFactor;
            float maxHeight = screenSize.y / scaleFactor;

            float limitScale = 1f;

            if (constrainPercentageHorizontal == 0f)
            {
                float percentage = constrainPercentageVertical;
                switch (constraintDirection)
                {
                    default:
                    case ConstraintDirection.Both:
                        limitScale = Mathf.Min(FindLimitedScale(width, maxWidth * percentage), FindLimitedScale(height, maxHeight * percentage));
                        break;
                    case ConstraintDirection.Width:
                        limitScale = FindLimitedScale(width, maxWidth * percentage);
                        break;
                    case ConstraintDirection.Height:
                        limitScale = FindLimitedScale(height, maxHeight * percentage);
                        break;
                }
            }
            else
            {
                // With both fractions set, the smaller of the two limits wins, so the tighter side
                // fits and the aspect ratio is kept.
                limitScale = Mathf.Min(FindLimitedScale(width, maxWidth * constrainPercentageHorizontal), FindLimitedScale(height, maxHeight * constrainPercentageVertical));
            }

            if (limitScale != 1f)
            {
                // limitScale multiplies the physical-size scale, so width and height shrink by the
                // same factor.
                layout.preferredWidth = OriginalWidth * scale * limitScale;
                layout.preferredHeight = OriginalHeight * scale * limitScale;
                rect.width = OriginalWidth * scale * limitScale;
                rect.height = OriginalHeight * scale * limitScale;
            }
        }

        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
        rectTrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);
    }

    /// <summary>
    /// Measures rectTrans.rect, whose size localScale does not change, so the scale chosen here is
    /// absolute rather than relative to the previous call.
    /// </summary>
    void OnCanvasScaleScale(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi)
    {
        Rect rect = rectTrans.rect;

        float period;
        switch(constraintDirection)
        {
            default:
            case ConstraintDirection.Both:
                period = Mathf.Max(rect.width, rect.height);
                break;
            case ConstraintDirection.Width:
                period = rect.width;
                break;
            case ConstraintDirection.Height:
                period = rect.height;
                break;
        }

        if (period <= 0)
        {
            return;
        }

        float scale = 1f;

		if (constrainToPhysicalSize)
		{
            // constrain by estimating physical size
            float length = period * scaleFactor;
		    float sizeCm = length * INCH_TO_CM / dpi;

            // scale does not need to depend on direction
		    if (sizeCm < minSizeCM)
		    {
		        scale *= minSizeCM / sizeCm;
		    }
		    else if (sizeCm > maxSizeCm)
		    {
		        scale /= sizeCm / maxSizeCm;
		    }
		}

	    // localScale is set before the percentage check because GetWorldCorners below measures the
	    // element with this scale applied.
	    rectTrans.localScale = new Vector3(scale, scale, scale);

        // make sure that the panel is not too big at all.
        // - this means either not wider than the screen, not higher than the screen, or both.
        // - adjusting localScale is the easiest way to take both X and Y into account. A little redundant operation, but
        //   not significant.

        if (constrainToPercentage)
        {
            // Corners come clockwise from bottom-left, so index 1 is top-left and index 2 is
            // top-right.
            rectTrans.GetWorldCorners(this.corners);

            // With a camera the world corners are projected to screen pixels; without one they are
            // used as they are, treating world units as screen pixels.
            if (canvas.worldCamera != null)
            {
                corners[0] = canvas.worldCamera.WorldToScreenPoint(corners[0]);
                corners[1] = canvas.worldCamera.WorldToScreenPoint(corners[1]);
                corners[2] = canvas.worldCamera.WorldToScreenPoint(corners[2]);
                corners[3] = canvas.worldCamera.WorldToScreenPoint(corners[3]);
            }

            float width = this.corners[2].x - this.corners[0].x;
            float height = this.corners[1].y - this.corners[0].y;
            float limitScale = 1f;

            if (constrainPercentageHorizontal == 0f)
            {
                float percentage = constrainPercentageVertical;
                switch (constraintDirection)
                {
                    default:
                    case ConstraintDirection.Both:
                        limitScale = Mathf.Min(FindLimitedScale(width, screenSize.x * percentage), FindLimitedScale(height, screenSize.y * percentage));
                        break;
                    case ConstraintDirection.Width:
                        limitScale = FindLimitedScale(width, screenSize.x * percentage);
                        break;
                    case ConstraintDirection.Height:
                        limitScale = FindLimitedScale(height, screenSize.y * percentage);
                        break;
                }
            }
            else
            {
                limitScale = Mathf.Min(FindLimitedScale(width, screenSize.x * constrainPercentageHorizontal), FindLimitedScale(height, screenSize.y * constrainPercentageVertical));
            }

            // The measured size already includes scale, so the cap multiplies it. Example: scale
            // 0.9 measuring 1200 px against 1920 * 0.5 = 960 gives limitScale 0.8 and a localScale
            // of 0.72.
            if (limitScale != 1f)
                rectTrans.localScale = new Vector3(scale * limitScale, scale * limitScale, scale * limitScale);
        }
    }

    /// <summary>
    /// Returns the factor that brings currentSize down to maxSize, or 1 when it already fits; for
    /// example, 600 against 480 gives 0.8.
    /// </summary>
    private float FindLimitedScale(float currentSize, float maxSize)
    {
        if (currentSize > maxSize)
        {
            return maxSize / currentSize;
        }
        return 1f;
    }
}
