using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls display of bonus coin and event logic
/// </summary>
public class CoinBonus : MonoBehaviour {

    /// <summary>
    /// Reference to coin UI object
    /// </summary>
    [SerializeField]
    private RectTransform coinMarker;

    [SerializeField]
    private AudioClip bonusSound;

    [SerializeField]
    private AudioClip bonusLostSound;

    /// <summary>
    /// Coin bonus text UI reference
    /// </summary>
    private Text bonusText;

    /// <summary>
    /// Score value of the coin bonus (defaults to 20)
    /// </summary>
    private int coinBonusValue = 20;

    /// <summary>
    /// The default limit of 2 does not update coinBonusValue until BonusLimit is assigned.
    /// </summary>
    private int _bonusLimit = 2;

    bool bonusAvailable = true;

    void Awake()
    {
        // Without an assigned marker, a child named "CoinMarker" is required, and that marker must
        // have a "Text" child.
        if(coinMarker == null)
        {
            // Try to find child with default name
            coinMarker = (RectTransform) transform.Find("CoinMarker");
        }
        coinMarker.gameObject.SetActive(true);
        bonusText = coinMarker.Find("Text").GetComponent<Text>();
    }

    /// <summary>
    /// Gets or sets the coin bonus value and shows it next to the coin
    /// </summary>
    /// <value>The coin bonus value.</value>
    public int CoinBonusValue
    {
        get { return coinBonusValue; }
        set
        {
            this.coinBonusValue = value;
            this.bonusText.text = "+" + this.coinBonusValue.ToString();
        }
    }

    /// <summary>
    /// Sets coin bonus X position based on current game score and game objective
    /// </summary>
    /// <param name="maxValue">Maximum possible game score</param>
    public void PositionCoin(int maxValue)
    {
        if (bonusAvailable)
        {
            // The limit is clamped to the score range. For example, a limit of 5 with maxValue 10
            // in a 200-wide frame puts the coin at x = 100.
            int score = Mathf.Clamp(this.BonusLimit, 0, maxValue);
            // Local to bonus frame
            var bonusFrame = (RectTransform) transform;
            float w = bonusFrame.rect.width;

            // The Coin Marker's anchor points are left, bottom (left)
            Vector2 markerPos = this.coinMarker.anchoredPosition;
            markerPos.x =  ((float)score) / maxValue * w;

            // Reposition marker
            this.coinMarker.anchoredPosition = markerPos;
        }
    }

    /// <summary>
    /// Sets coin bonus visibility. The visibility has to be turned off if the game is about to exit.
    /// </summary>
    /// <value><c>true</c> if show coin bonus; otherwise, <c>false</c>.</value>
    public bool ShowBonusValue
    {
        get { return bonusText.gameObject.activeSelf; }
        set { this.bonusText.gameObject.SetActive(value); }
    }
    
    /// <summary>
    /// Sets the bonus limit and updates coin bonus value accordingly
    /// </summary>
    /// <value>The bonus limit, in correct answers.</value>
    public int BonusLimit
    {
        get { return _bonusLimit; }
        set
        {
            this._bonusLimit = value;
            // The displayed value is the score jump at the limit. With a limit of 5 the scaler is
            // 4: 36 − 16 = 20. For positive limits this gives 20, and for a limit of zero or less
            // it gives 0.
            this.CoinBonusValue = GetCoinScore(value, value) - GetCoinScore(value-1, value);
        }
    }

    /// <summary>
    /// Updates coin, if current value is equal to bonus value, the coin starts to rise up
    /// </summary>
    /// <param name="CurrentValue">Current value of the game</param>
    public void UpdateCorrect(int CurrentValue)
    {
        // The bonus triggers only when the score equals the limit exactly, and only once.
        if(CurrentValue == this.BonusLimit && bonusAvailable)
        {
            // Cleared before the marker is destroyed, so PositionCoin and the update methods stop
            // touching the marker afterwards.
            bonusAvailable = false;
            if (bonusSound != null)
            {
                SoundEngine.Instance.Play(bonusSound);
            }
            float duration = 1.0f;
            GoKitLite.instance.localPositionTo(coinMarker, duration, coinMarker.localPosition + Vector3.up * coinMarker.rect.height * 3).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            GoKitLite.instance.scaleTo(coinMarker, duration, coinMarker.localScale * 1.5f).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            // Destruction is delayed by the tween duration so the rise and scale animation can
            // finish.
            Destroy(coinMarker.gameObject, duration);
        }
    }

    public void UpdateWrong(int CurrentValue)
    {
        // A wrong answer while the score sits at the limit removes the coin at once, without
        // animation.
        if (CurrentValue == this.BonusLimit && bonusAvailable)
        {
            bonusAvailable = false;
            if (bonusLostSound != null)
            {
                SoundEngine.Instance.Play(bonusLostSound);
            }
            Destroy(coinMarker.gameObject);
        }
    }

    /// <summary>
    /// Each correct answer up to the limit is worth maxCoins / bonusLimit coins, and reaching the
    /// limit adds a one-time jump of maxCoins − scaler. The total is capped at 50. For example,
    /// with a limit of 4: 3 correct gives 15, 4 correct gives 35, and 8 correct gives 55, capped to
    /// 50.
    /// </summary>
    public static int GetCoinScore(int correct, int bonusLimit)
    {
        int maxCoins = 20;
        if (bonusLimit <= 0)
        {
            return 0;
        }
        else
        {
            float scaler = (float)maxCoins / bonusLimit;
            var coinScore = correct * scaler;
            if(correct >= bonusLimit)
            {
                coinScore += maxCoins - scaler;
            }
            coinScore = Mathf.Min(coinScore, maxCoins * 2.5f);
            return (int) coinScore;
        }
    }


}
