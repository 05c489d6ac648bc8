using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace QuateVia.ingame {

    public class ItemTextResizer {
        public ItemTextResizer() {
        }

        /// <summary>
        /// Resizes given text game objects to match the size of the widest one on horizontal direction.
        /// It's almost always smarter to use the TMPro-baked function, e.g. <code>NormalizeTextSizeTMP()</code>.
        /// </summary>
        /// <param name="textObjects">List of objects that contain TMP_Text components. Null objects are allowed.</param>
        internal static void NormalizeTextSize<T>(IList<T> textObjects) where T : MonoBehaviour {
            var tmpTexts = new List<TMP_Text>();
            for (int i = 0; i < textObjects.Count; ++i) {
                if (textObjects[i] == null) {
                    continue;
                }
                GameObject obj = textObjects[i].gameObject;
                var tmp = obj.GetComponentInChildrenRecursive<TMP_Text>();
                if (tmp != null) {
                    tmpTexts.Add(tmp);
                }
            }
            NormalizeTextSizeTMP(tmpTexts);
        }

        /// <summary>
        /// Resizes given texts to match the size of the widest one on horizontal direction.
        /// </summary>
        /// <param name="texts">List of TMP_Text components.</param>
        internal static void NormalizeTextSizeTMP(IList<TMP_Text> texts, bool applyWeight = true) {
            // Null is rejected outright, and an empty list returns before any text is touched.
            if (texts == null) {
                throw new ArgumentNullException(nameof(texts) + " must not be null");
            }
            if (texts.Count == 0) {
                return;
            }
            
            // A long label with a space turns on word wrapping for every text, so all labels
            // measure and render the same way.
            bool hasMultiLinedWords = false;
            foreach (var text in texts) {
                if (text.text.Length >= 9 && text.text.Contains(" ")) {
                    hasMultiLinedWords = true;
                    break;
                }
            }
            
            float largestWidth = 0;
            float fixedFontSize = 0;
            int maxChars = 0;
            TMP_Text largestTxt = null;
            for (var i = 0; i < texts.Count; ++i) {
                var tmpText = texts[i];
                
                // disabling mesh building to save performance
                tmpText.renderMode = TextRenderFlags.DontRender;
                tmpText.enableWordWrapping = hasMultiLinedWords;
                tmpText.enableAutoSizing = false;
                tmpText.fontSize = tmpText.fontSizeMin;
                var preferred = tmpText.GetPreferredValues();
                var prefW = preferred.x;
                // The forced mesh update fills textInfo, which the character count below reads.
                tmpText.ForceMeshUpdate();
                if (prefW > largestWidth) {
                    largestWidth = prefW;
                    largestTxt = tmpText;
                }
                if (tmpText.textInfo.characterCount > maxChars) {
                    maxChars = tmpText.textInfo.characterCount;
                }
            }
            // This is reached only when every preferred width is zero or less.
            if (largestTxt == null) {
                Debug.LogError("Didn't find largest text!");
                return;
            }

            // enable auto sizing for the largest text temporarily to get the optimal font size for it
            largestTxt.enableAutoSizing = true;
            largestTxt.renderMode = TextRenderFlags.DontRender;
            largestTxt.ForceMeshUpdate(true);
            fixedFontSize = largestTxt.fontSize;
            largestTxt.enableAutoSizing = false;

            // The weight is applied once to every text. For example, with 4 characters at most and
            // a fitted size of 40, all texts get 32.
            float weight = applyWeight ? GetFontWeight(maxChars) : 1f;

            for (var i = 0; i < texts.Count; ++i) {
                var tmpText = texts[i];
                // Rendering is switched back on here because every text was set to DontRender
                // while it was measured.
                tmpText.renderMode = TextRenderFlags.Render; // enabling render wasn't included in performance boost, so this'll be quick.
                tmpText.fontSize = fixedFontSize * weight;
            }
        }

        /// <summary>
        /// Returns the optinal font weight for given max amount of letters in the items.
        /// </summary>
        /// <param name="maxLetters">Length of the longest word</param>
        private static float GetFontWeight(int maxLetters) {
            // Counts of 0 or 1 keep the full size of 1.
            float weight = 1f;
            if (maxLetters >= 5) {
                weight = 0.9f;
            }
            else if (maxLetters >= 4) {
                weight = 0.8f;
            }
            else if (maxLetters >= 3) {
                weight = 0.8f;
            }
            else if (maxLetters >= 2) {
                weight = 0.9f;
            }
            return weight;
        }
    }
}
