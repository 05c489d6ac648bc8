/*
 * Base for map cards: reports the MAP category, resolves the MapScreen module on demand and
 * exposes a delay that subclasses can raise for the wait after use.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public abstract class BaseMapCardBehaviour : BaseCardBehaviour
    {
        [Tooltip("If true, using the map card won't restore level selector inputs automatically.")]
        public bool keepInputsDisabled = false;

        private MapScreen m_mapScreen;

        public MapScreen MapScreenModule
        {
            get
            {
                // Prefers MapScreen.Instance and falls back to a scene search. The result is kept
                // while non-null, and it stays null when neither finds one.
                if (m_mapScreen == null)
                    m_mapScreen = MapScreen.Instance;

                if( m_mapScreen == null ) {
                    m_mapScreen = FindObjectOfType<MapScreen>();
                }
                
                return m_mapScreen;
            }
        }

        /// <summary>
        /// Zero by default; subclasses override it when their effect needs time after Use.
        /// </summary>
        public virtual float AfterUseDelay
        {
            get
            {
                return 0.0f;
            }
        }

        public override CardCategory GetCategory()
        {
            return CardCategory.MAP;
        }
    }
}
