/*
 * Eases a set of blend-shape weights toward a named expression and writes them to a head mesh and
 * an eyebrow mesh every frame. Setting CurrentExpression fetches target weights from
 * expressionsData, snapshots the current weights as the start and restarts the transition.
 * LateUpdate advances it with SmoothStep, pushes the weights and counts expressionTime down to
 * clear the expression. Awake must run first to size the weight arrays.
 */
using System;
using System.Runtime.CompilerServices;
using Candlelight;
using UnityEngine;

namespace QuateVia.avatar
{
    public class NewAvatarExpressions : BaseAvatarExpressions
    {
        private string _currentExpression;

        /// <summary>
        /// A new expression is taken only after the current one has shown this many seconds;
        /// clearing (a null or empty name) and timing out always apply.
        /// </summary>
        public float minExpressionDuration = 0f;

        /// <summary>
        /// Starts at float.MinValue so the first named expression is never blocked by
        /// minExpressionDuration.
        /// </summary>
        private float expressionSetTime = float.MinValue;

        public override void SetCurrentExpression(string expressionName, float holdForSeconds)
        {
            if (!String.IsNullOrEmpty(expressionName))
            {
                if (Time.time - expressionSetTime < minExpressionDuration)
                {
                    return;
                }
                expressionSetTime = Time.time;
            }
            CurrentExpression = expressionName;

            // Only a named expression restarts the countdown; a cleared name or holdExpression
            // leaves expressionTime as it was.
            if (!holdExpression && !String.IsNullOrEmpty(expressionName))
            {
                expressionTime = holdForSeconds;
            }
        }
        
        public override void SetCurrentExpression(string expressionName)
        {
            SetCurrentExpression(expressionName, DEFAULT_EXPRESSION_DURATION);
        }

        private float[] currentShapeValues;
        private float[] targetShapeValues;
        private float[] previousShapeValues;

        private float transitionTime;
        private float transitionDuration;
        
        [SerializeField] 
        [PropertyBackingField("ExpressionScale", typeof(RangeAttribute), 0.0f, 1.0f)]
        private float _expressionScale = 1.0f;
        
        public float ExpressionScale
        {
            get
            {
                return _expressionScale;
            }
            set
            {
                _expressionScale = Mathf.Clamp01(value);
            }
        }

        public float expressionTransitionTime = 0.25f;

        [SerializeField]
        private SkinnedMeshRenderer headMesh;
        [SerializeField]
        private SkinnedMeshRenderer eyeBrowMesh;

        private SkinnedMeshRenderer[] skins;
        [SerializeField]
        [Space]
        private AvatarExpressionsData expressionsData;

        public string CurrentExpression
        {
            get
            {
                return _currentExpression;
            }
            set
            {
                _currentExpression = value;
                if (expressionsData != null)
                {
                    expressionsData.GetBlendShapeValues(value, ref targetShapeValues, true);
                    // Starting from the current values lets an interrupted transition continue
                    // from the face's present pose instead of jumping.
                    for (int i = 0; i < previousShapeValues.Length; i++)
                    {
                        previousShapeValues[i] = currentShapeValues[i];
                    }
                }
                transitionTime = 0;
                // The 0.01 s floor keeps the division in LateUpdate from hitting zero when
                // expressionTransitionTime is 0 or negative.
                transitionDuration = Mathf.Max(0.01f, expressionTransitionTime);
            }
        }

        void Awake()
        {
            skins = new SkinnedMeshRenderer[] { headMesh, eyeBrowMesh };

            // One enum value is left out of the count; UpdateSkins reads indices 0 to 6, so
            // BlendShape needs at least eight values.
            int numBlendShapes = System.Enum.GetValues(typeof(BlendShape)).Length -1;
            currentShapeValues = new float[numBlendShapes];
            targetShapeValues = new float[numBlendShapes];
            previousShapeValues = new float[numBlendShapes];
        }

        private void UpdateSkins()
        {
            float expressionBlendValueScaler = 100 * ExpressionScale;
            for (int i = 0; i < skins.Length; i++)
            {
                SkinnedMeshRenderer skin = skins[i];;
                if (skin != null)
                {
                    // Weight i goes to blend shape i+1 on the head and i on the eyebrows, e.g.
                    // currentShapeValues[0] lands on head index 1 and eyebrow index 0; a weight of
                    // 0.5 with ExpressionScale 1 becomes 50.
                    int eyebrowsOffset = i == 0 ? 0 : -1;

                    skin.SetBlendShapeWeight(1 + eyebrowsOffset, currentShapeValues[0] * expressionBlendValueScaler);
                    skin.SetBlendShapeWeight(2 + eyebrowsOffset, currentShapeValues[1] * expressionBlendValueScaler);
                    skin.SetBlendShapeWeight(3 + eyebrowsOffset, currentShapeValues[2] * expressionBlendValueScaler);
                    skin.SetBlendShapeWeight(4 + eyebrowsOffset, currentShapeValues[3] * expressionBlendValueScaler);
                    skin.SetBlendShapeWeight(5 + eyebrowsOffset, currentShapeValues[4] * expressionBlendValueScaler);
                    skin.SetBlendShapeWeight(6 + eyebrowsOffset, currentShapeValues[5] * expressionBlendValueScaler);
                    skin.SetBlendShapeWeight(7 + eyebrowsOffset, currentShapeValues[6] * expressionBlendValueScaler);
                }
            }
        }

        void LateUpdate()
        {
            if (transitionTime < transitionDuration)
            {
                transitionTime += Time.deltaTime;

                // On the last step t can pass 1, e.g. 0.27 / 0.25 = 1.08, which SmoothStep clamps
                // so the weights land exactly on the target.
                float t = transitionTime / transitionDuration;
                
                for (int i = 0; i < currentShapeValues.Length; i++)
                {
                    currentShapeValues[i] = Mathf.SmoothStep(previousShapeValues[i], targetShapeValues[i], t);
                }
            }

            UpdateSkins();

            if (!holdExpression && expressionTime > 0)
            {
                expressionTime -= Time.deltaTime;

                if (expressionTime <= 0)
                {
                    // Clearing goes through the setter, so it starts a normal transition toward
                    // whatever expressionsData returns for a null name.
                    CurrentExpression = null;
                }
            }
        }

        private float expressionTime = 0.0f;
    }
}
