/*
 * Shows the end-of-level summary: stars, a pass or fail line, a counting coin total, an answer
 * percentage and an optional fail reason, then destroys itself. Awake decides by game ID whether
 * the pass text is hidden or the background replaced, and Start warms up shaders.
 * ShowSummaryRoutine fills the UI and starts the coin count, which Update advances each frame
 * through the shared animating, timer, coinCountTime and maxCoins fields. The routine waits for
 * feedback sound to end and a minimum delay before destroying the object.
 */
using Analysis;
using QuateVia.Analysis;
using QuateVia.adaptation;
using GraphoGame.games;
using QuateVia.game;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.levels;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;
using QuateVia.Protobuf.Player;
using UnityEngine.UI;
using UnityEngine.Serialization;
using GraphoGame.scenes;
using Localization;

namespace QuateVia.ingame.levelsummary
{
    public class LevelSummary : LevelSummaryBase
    {
        [SerializeField]
        TMP_Text coinsText;
        [SerializeField]
        TMP_Text passedText;
        [SerializeField]
        StarsAnim starsAnim;
        [SerializeField]
        GameObject coinsHolder;
        [SerializeField]
        GameObject starsHolder;
        [SerializeField]
        TMP_Text percentageText;
        [SerializeField]
        TMP_Text failReason;
        [SerializeField]
        Gradient percentageGradient;
        [SerializeField]
        ShaderVariantCollection shaders;

        int maxCoins;
        /// <summary>
        /// ShowSummaryRoutine sets this, and Update clears it once timer reaches coinCountTime.
        /// </summary>
        bool animating;
        float timer;
        /// <summary>
        /// Length in seconds of the coin count-up; it stays zero when no coins are awarded.
        /// </summary>
        float coinCountTime;

        /// <summary>
        /// Defaults to true; Awake turns it off for the game IDs listed there.
        /// </summary>
        bool showPassedText = true;

        [SerializeField]
        Image bgImage;
        [SerializeField]
        Sprite replacementBackground;

        void Awake()
        {
            switch (LaunchConfig.Instance.gameID)
            {
                case GameID.FindGroupMembers_Audio:
                case GameID.FindGroupMembers_Mixed:
                case GameID.FindGroupMembers_Text:
                case GameID.SpellingGame:
                case GameID.SpellingGame_Audio:
                case GameID.SpellingGame_AudioMixed:
                case GameID.SpellingGame_AudioText:
                case GameID.SpellingGame_AudioTextMixed:
                case GameID.SpellingGame_Mixed:
                case GameID.SpellingGame_Text:
                case GameID.LetterTracing1:
                case GameID.BeatGame:
                    showPassedText = false;
                    break;
                case GameID.PictureIdentificationGame:
                case GameID.PictureIdentificationGame_BonusGame:
                case GameID.PictureIdentificationAudioGame:
                case GameID.PictureIdentificationAudioGame_BonusGame:

                    // Only these picture identification games swap the background, and only when a
                    // replacement sprite is assigned. The color is reset to white so the sprite
                    // shows untinted.
                    if (replacementBackground != null)
                    {
                        bgImage.sprite = replacementBackground;
                        bgImage.color = Color.white;
                    }
                    break;

                default:
                    break;
            }

        }

        // Use this for initialization
        void Start()
        {
            PreloadShaders();
        }

        public override IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats)
        {
            // Answer counts are narrowed to short to build the result record passed to
            // GetLevelStars.
            var currentResult = new ProtoPlayedLevelResult((short)resultStats.answersCorrect, (short)resultStats.answersWrong, -1);

            LevelStars levelStars;
            if (PlayerHandler.CurrentPlayer != null && currentLevel != null)
                levelStars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(currentLevel, resultStats.levelPassed, currentResult);
            else // single/debug mode
            {
                // Without a player or level, stars are random out of 3: 1 to 3 when passed, since
                // the integer Random.Range excludes its upper bound, and 0 otherwise.
                levelStars = new LevelStars()
                {
                    maxStars = 3,
                    stars = resultStats.levelPassed ? Random.Range(1, 4) : 0
                };
            }

            int numStars = levelStars.stars;
            int maxStars = levelStars.maxStars;

            if (!game.GameSettings.rewardSettings.hideLevelSummaryPercent)
            {
                starsHolder.SetActive(true);

                StartCoroutine(starsAnim.GiveStars(numStars, maxStars));
            }

            if (showPassedText)
            {
                // Any star shows the passed text. The failed text appears only for unpassed
                // assessment levels, and every other case gets the played-badly text.
                if (numStars > 0)
                {
                    passedText.text = Language.Get("level_passed");
                }
                else if (!resultStats.levelPassed && currentLevel != null && currentLevel.analysisSettings.levelIntention == LevelIntention.Assessment)
                {
                    passedText.text = Language.Get("level_failed");
                }
                else
                {
                    passedText.text = Language.Get("level_playedBadly");
                }

                passedText.gameObject.SetActive(true);
                passedText.GetComponent<Animation>().Play();
            }
            else
            {
                passedText.gameObject.SetActive(false);
            }


            coinsText.text = "0";
            maxCoins = resultStats.rewardCoins;

            if (maxCoins > 0)
            {
                animating = true;
                // The count-up lasts 0.05 s per coin, capped at 1.5 s: 10 coins take 0.5 s, and 30
                // or more take 1.5 s.
                coinCountTime = Mathf.Min(1.5f, 0.05f * maxCoins);
            }

            coinsHolder.SetActive(true);
            coinsHolder.GetComponentInChildren<Animation>().Play();

            // Feedback is delayed until the coin count ends plus a quarter second, which is 0.25 s
            // when coinCountTime is zero.
            PlayGenericFeedback(resultStats, numStars, maxStars, coinCountTime + 0.25f);

            if (!game.GameSettings.rewardSettings.hideLevelSummaryPercent)
            {
                float ratio = 0;            
                // This guard makes a level with no answers show 0% instead of dividing by zero.
                if (resultStats.answersCorrect + resultStats.answersWrong > 0)
                {
                    ratio = (100.0f * resultStats.answersCorrect / (resultStats.answersCorrect + resultStats.answersWrong));               
                }
                percentageText.text = string.Format("{0}%", Mathf.RoundToInt(ratio));

                // Maps 50% to gradient position 0 and 100% to 1, and Lerp clamps anything below
                // 50% to 0. For example, 75% gives (25*2)/100 = 0.5.
                float gradientPosition = Mathf.Lerp(0, 1, ((ratio - 50) * 2) / 100);

                percentageText.color = percentageGradient.Evaluate(gradientPosition);
                percentageText.gameObject.SetActive(true);
            }

            if (!game.GameSettings.rewardSettings.hideLevelSummaryDetails)
            {
                if (!string.IsNullOrEmpty(resultStats.failReason))
                {
                    failReason.gameObject.SetActive(true);
                    failReason.text = resultStats.failReason;
                }
                else
                    failReason.gameObject.SetActive(false);
            }
            else
            {
                failReason.gameObject.SetActive(false);
            }


            // The 4 s budget shrinks by the unscaled time spent waiting for feedback, and at least
            // 1.5 s is waited afterwards. For example, 3 s of feedback leaves max(1.5, 1) = 1.5 s.
            float waitTime = 4;
            // make sure that feedback won't be cut
            while (feedbackSoundIsPlaying)
            {
                waitTime -= Time.unscaledDeltaTime;
                yield return null;
            }

            yield return new WaitForSeconds(Mathf.Max(1.5f, waitTime));
            Destroy(gameObject);
        }

        void Update()
        {
            if (animating)
            {
                timer += Time.deltaTime;

                // The shown count grows linearly with time: with maxCoins 20 and coinCountTime 1
                // s, it shows 10 after 0.5 s. Min keeps the last frame from going past the total.
                int valueTarget = Mathf.Min((int)(timer / coinCountTime * maxCoins), maxCoins);

                coinsText.SetText("{0}", valueTarget);

                if (timer >= coinCountTime)
                {
                    timer = 0;
                    animating = false;
                }
            }
        }

        void PreloadShaders()
        {
            // Warms up the assigned collection once so its shader variants are compiled before the
            // summary animates.
            if (shaders != null && !shaders.isWarmedUp)
                shaders.WarmUp();
        }
    }
}
