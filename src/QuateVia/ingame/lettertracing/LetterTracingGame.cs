/*
 * Runs a two-letter tracing choice. The target item's letter is rendered off-screen into a texture
 * that becomes both the sprite mask over that letter and the source for a grid of trace points;
 * the other letter gets neither. Both TraceableObjects report to OnTraceCompleted. A correct trace
 * slides the letter to the centre and ends the trial, and a wrong one shakes the letter and ends
 * the trial after the shake. The mask textures are created in Awake, reused every trial and
 * destroyed in OnDestroy, while the mask sprites are remade each trial.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using TMPro;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.lettertracing
{
    public class LetterTracingGame : BaseTrialGame
    {
        [Header("LetterTracingGame")]
        [SerializeField] private TMP_Text rtText;
        [SerializeField] private Camera rtCamera;
        [SerializeField] private SpriteMask leftMask;
        [SerializeField] private SpriteMask rightMask;
        [SerializeField] private TMP_Text leftText;
        [SerializeField] private TMP_Text rightText;

        [Header("Trace points")]
        [SerializeField] private Transform tracePointsHolderLeft;
        [SerializeField] private Transform tracePointsHolderRight;
        [SerializeField] private GameObject tracePointPrefab;

        [Header("Debug")]
        [SerializeField] private RawImage debugViewLeft;
        [SerializeField] private RawImage debugViewRight;

        [SerializeField] private Color correctLetterColor = Color.green;
        [SerializeField] private Color wrongLetterColor = Color.white;
        [SerializeField] private int maskTextureSize = 256;

        /// <summary>
        /// These list instances are handed to the trace objects in Awake; GenerateTraceObjects only
        /// clears and refills them, so the trace objects always read the current trial's points.
        /// </summary>
        private List<TracePoint> leftPoints = new List<TracePoint>(), rightPoints = new List<TracePoint>();
        private Texture2D leftTex, rightTex;
        private Sprite leftRTSprite, rightRTSprite;
        internal TraceableObject LeftTraceObj { get; private set; }
        internal TraceableObject RightTraceObj { get; private set; }
        private Vector3 origMaskScalePos; // For some reason loading the position from a template in the prefab doesn't work, store the mask's scale in x and its local y position in z
        private List<Vector3> debugPoints;

        private const float pointOffsetX = 0.25f;
        private const float pointOffsetY = 0.5f;
        private static readonly Vector3[] corners = new Vector3[4];

        protected override void Awake()
        {
            leftTex = new Texture2D(maskTextureSize, maskTextureSize, TextureFormat.ARGB32, false);
            rightTex = new Texture2D(maskTextureSize, maskTextureSize, TextureFormat.ARGB32, false);
            if(leftTex == null || rightTex == null)
            {
                Debug.LogError("Unable to create textures for letter masks!");
            }
            else
            {
                leftTex.name = "LeftLetterTexture";
                rightTex.name = "RightLetterTexture";
                if (debugViewLeft != null)
                {
                    debugViewLeft.texture = leftTex;
                }
                if (debugViewRight != null)
                {
                    debugViewRight.texture = rightTex;
                }
            }

            // Kept disabled so it renders only when RenderTextMask calls Render.
            rtCamera.enabled = false;

            LeftTraceObj = leftText.GetComponentInChildren<TraceableObject>();
            RightTraceObj = rightText.GetComponentInChildren<TraceableObject>();
            // Both sides share one callback and game reference; OnTraceCompleted tells them apart
            // by the object it receives.
            LeftTraceObj.OnTraceCompleted = RightTraceObj.OnTraceCompleted = this.OnTraceCompleted;
            LeftTraceObj.Game = RightTraceObj.Game = this;
            LeftTraceObj.Points = leftPoints;
            RightTraceObj.Points = rightPoints;

            // Pre-disable game objects to make sure they won't get messy if the timing is wrong
            LeftTraceObj.gameObject.SetActive(false);
            RightTraceObj.gameObject.SetActive(false);

            origMaskScalePos = leftMask.transform.localScale;
            origMaskScalePos.z = leftMask.transform.localPosition.y;

            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            // With no background scene set, the level instructions and first trial are started
            // here after 0.2 seconds.
            if (backgroundScenes == BackgroundScene.None)
                PlayLevelInstructionsAndStartTrial(0.2f);

            trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
        }

        private void OnTrialEnding()
        {
            // In case of wrong answer or if trial is canceled: col change to neutral, reset mask
            if (trialResult == TrialResult.Canceled || trialResult == TrialResult.Wrong)
            {
                LeftTraceObj.ResetTrace();
                RightTraceObj.ResetTrace();
            }
        }

        protected override void OnDestroy()
        {
            Destroy(leftTex);
            Destroy(rightTex);
            leftTex = rightTex = null;

            base.OnDestroy();
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;

            level = new GameLevel("LetterTracing");
            level.AddContentRawData("b | d");
            level.AddContentRawData("i | l");
            level.AddContentRawData("m | n");
           
            ApplyFeedbackTestSettings(level);

            return level;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Old mask sprites are destroyed before new ones are made; the textures behind them
            // are kept and overwritten.
            if(leftRTSprite != null) Destroy(leftRTSprite);
            if(rightRTSprite != null) Destroy(rightRTSprite);

            trialItemFactory.activeTrialObjects.Add(LeftTraceObj);
            trialItemFactory.activeTrialObjects.Add(RightTraceObj);
            LeftTraceObj.gameObject.SetActive(true);
            RightTraceObj.gameObject.SetActive(true);

            LeftTraceObj.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
            RightTraceObj.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
            LeftTraceObj.IsClickable = RightTraceObj.IsClickable = true;
            
            // Then the game logic
            var items = activeTrial.Items;
            if (items.Count != 2)
                Debug.LogWarning("LetterTracingGame needs exactly two items, got " + items.Count + "!");

            // One is the target item, the other is the first remaining item
            TrialItem item1 = activeTrial.firstTarget, item2 = null;
            foreach (TrialItem item in items)
            {
                if (item == item1) continue;

                item2 = item;
                break;
            }

            // Select which item has the letter render from
            bool leftIsTarget = Random.value > 0.5f;
            string leftRichtext, rightRichtext;
            if (leftIsTarget)
            {
                leftRichtext = item1.RichText;
                rightRichtext = item2.RichText;
                leftRTSprite = RenderTextMask(leftRichtext, leftTex);
                rightRTSprite = null;
            }
            else
            {
                leftRichtext = item2.RichText;
                rightRichtext = item1.RichText;
                leftRTSprite = null;
                rightRTSprite = RenderTextMask(rightRichtext, rightTex);
            }

            leftText.text = leftRichtext;
            rightText.text = rightRichtext;

            leftText.alpha = rightText.alpha = 1.0f;
            leftMask.sprite = leftRTSprite;
            rightMask.sprite = rightRTSprite;

            List<TMP_Text> altTexts = new List<TMP_Text>();
            altTexts.Add(leftText);
            altTexts.Add(rightText);
            // Both texts are sized together before the points are placed, because
            // GenerateTraceObjects scales positions by the left text's font size.
            ItemTextResizer.NormalizeTextSizeTMP(altTexts);

            LeftTraceObj.ResetTrace();
            RightTraceObj.ResetTrace();

            // Spawn the trace points, so they can be completed by touch
            var traceablePoints = ComputeLetterTracePoints(leftIsTarget ? leftTex : rightTex);
            var targetPoints = leftIsTarget ? leftPoints : rightPoints;
            GenerateTraceObjects(traceablePoints, leftIsTarget ? leftText.rectTransform : rightText.rectTransform,
                leftIsTarget ? tracePointsHolderLeft : tracePointsHolderRight, ref targetPoints);

            LeftTraceObj.Item = leftIsTarget ? item1 : item2;
            RightTraceObj.Item = leftIsTarget ? item2 : item1;
            LeftTraceObj.filledColor = leftIsTarget ? correctLetterColor : wrongLetterColor;
            RightTraceObj.filledColor = leftIsTarget ? wrongLetterColor : correctLetterColor;
            LeftTraceObj.transform.localRotation = RightTraceObj.transform.localRotation = Quaternion.identity; // Otherwise trace points might not match up

            SetTrialInstruction();
            PlayTrialInstruction();

            return items;
        }

        /// <summary>
        /// Called by either trace object when its trace is complete; the traced object stops taking
        /// input whatever the outcome.
        /// </summary>
        private void OnTraceCompleted(TraceableObject tracedObj)
        {
            if (activeTrial == null) return;

            tracedObj.IsClickable = false;

            // A correct trace ends the trial at once while the slide coroutine keeps running; a
            // wrong trace ends it only from the last step of the shake.
            if (tracedObj.Item.isTarget)
            {
                if(trialResult == TrialResult.Canceled) // Should not actually trigger
                {
                    trialResult = TrialResult.CorrectOnFirst;
                    CorrectClicked(tracedObj.gameObject, 1);
                }
                StartCoroutine(CorrectAnswerRoutine(tracedObj));
                trialBehaviour.EndTrial();
            }
            else
            {
                trialResult = TrialResult.Wrong;
                // Both fill colours become the wrong colour, so after a wrong answer neither
                // letter shows the correct colour.
                LeftTraceObj.filledColor = RightTraceObj.filledColor = wrongLetterColor;
                WrongClicked(tracedObj.gameObject);
                WrongAnswerRoutine(tracedObj.transform); 
            }
        }

        /// <summary>
        /// Fades out the other letter, then eases the traced letter's horizontal screen position to
        /// the centre, 0.5, over one second; e.g. starting at 0.25, at half time SmoothStep(0.25,
        /// 0.5, 0.5) gives 0.375. It then replays the stimuli, waits one second, fades the letter
        /// over half a second and restores the positioner's original value.
        /// </summary>
        private IEnumerator CorrectAnswerRoutine(TraceableObject obj)
        {
            var otherText = (obj == LeftTraceObj ? RightTraceObj : LeftTraceObj);
            FadeAndResetTrialItem(otherText.gameObject, false, 0.5f, 0f);

            ScreenPercentagePositioner positioner = obj.GetComponentInChildren<ScreenPercentagePositioner>();
            positioner.enabled = false; // Cannot re-purpose letter position, revert manually

            float origPos = positioner.horizontalPos, time = 0f, duration = 1.0f;
            trialBehaviour.trialAnimPlaying = true;
            while (time < duration)
            {
                time += Time.deltaTime;
                positioner.horizontalPos = Mathf.SmoothStep(origPos, 0.5f, Mathf.Clamp01(time / duration));
                positioner.UpdatePosition();
                yield return null;
            }

            ReplayStimuli();
            yield return new WaitForSeconds(1.0f);
            trialBehaviour.trialAnimPlaying = false;

            FadeAndResetTrialItem(obj.gameObject, false, 0.5f, 0f);
            yield return new WaitForSeconds(0.5f);

            positioner.enabled = true;
            positioner.horizontalPos = origPos;
            positioner.UpdatePosition();
        }

        /// <summary>
        /// Shakes the transform about its starting angles with three chained tweens: +10 degrees
        /// around z in 0.05 s, to -10 in 0.1 s, back to the start in 0.05 s, then ends the trial
        /// about 0.2 s after the wrong trace. The handlers capture rot and change it between steps,
        /// so each target is offset from the same starting angles.
        /// </summary>
        private void WrongAnswerRoutine(Transform trans)
        {
            Vector3 currentRot = trans.localEulerAngles;
            Vector3 rot = new Vector3(0f, 0f, 10f);
            var tween = GoKitLite.instance.localRotationTo(trans, 0.05f, rot + currentRot).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
            tween.setCompletionHandler((Transform t) =>
            {
                rot.z = -rot.z;
                tween = GoKitLite.instance.localRotationTo(t, 0.1f, rot + currentRot).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
                tween.setCompletionHandler((Transform tr) =>
                {
                    rot.z = 0f;
                    tween = GoKitLite.instance.localRotationTo(tr, 0.05f, rot + currentRot).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
                    tween.setCompletionHandler((Transform tr2) =>
                    {
                        trialBehaviour.EndTrial();
                    });
                });
            });
        }

        protected override void Update()
        {
            base.Update();

            if (activeTrial == null) return;
            foreach(var point in leftPoints)
            {
                if(point.enabled)
                    point.AnimatePoint();
            }
            foreach(var point in rightPoints)
            {
                if(point.enabled)
                    point.AnimatePoint();
            }
        }

        public void OnSetTrialItemsVisible(List<BaseTrialObject> trialObjects, bool visible)
        {
            leftMask.enabled = visible;
            rightMask.enabled = visible;
            leftText.enabled = visible;
            rightText.enabled = visible;
        }

        /// <summary>
        /// Editor helper that renders two random letters into both masks and spawns debug trace
        /// points for the left letter only, outside any trial flow.
        /// </summary>
        [ContextMenu("Test masks")]
        public void TestMasks()
        {
            if (leftRTSprite != null) Destroy(leftRTSprite);
            if (rightRTSprite != null) Destroy(rightRTSprite);

            var chars = "abcdefghijklmnopqrstuvwxyzåäöABCDEFGHIJKLMNOPQRSTUVWXYZÅÄÖ";
            string leftRichtext = chars[Random.Range(0, chars.Length)].ToString(),
                rightRichtext = chars[Random.Range(0, chars.Length)].ToString();

            leftRTSprite = RenderTextMask(leftRichtext, leftTex);
            rightRTSprite = RenderTextMask(rightRichtext, rightTex);

            leftText.text = leftRichtext;
            rightText.text = rightRichtext;
            leftMask.sprite = leftRTSprite;
            rightMask.sprite = rightRTSprite;

            debugPoints = ComputeLetterTracePoints(leftTex);
            GenerateTraceObjects(debugPoints, leftText.rectTransform, tracePointsHolderLeft, ref leftPoints);

            LeftTraceObj.ResetTrace();
            RightTraceObj.ResetTrace();
        }

        /// <summary>
        /// Renders text through the off-screen camera into a temporary render texture the size of
        /// tex, copies it into tex and wraps tex in a centred sprite. The pixels-per-unit of 100 *
        /// width / 512 keeps the sprite 5.12 world units wide for any maskTextureSize; e.g. a
        /// 256-pixel texture gets 50 pixels per unit, and 256 / 50 = 5.12.
        /// </summary>
        private Sprite RenderTextMask(string text, Texture2D tex)
        {
            var temp = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);

            rtText.text = text;
            rtCamera.targetTexture = temp;
            rtCamera.Render();

            // ReadPixels reads from the active render texture, so temp must be active first;
            // afterwards both targets are cleared and the temporary texture goes back to the pool.
            RenderTexture.active = temp;
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0, false);
            tex.Apply();

            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(temp);
            rtCamera.targetTexture = null;

            // The sprite uses tex directly, so a later render into the same texture changes what
            // this sprite shows.
            Sprite newSprite = Sprite.Create(tex, new Rect(0, 0, temp.width, temp.height), new Vector2(0.5f, 0.5f), 100.0f * tex.width / 512.0f);
            newSprite.name = "Mask_" + text;
            return newSprite;
        }

        /// <summary>
        /// Places a trace point for each sampled position over the letter and scales the mask to
        /// the displayed text. The 0..1 sample coordinates map onto a square as tall as the text
        /// rect in world space, offset from the text's position; e.g. with height 2 and scaler 1
        /// the origin is the text position plus (-0.875, -0.75), and a sample at (0.5, 0.5) lands
        /// at plus (0.125, 0.25).
        /// </summary>
        private void GenerateTraceObjects(List<Vector3> points, RectTransform trans, Transform parent, ref List<TracePoint> tracePoints)
        {
            // World space height of the text rect, needed for the text-to-mask offset
            trans.GetWorldCorners(corners);

            float height = corners[1].y - corners[0].y;

            // Displayed font size over render font size; it scales the mask, the point spread and
            // the point size together, e.g. 200 against 100 doubles all three.
            float scaler = leftText.fontSize / rtText.fontSize;
            var maskParent = trans.GetComponentInChildren<SpriteMask>();
            maskParent.transform.localScale = new Vector3(origMaskScalePos.x * scaler, origMaskScalePos.x * scaler, origMaskScalePos.x * scaler);
            maskParent.transform.localPosition = new Vector3(0f, origMaskScalePos.z * scaler, 0f);

            // The list is cleared and refilled in place rather than replaced, so it stays the
            // instance the trace object holds.
            tracePoints.Clear();
            foreach (var p in points)
            {
                Vector3 localSizeCorr = trans.position + new Vector3(-height + pointOffsetX * scaler, -height + pointOffsetY * scaler, 0f) * 0.5f * scaler;
                Vector3 pos = localSizeCorr + new Vector3(p.x, p.y, 0f) * height * scaler;
                var pointObj = Instantiate(tracePointPrefab, pos, Quaternion.identity, parent);
                // Point size follows the local alpha stored in z, so points near stroke edges come
                // out smaller than those inside solid strokes; the same value times the scaler is
                // the touch radius.
                pointObj.transform.localScale = tracePointPrefab.transform.localScale * p.z * scaler;
                var point = pointObj.GetComponent<TracePoint>();
                if (point != null)
                {
                    point.OrigScale = pointObj.transform.localScale.x;
                    point.Traced = false;
                    point.Radius = p.z * scaler;
                    point.Hide();
                    tracePoints.Add(point);
                }
            }
        }

        /// <summary>
        /// Generates the sparse grid of points for letter tracing, with relative size property Z as the average alpha around the point
        /// </summary>
        private List<Vector3> ComputeLetterTracePoints(Texture2D tex)
        {
            // The grid spacing is a twentieth of the width, at least 1 pixel: 12 for a 256-pixel
            // texture, giving rows and columns at 0, 12, ..., 252 and up to 22 by 22 = 484 points.
            // A grid pixel yields a point only when its alpha exceeds 31. Its coordinates are
            // normalized, with y counted from the bottom row because GetPixels32 returns rows
            // bottom to top. It is weighted by the average alpha within radius dist / 3, which is
            // 4 for a spacing of 12.
            Color32[] pixels = tex.GetPixels32();
            int dist = Mathf.Max(1, tex.width / 20);
            List<Vector3> points = new List<Vector3>();
            int x = 0, y = 0, steps = 0;
            while (y < tex.height)
            {
                while (x < tex.width)
                {
                    var p = pixels[y * tex.width + x];
                    if (p.a > 31)
                    {
                        float avgAlpha = GetAverageAlpha(pixels, x, y, tex, dist / 3);
                        var point = new Vector3((float)x / tex.width, (float)y / tex.height, avgAlpha);
                        points.Add(point);
                    }
                    x += dist;
                }
                x = 0;
                y += dist;
                ++steps;
            }
            return points;
        }

        /// <summary>
        /// Mean alpha, in 0..1, over a square window of the given radius (at least 1) around the
        /// point, clipped to the texture; e.g. radius 4 covers 9 by 9 = 81 pixels inside the
        /// texture but 5 by 9 = 45 at x = 0. The zero fallback is reached only if the window is
        /// empty.
        /// </summary>
        private float GetAverageAlpha(Color32[] pixels, int cx, int cy, Texture2D tex, int samples)
        {
            int sampled =  0;

            samples = Mathf.Max(1, samples);
            int minX = Mathf.Max(0, cx - samples);
            int maxX = Mathf.Min(tex.width - 1, cx + samples);
            int minY = Mathf.Max(0, cy - samples);
            int maxY = Mathf.Min(tex.height - 1, cy + samples);

            float totAlpha = 0.0f;
            for (int j = minY; j <= maxY; ++j)
            {
                for(int k = minX; k <= maxX; ++k)
                {
                    var pixel = pixels[j * tex.width + k];
                    totAlpha += pixel.a/255.0f;
                    sampled++;
                }
            }
            return sampled > 0 ? (totAlpha / sampled) : 0.0f;
        }
    }
}
