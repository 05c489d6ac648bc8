/*
 * Unity component holding a ball image plus letter and percentage texts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player.alerts
{
    public class LetterMistakePair : MonoBehaviour
    {
        public Image ballImage;
        public TMP_Text letterText;
        public TMP_Text percentageText;
    }
}
