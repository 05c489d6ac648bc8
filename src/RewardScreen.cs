/*
 * Runs the end-of-level reward screen from results kept in static fields: correctCount and
 * wrongCount fill the texts and coins sets the coin stack. Awake fills any unassigned references
 * by scene lookups, and Start reads them, shows the totals and starts PlayCoinCounting. That
 * coroutine adds the coins to the counter with sound and a fade per coin, switches the avatar
 * between counting, dancing and a happier face, then after a pause calls ExitModule. ExitModule
 * disables the GUI buttons and hands control to the next module.
 */
using System.Collections;
using QuateVia;
using QuateVia.avatar;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

public class RewardScreen : GameModule
{
    public static int correctCount = 0;
    public static int wrongCount = 0;
    public static int coins = 0;
    public static bool levelWasPassed = false;

    [SerializeField]
    private Text correctCounterText;
    [SerializeField]
    private Text wrongCounterText;
    [SerializeField]
    private CoinStacker coinStacker;
    [SerializeField]
    private CoinCounterNew coinCounter;
    [SerializeField]
    private AudioClip[] coinSounds;
    [SerializeField]
    private PlayerAvatar avatar;

    private Animator avatarAnimator;

    private static readonly int avatarAnimatorCountingBooleanId = Animator.StringToHash("Counting Coins");
    private static readonly int avatarAnimatorDancingBooleanId = Animator.StringToHash("Dance After Coin Counting");

    /// <summary>
    /// Buttons are disabled before the next module starts, and the method always reports success by
    /// returning true.
    /// </summary>
    public override bool ExitModule()
    {
        DisableGUIButtons();
        GameHandler.Instance.StartNextModule();
        return true;
    }

    private void Awake()
    {
        if (correctCounterText == null)
        {
            correctCounterText = GameObject.Find("Correct Counter").GetComponent<Text>();
        }
        if (wrongCounterText == null)
        {
            wrongCounterText = GameObject.Find("Wrong Counter").GetComponent<Text>();
        }
        if (coinStacker == null)
        {
            coinStacker = GameObject.Find("Coins").GetComponent<CoinStacker>();
        }
        if (coinCounter == null)
        {
            coinCounter = FindObjectOfType<CoinCounterNew>();
        }
        if (avatar == null)
        {
            avatar = FindObjectOfType<PlayerAvatar>();
        }
    }

    /// <summary>
    /// Relies on Awake having filled any missing references; the player's current coin total goes
    /// to the counter, and the earned coins go to the stack.
    /// </summary>
    private void Start()
    {
        avatarAnimator = avatar.ModelInstance.GetComponent<Animator>();
        wrongCounterText.text = wrongCount.ToString();
        correctCounterText.text = correctCount.ToString();

        coinCounter.showChangeIndicator = false;
        coinCounter.CoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        coinStacker.CoinCount = coins;
        Debug.Log("Reward screen coin count: " + coins.ToString());

        StartCoroutine(PlayCoinCounting(1));
    }

    /// <summary>
    /// Each loop pass adds a coin to the counter only on a batch boundary or on the last coin. With
    /// frequency 3 and 7 coins, passes i=2 and i=5 add 3 each and the last pass, i=6, adds 7 % 3 =
    /// 1, for 7 in total. With frequency 1 the else branch adds 1 on every pass.
    /// </summary>
    private IEnumerator PlayCoinCounting(int coinCounterUpdateFrequency)
    {
        // Values below 1 are raised to 1 so the modulo below never divides by zero.
        coinCounterUpdateFrequency = Mathf.Max(1, coinCounterUpdateFrequency);

        yield return new WaitForSeconds(1);

        if (coins > 0)
        {
            avatarAnimator.SetBool(avatarAnimatorCountingBooleanId, true);
            coinCounter.showChangeIndicator = true;

            for (int i = 0; i < coins; ++i)
            {
                int coinDiff = 0;

                if (i == coins-1 && coinCounterUpdateFrequency > 1)
                {
                    coinDiff = (i + 1) % coinCounterUpdateFrequency;
                }
                else if ((i + 1) % coinCounterUpdateFrequency == 0)
                {
                    coinDiff = coinCounterUpdateFrequency;
                }
                if (coinDiff != 0)
                {
                    coinCounter.ChangeCounter(coinDiff);
                }
                PlayCoinSound();

                // Waiting for each fade to finish paces the count, one coin at a time.
                yield return StartCoroutine(coinStacker.FadeCoins(1, 0.2f));
            }
            // The dance flag is set from levelWasPassed before the counting flag is cleared.
            avatarAnimator.SetBool(avatarAnimatorDancingBooleanId, levelWasPassed);
            avatarAnimator.SetBool(avatarAnimatorCountingBooleanId, false);

            QuateVia.avatar.AvatarExpressions face = avatar.GetComponent<QuateVia.avatar.AvatarExpressions>();
            if (face != null)
            {
                FloatTweenProperty happiness = new FloatTweenProperty(face, "Happiness", 1, false);
                GoKitLite.instance.propertyTween(happiness, 0.8F).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            }
        }
        else
        {
            // With no earned coins, a "+0" indicator is shown instead of the counting animation.
            yield return StartCoroutine(coinCounter.ShowCoinIndicator(coinCounter.coinCounter.transform, "+0"));
        }

        QuateVia.avatar.EyeFollower eyes = avatar.GetComponent<QuateVia.avatar.EyeFollower>();
        if (eyes != null)
        {
            eyes.lookAt = Camera.main.transform;
        }

        yield return new WaitForSeconds(3);

        ExitModule();
    }

    private void PlayCoinSound()
    {
        if (coinSounds != null && coinSounds.Length > 0)
        {
            AudioClip clip = coinSounds[RandRange.RandInt(0, coinSounds.Length)];
            SoundEngine.Instance.Play(clip);
        }
    }

    /// <summary>
    /// With the test robot active, the exit button is clicked at once so the screen is skipped.
    /// </summary>
    internal override void SetTestRobotActive(bool testRobotActive)
    {
        base.SetTestRobotActive(testRobotActive);
        if (testRobotActive)
        {
            ExitModule modButton = exitButton.GetComponent<ExitModule>();
            if (modButton != null)
            {
                modButton.OnClick();
            }
        }
    }
}
