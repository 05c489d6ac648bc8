/*
 * Keeps a set of step paths from the base container, lets the whole list be replaced, and pushes
 * one shared progress value onto a chosen subset of them. ProgressTo records the target paths,
 * then either sets Progress at once or starts a GoKitLite tween that writes Progress each frame.
 * Each write to Progress is forwarded to every recorded target. Fading in the base container is
 * mapped onto each path's Alpha, and footstep paths are made by a factory and parented under this
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31.GoKitLite;

namespace QuateVia.levelselector.map
{
    public class PathCreator: MapObjectContainer<StepPath>
    {
        #region Separator
        #region Constants
        private const int MAX_FOOTSTEPS_TO_STORE = 1;
        #endregion
        
        #region Private
        private int m_progressTweenId = -1;
        private float m_progressValue;
        /// <summary>
        /// Only these paths receive Progress writes. The list is replaced by a fresh copy on each
        /// ProgressTo call, and until then setting Progress only stores the value.
        /// </summary>
        private IList<StepPath> m_progressTargets = new List<StepPath>();
        private List<StepPath> pathPool = new List<StepPath>(10);//To avoid allocations every frame
        #endregion
        
        #region Public
        public PathFactory footstepPathFactory;
        public PathFactory linePathFactory;
        #endregion

        #region Properties

        public IList<StepPath> Paths
        {
            get
            {
                // The same pooled list is cleared and refilled on every get, so a result kept from
                // an earlier call changes. Paths that are waiting to be destroyed after a fade are
                // left out.
                pathPool.Clear();
                for(int i=0;i<containerObjects.Count;i++){
                    if(!(destroyAlphaTargetsAfterFading && alphaTargets.Contains(containerObjects[i]))){
                        pathPool.Add(containerObjects[i]);
                    }
                }
                return pathPool;
            }
            set
            {
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                for (int i = containerObjects.Count - 1; i >= 0; i--)
                {
                    if (!value.Contains(containerObjects[i]))
                    {
                        containerObjects.RemoveAt(i);
                    }
                }

                // The snapshot is taken after the removals, so only paths in value that were not
                // already kept are passed to AddObject.
                List<StepPath> currentPaths = new List<StepPath>(containerObjects);
                for (int j = 0; j < value.Count; j++)
                {
                    if (!currentPaths.Contains(value[j]))
                        AddObject(value[j]);
                }
            }
        }

        public float Progress
        {
            get { return m_progressValue; }
            set
            {
                for (int i = 0; i < m_progressTargets.Count; i++)
                {
                    m_progressTargets[i].Progress = value;
                }

                m_progressValue = value;
            }
        }
        
        public int StepCount
        {
            get
            {
                int count = 0;

                for (int i = 0; i < Count; i++)
                {
                    var path = this[i];
                    count += path.StepCount;
                }
                
                return count;
            }
        }
        #endregion

        #region Interface Methods


        #endregion

        #region Public Methods
        #endregion

        #region Inherited Methods

        protected override float GetAlpha(StepPath containerObject)
        {
            return containerObject.Alpha;
        }

        protected override void SetAlpha(StepPath containerObject, float alpha)
        {
            containerObject.Alpha = alpha;
        }

        #endregion
        
        #region Private Methods

        #endregion

        #region Coroutines

        public IEnumerator ProgressTo(float progress, IList<StepPath> targetPaths, float duration = 0)
        {

            // Stops any earlier progress tween first, so two tweens never write Progress at once.
            // The old targets keep the last value they received.
            GoKitLite.instance.stopTween(m_progressTweenId, false);
            m_progressTargets = new List<StepPath>(targetPaths);
            
            if (duration > 0)
            {

                // The tween sets the Progress property by name, starting from its current value,
                // so each step reaches the new targets. With a duration of 0 or less, the else
                // branch applies the value in one step.
                var floatProperty = new FloatTweenProperty(this, "Progress", progress, false);
                m_progressTweenId = GoKitLite.instance.propertyTween(floatProperty, duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
                
                while (GoKitLite.instance.isTweenActive(m_progressTweenId))
                {
                    yield return null;
                }
            }
            else
            {
                Progress = progress;
            }

            yield break;
        }
        
        #endregion
        
        #region Events Handling
        #endregion
        #region Others

        public MapPath AddFootstepPath(IList<global::Grid.Coordinate> coordinates, global::Grid grid)
        {
            var path = footstepPathFactory.CreatePath(coordinates, grid);
            path.transform.parent = transform;
            return path;
        }
        #endregion
        #endregion
    }
}
