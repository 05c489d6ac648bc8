// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine;

namespace TMPro
{
    /// <summary>Finds the link or word of a text under a screen position, from the text's layout.</summary>
    public static class TMP_TextUtilities
    {
        /// <summary>The index in textInfo.linkInfo of the link whose characters contain the position, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 local;
            if (!ScreenToLocal(text, position, camera, out local))
            {
                return -1;
            }
            TMP_TextInfo info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                for (int j = 0; j < link.linkTextLength; j++)
                {
                    int index = link.linkTextfirstCharacterIndex + j;
                    if (index < info.characterCount && Contains(info.characterInfo[index], local))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>The index in textInfo.wordInfo of the word nearest the position (0 distance inside it), or -1 without words.</summary>
        public static int FindNearestWord(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 local;
            if (!ScreenToLocal(text, position, camera, out local))
            {
                return -1;
            }
            TMP_TextInfo info = text.textInfo;
            float best = float.PositiveInfinity;
            int bestIndex = -1;
            for (int i = 0; i < info.wordCount; i++)
            {
                TMP_WordInfo word = info.wordInfo[i];
                for (int j = 0; j < word.characterCount; j++)
                {
                    int index = word.firstCharacterIndex + j;
                    if (index >= info.characterCount)
                    {
                        break;
                    }
                    TMP_CharacterInfo c = info.characterInfo[index];
                    if (Contains(c, local))
                    {
                        return i;
                    }
                    float dx = Mathf.Max(Mathf.Max(c.bottomLeft.x - local.x, 0f), local.x - c.topRight.x);
                    float dy = Mathf.Max(Mathf.Max(c.bottomLeft.y - local.y, 0f), local.y - c.topRight.y);
                    float distance = dx * dx + dy * dy;
                    if (distance < best)
                    {
                        best = distance;
                        bestIndex = i;
                    }
                }
            }
            return bestIndex;
        }

        private static bool Contains(TMP_CharacterInfo c, Vector3 local)
        {
            return local.x >= c.bottomLeft.x && local.x <= c.topRight.x && local.y >= c.bottomLeft.y && local.y <= c.topRight.y;
        }

        /// <summary>The screen position in the text's local coordinates (through the camera when there is one).</summary>
        private static bool ScreenToLocal(TMP_Text text, Vector3 position, Camera camera, out Vector3 local)
        {
            local = Vector3.zero;
            RectTransform rt = text.rectTransform;
            if (rt == null)
            {
                return false;
            }
            Vector3 world;
            if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, position, camera, out world))
            {
                return false;
            }
            local = rt.InverseTransformPoint(world);
            return true;
        }
    }
}
