/*
 * Drives one level button in a level selector that shows stars. StartLevel plays the click sound
 * and hands the level to the active BaseLevelSelector. ShowStars first calls SetStarsVisible to
 * pick the star layout, then colours the stars by the earned count. When every star is earned, it
 * turns on each star's glow and registers it with a PulseAnimationSynched in a parent. The code
 * expects at least three star images, and each must have its glow as child 0.
 */
using QuateVia;
using QuateVia.Analysis;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;
using SaveDataSerializer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars {
    public class StarsLevelButton : MonoBehaviour {
        public Image levelIcon;
        public GameObject starsPanel;
        public Image[] stars;
        public GameObject lockIcon;
        public TextMeshProUGUI levelNumber;
        public TextMeshProUGUI timesPlayedText;
        public Button button;
        public GameObject tutorialArrow;
        /// <summary>
        /// Must be set before StartLevel, which passes it on as it is.
        /// </summary>
        public GameLevel level { get; set; }

        public LevelStars levelStars;

        public Color starBrightColor = Color.white;
        public Color starDimColor = Color.gray;

        public void StartLevel() {
            SoundEngine.Instance.PlayClickEffect();

            GameModule.FindModule<BaseLevelSelector>().StartLevel(level);
        }

        public void SetStarsVisible(LevelStars levelStars) {
            // A level with one star shows only the middle image; any other maxStars shows all
            // three.
            if (levelStars.maxStars == 1) {
                stars[0].gameObject.SetActive(false);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(false);
            } else {
                stars[0].gameObject.SetActive(true);
                stars[1].gameObject.SetActive(true);
                stars[2].gameObject.SetActive(true);
            }
        }

        public void ShowStars(LevelStars levelStars) {
            SetStarsVisible(levelStars);
            
            if (levelStars.maxStars == 1) {
                // Bright means the star is earned. For example, with 2 of 3 stars, stars 0 and 1
                // are bright and star 2 is dim.
                stars[1].color = levelStars.stars >= 1 ? starBrightColor : starDimColor;
            } else {
                stars[0].color = levelStars.stars >= 1 ? starBrightColor : starDimColor;
                stars[1].color = levelStars.stars >= 2 ? starBrightColor : starDimColor;
                stars[2].color = levelStars.stars >= 3 ? starBrightColor : starDimColor;
            }

            if (levelStars.HasAllStars) {
                PulseAnimationSynched pulse = GetComponentInParent<PulseAnimationSynched>();
                // With no pulse component in a parent, the glows are neither shown nor hidden, so
                // they keep their earlier state.
                if (pulse != null) {
                    if (levelStars.maxStars == 1) {
                        ShowStarGlow(stars[1].transform, pulse);
                    } else {
                        ShowStarGlow(stars[0].transform, pulse);
                        ShowStarGlow(stars[1].transform, pulse);
                        ShowStarGlow(stars[2].transform, pulse);
                    }
                }
            } else {
                // Hides the glow on all three images, including ones hidden by a single-star
                // layout.
                stars[0].transform.GetChild(0).gameObject.SetActive(false);
                stars[1].transform.GetChild(0).gameObject.SetActive(false);
                stars[2].transform.GetChild(0).gameObject.SetActive(false);
            }
            
        }
        
        public void ShowStarGlow(Transform starTransform, PulseAnimationSynched pulse) {
            // Assumes the glow is the star's first child; it is switched on before being handed to
            // the pulse animation.
            Transform starGlow = starTransform.GetChild(0);
            starGlow.gameObject.SetActive(true);
            pulse.AddTarget(starGlow);
        }
    }
}
