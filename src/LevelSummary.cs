/*
 * Shows the end-of-level summary: stars, a passed or failed heading, an animated coin count, a
 * coloured percentage and an optional fail reason, then destroys itself after four seconds.
 * ShowRewardRoutine sets everything up and starts the coin count by setting fields that Update
 * reads each frame. Awake swaps in a replacement background sprite for four game ids.
 */
using System;
using System.Collections;
using Localization;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class LevelSummary : LevelSummaryBase
{
    [SerializeField] private TMP_Text coinsText;
    [SerializeField] private TMP_Text passedText;
    [SerializeField] private StarsAnim starsAnim;

    [SerializeField] private GameObject coinsHolder;
    [SerializeField] private GameObject starsHolder;

    [SerializeField] private TMP_Text percentageText;
    [SerializeField] private TMP_Text failReason;
    [SerializeField] private Gradient percentageGradient;
    [SerializeField] private ShaderVariantCollection shaders;

    private int maxCoins;
    private bool animating;
    private float timer;
    private float coinCountTime;

    [SerializeField] private Image bgImage;
    [SerializeField] private Sprite replacementBackground;

    private void Awake()
    {
        // Without a replacement sprite, the background stays as it is whatever the game id.
        if (replacementBackground == null) {
            return;
        }

        switch (QuateVia.LaunchConfig.Instance.gameID) {
            case QuateVia.GameID.ABC_VEDA_ENGLISH_19:
            case QuateVia.GameID.ABC_VEDA_20:
            case QuateVia.GameID.MITTEN_METSA_27:
            case QuateVia.GameID.MITTEN_METSA_ENGLISH_28:
                bgImage.sprite = replacementBackground;
                bgImage.color = Color.white;
                break;
            default:
                break;
        }
    }

    public override IEnumerator ShowRewardRoutine(GameLevel currentLevel, LevelResultStats resultStats)
    {
        var currentResult = new ProtoPlayedLevelResult((short) resultStats.answersCorrect,
            (short) resultStats.answersWrong);

        LevelStars levelStars;
        // Stars come from the player's saved history; the fallback picks 1 or 2 stars, never 3,
        // because the int Random.Range excludes its maximum.
        if (PlayerHandler.CurrentPlayer != null && currentLevel != null)
        {
            levelStars =
                PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(currentLevel, resultStats.levelPassed,
                    currentResult);
        }
        else
        {
            // in editor without saving results etc
            levelStars = new LevelStars() {maxStars = 3, stars = Random.Range(1, 3)};
        }

        int stars = levelStars.stars;
        int maxStars = levelStars.maxStars;

        // The same flag hides both the stars and the percentage.
        if (!GameSettings.rewardSettings.hideLevelSummaryPercent)
        {
            starsHolder.SetActive(true);
            StartCoroutine(starsAnim.GiveStars(stars, maxStars));
        }

        // Stars are checked first, so any star shows "passed" even if levelPassed is false;
        // "failed" needs a failed run of a level whose intention is LEVEL, and everything else
        // gets "played badly".
        if (stars > 0)
        {
            passedText.text = Language.Get("level_passed");
        }
        else if (!resultStats.levelPassed && currentLevel != null && currentLevel.analysisSettings.levelIntention == LevelIntention.LEVEL)
        {
            passedText.text = Language.Get("level_failed");
            
        } else {
            passedText.text = Language.Get("level_playedBadly");

        }
        passedText.gameObject.SetActive(true);
        passedText.GetComponent<Animation>().Play();
        
        coinsText.text = "0";
        maxCoins = resultStats.rewardCoins;
        if (maxCoins > 0)
        {
            animating = true;
            // The count runs 0.05 s per coin, capped at 1.5 s, e.g. 10 coins take 0.5 s and 40
            // coins 1.5 s; with zero coins animating stays false and the text stays "0".
            coinCountTime = Mathf.Min(1.5f, maxCoins * 0.05f);
        }

        coinsHolder.SetActive(true);
        coinsHolder.GetComponentInChildren<Animation>().Play();

        if (!GameSettings.rewardSettings.hideLevelSummaryPercent)
        {
            float percentage = 0;
            // Guards the division; with no answers the summary shows 0%.
            if (resultStats.answersCorrect + resultStats.answersWrong > 0)
            {
                percentage = (100f * resultStats.answersCorrect) /
                             (resultStats.answersCorrect + resultStats.answersWrong);
            }

            percentageText.text = string.Format("{0}%", (Mathf.RoundToInt(percentage)));

            // Maps 50% to 100% onto 0 to 1 of the gradient; Lerp clamps, so 75% gives 0.5 and 40%
            // gives -0.2 clamped to 0.
            var gradientt = Mathf.Lerp(0f, 1f, (percentage - 50f) * 2 / 100);
            percentageText.color = percentageGradient.Evaluate(gradientt);
            percentageText.gameObject.SetActive(true);
        }

        if (!GameSettings.rewardSettings.hideLevelSummaryDetails)
        {
            if (!string.IsNullOrEmpty(resultStats.failReason))
            {
                failReason.gameObject.SetActive(true);
                failReason.text = resultStats.failReason;
            }
            else
            {
                failReason.gameObject.SetActive(false);
            }
        }
        else
        {
            failReason.gameObject.SetActive(false);
        }

        // The coin count lasts at most 1.5 s, so it finishes well before the summary is destroyed.
        yield return new WaitForSeconds(4f);
        Destroy(gameObject);
    }

    private void Update()
    {
        if (animating)
        {
            timer += Time.deltaTime;
            // E.g. 20 coins over 1 s at timer 0.5 shows 10; the Min holds the count at 20 when the
            // last frame overshoots the time.
            var coinCount = Mathf.Min((int) (timer / coinCountTime * maxCoins), maxCoins);
            coinsText.SetText("{0}", coinCount);
            if (timer >= coinCountTime)
            {
                // Reset so a later count starts from zero.
                timer = 0;
                animating = false;
            }
        }
    }

    public override void PreloadShaders()
    {
        // Warm-up runs only while the collection is not yet warmed up.
        if (shaders != null && !shaders.isWarmedUp) shaders.WarmUp();
    }
}
