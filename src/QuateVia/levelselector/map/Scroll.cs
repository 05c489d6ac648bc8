/*
 * Draws a strip of unrolled paper whose length follows a distance. The strip is built from tiled
 * segments behind a fixed left end piece, with a box collider sized to match and a scroll bar that
 * sits at the strip's right edge and turns as if rolling. Setting TargetDistance either tweens
 * CurrentDistance or sets it directly, and every change to CurrentDistance rebuilds the segments
 * through HandleRolling. Awake must run first, because HandleRolling relies on the segment width,
 * bar bounds, collider and segment group that Awake prepares.
 */
using UnityEngine;
using QuateVia;
using Prime31.GoKitLite;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Awake reads this collider, and HandleRolling resizes it to cover the paper.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class Scroll : MonoBehaviour
    {
        #region Separator
        #region Constants
        /// <summary>
        /// Only the last this-many segments of the strip are kept as objects. Earlier positions are
        /// destroyed and left null.
        /// </summary>
        private const int MAX_VISIBLE_SEGMENTS = 3;
        #endregion

        #region Private Fields
        
        private float m_distanceRolled;
        private Transform m_scrollObjectGroup;
        private ScrollSegment[] m_scrollSegments;
        private ScrollSegment m_scrollEndSegment;
        private float m_maxscrollSegmentWidth;
        private float m_lastDistance;
        private GameObject m_barTube;
        private Bounds m_barBounds;
        private BoxCollider m_boxCollider;

        private int m_scrollTweenId = -1;

        #endregion

        #region Public Fields

        public float paperHeight = 10;
        public float scrollBarRadius = 1;
        public float rollingSpeed;
        public bool animateRolling;
        public GameObject scrollBarObject;
        public ScrollSegment scrollSegmentPrefab;

        #endregion

        #region Properties

        public float TargetDistance
        {
            get { return m_distanceRolled; }
            set
            {
                if (m_distanceRolled != value)
                {
                    m_distanceRolled = value;

                    // Stops any tween still heading for an earlier target, so the new motion
                    // starts from the current rolled distance.
                    GoKitLite.instance.stopTween(m_scrollTweenId, false);
                    
                    if (animateRolling)
                    {
                        // The duration scales with the distance. Example: going from
                        // CurrentDistance 2 to 8 with rollingSpeed 3 takes |8 - 2| / 3 = 2
                        // seconds.
                        float duration = Mathf.Abs(m_distanceRolled-CurrentDistance)/rollingSpeed;
                        var floatProperty = new FloatTweenProperty(this, "CurrentDistance", m_distanceRolled,false);
                        m_scrollTweenId = GoKitLite.instance.propertyTween(floatProperty, duration).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).getId();
                    }
                    else
                    {
                        CurrentDistance = m_distanceRolled;
                    }

                }
            }
        }

        public float CurrentDistance
        {
            get
            {
                return m_lastDistance;
            }

            set
            {
                // Negative distances throw an exception, and an unchanged value skips the rebuild.
                if (value < 0)
                {
                    throw new System.Exception("Trying to set scroll to distance " + value);
                }

                if (m_lastDistance != value)
                {
                    m_lastDistance = value;
                    HandleRolling(m_lastDistance);
                }

            }
        }


        public Bounds BarBounds{
            get{
                // Bounds is a struct, so this copy can be re-centred on the tube's world position
                // without changing the stored bounds.
                Bounds b = m_barBounds;
                b.center = m_barTube.transform.position;
                return b;
            }
        }

        #endregion

        #region Unity Methods

        void Awake()
        {
            m_boxCollider = GetComponent<BoxCollider>();

            m_scrollSegments = new ScrollSegment[] { };//Pre initialize with 0 elements 

            // A full segment keeps the proportions of the center texture: its width is the texture
            // aspect times paperHeight.
            m_maxscrollSegmentWidth = scrollSegmentPrefab.GetTextureAspect(ScrollSegment.SegmentType.Center) * paperHeight;

            //Get bar tube axis
            m_barTube = scrollBarObject.transform.Find("Scroll Tube").gameObject;
            m_barBounds = m_barTube.GetComponent<MeshFilter>().mesh.bounds;
            float radiusFactor = scrollBarRadius * 2;
            // Converts the height to world scale on y and replaces x and z with the bar's
            // diameter, so extents.z later equals scrollBarRadius.
            m_barBounds.size = new Vector3(radiusFactor, m_barBounds.size.y * m_barTube.transform.lossyScale.y, radiusFactor);
            
            m_scrollObjectGroup = new GameObject("Segments").transform;
            m_scrollObjectGroup.parent = transform;
            m_scrollObjectGroup.localPosition = Vector3.zero;
            
            m_scrollEndSegment = Instantiate(scrollSegmentPrefab);
            m_scrollEndSegment.Type = ScrollSegment.SegmentType.LeftEnd;
            m_scrollEndSegment.transform.parent = m_scrollObjectGroup;
            m_scrollEndSegment.transform.rotation = transform.rotation;
            m_scrollEndSegment.SetSize(m_scrollEndSegment.GetTextureAspect(ScrollSegment.SegmentType.LeftEnd)*paperHeight,paperHeight);
            // Shifting the end piece left by its own width puts its right edge at x = 0, where the
            // first tiled segment begins.
            m_scrollEndSegment.transform.localPosition = new Vector3(-m_scrollEndSegment.Width,0);


        }

        #endregion
        
        #region Inherited Methods



        #endregion

        #region Private Methods
        /// <summary>
        /// Sets the segment that represent the amount of rolled paper in the scroll
        /// </summary>
        /// <param name="distance">Distance.</param>
        void HandleRolling(float distance)
        {
            // Example with a segment width of 4: distance 10 gives ceil(2.5) = 3 segments at x =
            // 0, 4 and 8, with widths 4, 4 and 2. Distance 8 gives 2 segments and a zero
            // remainder, so the last segment is a full 4 wide. Distance 0 creates no segments.
            int amountOfSegments = Mathf.CeilToInt(distance / m_maxscrollSegmentWidth);
            float lastSegmentWidth = distance % m_maxscrollSegmentWidth;

            if (lastSegmentWidth == 0)
            {
                lastSegmentWidth = m_maxscrollSegmentWidth;
            }

            ScrollSegment[] resultSegments = new ScrollSegment[amountOfSegments];
            
            for (int i = 0; i < amountOfSegments; i++)
            {
                // In the width-4 example at distance 22, six segments are needed, so indices 0 to
                // 2 are destroyed and nulled and only 3 to 5 stay.
                if (amountOfSegments - i > MAX_VISIBLE_SEGMENTS)
                {
                    if (i < m_scrollSegments.Length && m_scrollSegments[i] != null)
                    {
                        Destroy(m_scrollSegments[i].gameObject);
                    }

                    resultSegments[i] = null;
                    continue;
                }

                ScrollSegment segment = null;

                //If the segment already exist!
                if (i < m_scrollSegments.Length && m_scrollSegments[i] != null)
                {
                    segment = m_scrollSegments[i];
                }
                else
                {
                    segment = Instantiate(scrollSegmentPrefab);
                    segment.transform.parent = m_scrollObjectGroup;
                    segment.transform.rotation = transform.rotation;
                }



                segment.transform.localPosition = new Vector3(i * m_maxscrollSegmentWidth, 0);
                segment.SetSize(i == (amountOfSegments - 1) ? lastSegmentWidth : m_maxscrollSegmentWidth, paperHeight);

                resultSegments[i] = segment;
            }
            
            // The total width is the full segments before the last plus the last segment's
            // remainder, for example 2 * 4 + 2 = 10. Centring the collider at half that width
            // makes it start at x = 0.
            float totalWidth = Mathf.Max(0, resultSegments.Length - 1) * m_maxscrollSegmentWidth + lastSegmentWidth;
            m_boxCollider.size = new Vector3(totalWidth, paperHeight, 0);
            m_boxCollider.center = new Vector3(totalWidth * 0.5f, 0, 0);

            //Destroys extra unused segments
            for (int i = amountOfSegments; i < m_scrollSegments.Length; i++)
            {
                if (m_scrollSegments[i] != null)
                {
                    Destroy(m_scrollSegments[i].gameObject);
                }
            }


            // The stored array gives the next call the segments to reuse or destroy.
            m_scrollSegments = resultSegments;
            //Animate scroll tube
            float circunference = Mathf.PI * 2 * m_barBounds.extents.z;
            scrollBarObject.transform.localEulerAngles = new Vector3(0, distance % circunference / circunference * -360, 0);
            scrollBarObject.transform.localPosition = new Vector3(distance,scrollBarObject.transform.localPosition.y,scrollBarObject.transform.localPosition.z);

        }
        #endregion

        #region Coroutines

        #endregion

        #region Interface Methods
        #endregion

        #region Public Methods
        #endregion

        #region Others
        #endregion

        #endregion
    }

}
