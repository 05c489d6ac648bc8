/*
 * Turns pointer drags and clicks on a text object into tracing over a list of TracePoint objects.
 * Each input event runs HandleTracing, which samples the path from the last pointer position to
 * the new one and marks nearby untraced points. Once the traced points hold at least 92 percent of
 * the summed radii, the object is flagged fully traced. A coroutine started on Game then fades the
 * text face colour, hides the points and raises OnTraceCompleted. IsClickable, set by Activate and
 * Disable, gates every input path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace QuateVia.ingame.lettertracing
{
    public class TraceableObject : BaseTrialObject, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        public delegate void TraceDelegate(TraceableObject tracedObj);

        public List<TracePoint> Points { get; set; }

        private const string FACE_COLOR = "_FaceColor";

        private bool _fullyTraced;
        public bool FullyTraced
        {
            get
            {
                return _fullyTraced;
            }
            set
            {
                _fullyTraced = value;
                // Clearing the flag restores the face colour saved in Awake, and setting it either
                // way stops a fill fade still running on Game.
                if (!_fullyTraced && textMat != null) {
                    textMat.SetColor(FACE_COLOR, origFaceColor);
                }
                if (fillRoutine != null) { 
                    Game.StopCoroutine(fillRoutine);
                    fillRoutine = null;
                }
            }
        }
        public TraceDelegate OnTraceCompleted;
        public override bool TextEnabled { get => gameObject.activeSelf ; set => gameObject.SetActive(value); }
        public bool IsClickable { get; set; }
        public LetterTracingGame Game { get; set; }
        public Color filledColor = Color.white;

        private Vector3 prevPoint;
        private Camera mainCam;
        private Material textMat;
        private Color origFaceColor;
        private Coroutine fillRoutine;
        private bool isTracing;

        void Awake()
        {
            mainCam = Camera.main;
            TMP_Text tmpText = GetComponentInChildren<TMP_Text>();
            textMat = tmpText.fontMaterial;
            origFaceColor = textMat.GetColor(FACE_COLOR);
        }

        void OnDestroy()
        {
            if (fillRoutine != null)
            {
                StopCoroutine(fillRoutine);
                fillRoutine = null;
            }
            Destroy(textMat);
            textMat = null;
        }

        public void ResetTrace() {
            FullyTraced = false; 
            isTracing = false;
            if (fillRoutine != null)
            { 
                StopCoroutine(fillRoutine);
                fillRoutine = null;
            }
            // Walks backwards and destroys each point at once, so the objects are gone in this
            // frame before the list is emptied.
            for (int i = Points.Count - 1; i >= 0; i--) DestroyImmediate(Points[i].gameObject);
            Points.Clear();
        }

        #region MouseEvents

        public void OnBeginDrag(PointerEventData eventData)
        {
            if(IsClickable==false) { return; }

            // Starts the sampled path at the press position. OnDrag and OnEndDrag trace only while
            // isTracing holds, and HandleTracing clears it on completion.
            prevPoint = GetWorldPos(eventData.position);
            isTracing = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!IsClickable) { return; }

            if (isTracing)
                HandleTracing(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!IsClickable) { return; }

            if (isTracing)
                HandleTracing(eventData);

            isTracing = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsClickable) { return; }

            prevPoint = GetWorldPos(eventData.position);
            HandleTracing(eventData);
        }
        #endregion


        private void HandleTracing(PointerEventData eventData) {
            if (FullyTraced || !IsClickable) {
                return;
            }

            // With no points there is nothing to trace, so the object completes at once and skips
            // the fill fade.
            if (Points.Count <= 0) {
                FullyTraced = true;
                isTracing = false;
                fillRoutine = null;

                OnTraceCompleted?.Invoke(this);

                return;
            }

            Vector3 currentPos = GetWorldPos(eventData.position);

            Vector3 diff = currentPos - prevPoint;

            bool distTooLargeForOneStep = false;
            // Moves longer than one world unit (squared length above 1) are split into steps of
            // about half a unit. Example: a 3 unit move gives stepSize 0.5/3 = 1/6, with checks at
            // 0, 1/6 … 5/6 along the segment. A shorter move uses stepSize 1 and checks only
            // prevPoint.
            if (diff.sqrMagnitude > 1)
            {
                distTooLargeForOneStep = true;
                Debug.DrawLine(prevPoint, currentPos, Color.blue, 2f);
            }

            float currentCheckPos = 0;
            float stepSize = distTooLargeForOneStep ?  0.5f / diff.magnitude : 1;

            do {
                Vector3 checkPoint = Vector3.Lerp(prevPoint, currentPos, currentCheckPos);


                foreach (TracePoint p in Points) {
                    if (p.Traced)
                        continue;

                    // Compares squared distance against 1, so a point counts when it lies under
                    // one world unit from a sample. The segment's end is not sampled here; it
                    // becomes prevPoint and is checked first on the next call.
                    float dist = (p.transform.position - checkPoint).sqrMagnitude;

                    if (dist < 1) {
                        p.Traced = true;
                        p.enabled = true;
                    }
                }

                currentCheckPos += stepSize;
            } while (currentCheckPos < 1);

            prevPoint = currentPos;

            float tracedRadiusSum = 0;
            float radiusSum = 0;
            foreach (TracePoint p in Points)
            {
                if (p.Traced)
                {
                    tracedRadiusSum += p.Radius;
                }
                radiusSum += p.Radius;
            }

            // Completion is weighted by radius. Four points of radius 1 sum to 4 and need 3.68, so
            // all four must be traced, while 23 of 25 equal points suffice.
            if (tracedRadiusSum >= radiusSum * 0.92f) {
                // FullyTraced is set before the coroutine starts because its setter stops any fill
                // routine. In the other order the new fade would be stopped at once.
                FullyTraced = true;
                isTracing = false;
                // Activate Animation
                fillRoutine = Game.StartCoroutine(FillAnim());
            }
        }

        /// <summary>
        /// Lerps the face colour over 0.5 seconds of frame time, then hides every point and reports
        /// completion, so on this path OnTraceCompleted fires only after the fade.
        /// </summary>
        private IEnumerator FillAnim()
        {
            float fadeTime = 0;
            float duration = 0.5f;
            while (fadeTime < duration) {
                fadeTime += Time.deltaTime;
                textMat.SetColor(FACE_COLOR, Color.Lerp(origFaceColor, filledColor, Mathf.Clamp01( fadeTime/duration )));
                yield return null;
            }

            fillRoutine = null;
            foreach (TracePoint p in Points) {
                p.Hide();
            }

            OnTraceCompleted?.Invoke(this);
        }

        private Vector3 GetWorldPos(Vector2 screenPos) {
            Vector3 pos = mainCam.ScreenToWorldPoint(screenPos);
            // Zeroes z so every traced position lies in one plane for the distance checks.
            pos.z = 0;

            return pos;
        }

        protected override void Activate()
        {
            IsClickable = true;
        }

        protected override void Disable()
        {
            IsClickable = false;
        }

        /// <summary>
        /// Hides the object, leaves it clickable for its next use and destroys all its points
        /// through ResetTrace.
        /// </summary>
        public override void ResetTrialObject()
        {
            gameObject.SetActive(false);
            IsClickable = true;
            ResetTrace();
        }
    }
}
