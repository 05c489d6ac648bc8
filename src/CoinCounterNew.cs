/*
 * Shows a coin total in a TextMeshPro label in one of three modes. Static only adds amounts passed
 * to ChangeCounter. SyncPlayer copies the current player's coin count on every change.
 * SyncPlayerDelayed queues each change and lets Update roll the shown number toward it over time.
 * OnEnable and OnDisable attach and detach ChangeCounter on the player's coin-change event for the
 * two synced modes, and both reset firstFrameDone. An optional coroutine pops up an animated "+N"
 * label next to the counter.
 */
using QuateVia.player;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class CoinCounterNew : MonoBehaviour
{
    public enum CounterType
    {
        Static,

        SyncPlayer,

        SyncPlayerDelayed
    }

    [FormerlySerializedAs("goldCoin")]
    public GameObject coin;

    [FormerlySerializedAs("goldCounter")]
    public TextMeshProUGUI coinCounter;

    public bool showChangeIndicator;

    [SerializeField]
    private TextMeshProUGUI changeIndicatorPrefab;

    /// <summary>
    /// Fractional coins rolled so far but not yet shown; Update moves whole coins out of it into
    /// _coinCount.
    /// </summary>
    private float accumulated;

    /// <summary>
    /// Signed rate in coins per second, with the same sign as coinsToGive.
    /// </summary>
    private float changeSpeed;

    /// <summary>
    /// Signed amount still waiting to be shown in delayed mode.
    /// </summary>
    private int coinsToGive;


    private bool canAnimate = true;

    /// <summary>
    /// Update adds to this field directly and then calls UpdateVisual, so it does not go through
    /// the CoinCount setter.
    /// </summary>
    private int _coinCount;

    public CounterType counterType;

    public int CoinCount
    {
        get
        {
            return _coinCount;
        }
        set
        {
            _coinCount = value;
            UpdateVisual();
        }
    }

    public bool CanAnimate
    {
        get
        {
            return canAnimate;
        }
        set
        {
            canAnimate = value;
        }
    }

    private void OnEnable()
    {
        // Any pending roll is dropped on enable, and the synced modes reload the real total, so
        // the label jumps straight to the current value.
        coinsToGive = 0;
        if (counterType == CounterType.SyncPlayer || counterType == CounterType.SyncPlayerDelayed)
        {
            CoinCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCount;
            QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener += ChangeCounter;
        }
        firstFrameDone = false;
    }

    private void OnDisable()
    {
        firstFrameDone = false;
        if (counterType == CounterType.SyncPlayer || counterType == CounterType.SyncPlayerDelayed)
        {
            QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener -= ChangeCounter;
        }
    }

    public void ChangeCounter(int changeAmount)
    {
        if (counterType == CounterType.SyncPlayer)
        {
            CoinCount = QuateVia.player.PlayerHandler.CurrentPlayer.progress.CoinCount;
            UpdateVisual();
        }
        else
        {
            if (counterType == CounterType.SyncPlayerDelayed)
            {
                // The rate is recomputed from the whole pending amount on every change. Under 50
                // the roll finishes in 0.8 s, so 40 pending gives 50 per second. From 50 to 99 it
                // takes 1.2 s. From 100 to 500 it runs at a fixed 166 per second, so 332 takes
                // about 2 s. Above 500 it takes 3 s.
                coinsToGive += changeAmount;
                int pendingAmount = Math.Abs(coinsToGive);
                if (pendingAmount < 50)
                {
                    changeSpeed = (float)coinsToGive / 0.8f;
                }
                else if (pendingAmount < 100)
                {
                    changeSpeed = (float)coinsToGive / 1.2f;
                }
                else if (pendingAmount > 500)
                {
                    changeSpeed = (float)coinsToGive / 3f;
                }
                else
                {
                    changeSpeed = 166f * Mathf.Sign(coinsToGive);
                }
            }
            else
            {
                CoinCount += changeAmount;
            }
        }

        if (showChangeIndicator && changeAmount != 0)
        {
            // Positive amounts get a "+" prefix, while negative ones already format with "-": 15
            // becomes "+15" and -20 stays "-20".
            StartCoroutine(ShowCoinIndicator(coinCounter.transform, ((changeAmount > 0) ? "+" : string.Empty) + changeAmount));
        }
    }

    private void UpdateVisual()
    {
        coinCounter.SetText(COUNTER_FORMAT, _coinCount);
    }

    public IEnumerator ShowCoinIndicator(Transform targetText, string indicatorText)
    {
        // With no prefab assigned, the coroutine ends at once.
        if (!(changeIndicatorPrefab == null))
        {
            TextMeshProUGUI indicator = UnityEngine.Object.Instantiate(changeIndicatorPrefab);
            indicator.transform.SetParent(targetText.transform);
            indicator.transform.localPosition = Vector3.zero;
            indicator.text = indicatorText;
            indicator.GetComponent<Animation>().Play();
            // Polls once per frame until the Animation stops, then destroys the label.
            while (indicator.GetComponent<Animation>().isPlaying)
            {
                yield return null;
            }
            UnityEngine.Object.Destroy(indicator.gameObject);
        }
    }

    private bool firstFrameDone;
    private const string COUNTER_FORMAT = "{0}";

    private void Update()
    {
        // The first Update after enabling only sets the flag, so rolling starts on the next frame.
        if (!firstFrameDone)
        {
            firstFrameDone = true;
        }
        else
        {
            if (coinsToGive == 0 || !CanAnimate)
            {
                return;
            }
            accumulated += changeSpeed * Time.deltaTime;
            // The cast truncates toward zero, so negative rates work too. A rate of 50 over a 0.02
            // s frame gives 1.0, which is one coin, and -1.7 becomes -1.
            int wholeCoins = (int)accumulated;
            if (wholeCoins != 0)
            {
                if (Math.Abs(coinsToGive) < Math.Abs(wholeCoins))
                {
                    // Clamps the step so it cannot overshoot: with 2 coins pending and a step of
                    // 3, only 2 are applied.
                    wholeCoins = coinsToGive;
                }
                accumulated -= wholeCoins;
                coinsToGive -= wholeCoins;
                _coinCount += wholeCoins;
                UpdateVisual();
                if (coinsToGive == 0)
                {
                    // Clears the leftover fraction so it does not carry into the next change.
                    accumulated = 0f;
                    changeSpeed = 0f;
                }
            }
        }
    }
}
