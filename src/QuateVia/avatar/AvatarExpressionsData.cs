/*
 * An asset that maps named avatar expressions to blend shape weights between 0 and 1.
 * GetBlendShapeValues zeroes the caller's array, then copies in the weights of the first
 * expression whose name matches, so any shape the expression does not list ends at 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
    [CreateAssetMenu]
    public class AvatarExpressionsData : ScriptableObject
    {
        [Serializable]
        public struct BlendShapeValue
        {
            public BlendShape shape;
            [Range(0, 1)]
            public float value;
        }

        [Serializable]
        public struct ExpressionData
        {            
            public string expression;
            public List<BlendShapeValue> shapeValues;
        }

        public List<ExpressionData> expressions;

        internal bool GetBlendShapeValues(string expressionName, ref float[] targetShapeValues, bool needToExist = true)
        {
            // Make sure we start clearing all previous values:
            for (int j = 0; j < targetShapeValues.Length; ++j)
            {
                targetShapeValues[j] = 0f;
            }

            // Didn't search for any specific expressions, e.g. the empty expression: Only nulling all shapes
            if (string.IsNullOrEmpty(expressionName))
                return true;
            
            foreach (ExpressionData expressionData in expressions)
            {
                // Only the first matching entry is used, and it returns true even when it lists no
                // shapes.
                if (expressionData.expression.EqualsIgnoreCase(expressionName))
                {
                    if (expressionData.shapeValues != null && expressionData.shapeValues.Count > 0)
                    {
                        foreach (BlendShapeValue shapeValue in expressionData.shapeValues)
                        {
                            // Shape values are offset by one: a BlendShape worth 3 writes slot 2,
                            // so the array needs at least as many slots as the largest shape
                            // value.
                            targetShapeValues[(int)shapeValue.shape-1] = shapeValue.value;
                        }
                    }

                    return true;
                }
            }

            if (needToExist)
            {
                Debug.LogWarning("Didn't find avatar expression named '" + expressionName + "'.." );   
            }

            return false;
        }
    }
}
