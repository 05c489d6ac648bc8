/*
 * Shows coin rewards for answers. CorrectClick spawns a coin at the mouse position on the GUI
 * camera, and Update flies it toward coinTarget while emitting trail particles; on arrival it adds
 * coinsPerAnswer to resultStats.rewardCoins and plays correctAnim. WrongClick plays wrongAnim,
 * waits one second, subtracts coinsPerAnswer with a floor of zero, and spawns a coin at coinTarget
 * that Update lifts upward for two seconds before destroying it. Two lists of ClickPos records
 * carry each coin's motion state between frames. Start must run before the click methods, since it
 * resolves the camera and text and hides the template models.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using QuateVia;
using QuateVia.ingame;
using UnityEngine.UI;
using UnityEngine.Playables;

public class CoinCollector : MonoBehaviour
{
    TextMeshProUGUI text;
    public Camera guiCam;
    public ParticleSystem particles;
    public GameObject coinModel;
    public GameObject lostCoinModel;
    public GameObject coinTarget;
    Canvas canvas;
    public PlayableAsset correctAnim;
    public PlayableAsset wrongAnim;

    /// <summary>
    /// Running coin total shown by UpdateText; it changes only when a flying coin arrives or after
    /// a wrong answer's delay.
    /// </summary>
    internal LevelResultStats resultStats = new LevelResultStats();
    /// <summary>
    /// Coins still flying to the target; Update removes each entry when its coin arrives.
    /// </summary>
    List<ClickPos> GainedCoins = new List<ClickPos>();
    List<ClickPos> LostCoins = new List<ClickPos>();

    public int coinsPerAnswer = 1;

    // Start is called before the first frame update
    void Start()
    {
        // Falls back from the inspector camera to the game's GUI camera, then to the main camera.
        if (guiCam == null)
        {
            guiCam = Game.GetGUICamera();
            if (guiCam == null)
            {
                guiCam = Camera.main;
            }
        }

        // Both models are templates cloned for each answer, so the originals stay hidden.
        coinModel.SetActive(false);
        lostCoinModel.SetActive(false);
        canvas = GetComponentInParent<Canvas>();
        // Assigns the camera only when the parent canvas has none, keeping any camera already set.
        if (canvas.worldCamera == null)
        {
            canvas.worldCamera = guiCam;
        }
        text = GetComponentInChildren<TextMeshProUGUI>();
        UpdateText();
    }

    public void CorrectClick()
    {
        StartCoroutine(CorrectAnimation());
    }


    IEnumerator CorrectAnimation()
    {
        Vector3 worldPosOnGuiCam = guiCam.MouseToWorldPoint();
        GameObject coin = Instantiate(coinModel);
        // Parents the coin two levels up with its world position kept, then zeroes local z so it
        // lies in that parent's plane at the clicked x and y.
        coin.transform.SetParent(transform.parent.parent, true);
        coin.transform.position = worldPosOnGuiCam;
        var lp = coin.transform.localPosition;
        lp.z = 0;
        coin.transform.localPosition = lp;
        coin.transform.localScale = new Vector3(1, 1, 1);
        coin.SetActive(true);
        GainedCoins.Add(new ClickPos(coin));
        yield return new WaitForSeconds(2f);
    }

    void UpdateText()
    {
        text.text = resultStats.rewardCoins.ToString();
    }

    public void WrongClick()
    {
        StartCoroutine(WrongAnimation());
    }

    IEnumerator WrongAnimation()
    {
        
        var p = GetComponent<PlayableDirector>();
        p.Play(wrongAnim);
        yield return new WaitForSeconds(1f);
        // The penalty is applied only after the one-second delay; with coinsPerAnswer 1 and a
        // total of 0 the result would be -1, which is clamped back to 0.
        resultStats.rewardCoins -= coinsPerAnswer;
        if (resultStats.rewardCoins < 0)
        {
            resultStats.rewardCoins = 0;
        }
        GameObject coin = Instantiate(lostCoinModel);
        coin.transform.SetParent(transform.parent.parent, true);
        coin.transform.position = coinTarget.transform.position;
        coin.transform.localScale = new Vector3(1, 1, 1);
        coin.SetActive(true);
        LostCoins.Add(new ClickPos(coin));
        UpdateText();
    }


    public void Update()
    {
        var deltaTime = Time.deltaTime;
        var target = coinTarget.transform.position;
  
        var lifetime = 0.15f;
        // Motion runs in fixed 1/80 second steps: emitValue gathers frame time, and each whole
        // step moves the coin and emits one particle, so trail density does not depend on frame
        // rate. A 1/30 second frame runs two steps and carries the remainder to the next frame.
        var emitInterval = 1f/80f;
        var emitSpread = 0.1f;

        var acceleration = 7f;


        for (int i = 0; i < GainedCoins.Count; i++)
        {
            var clickPos = GainedCoins[i];

            clickPos.emitValue += deltaTime;

            clickPos.coin.transform.Rotate(new Vector3(
                0,
                500 * deltaTime,
                5 * deltaTime
                ));
            
            while (clickPos.emitValue > emitInterval)
            {
                clickPos.emitValue -= emitInterval;
                clickPos.time += emitInterval;
                
                // move toward destination
                var d = target - clickPos.coin.transform.position;
                // The step length is clamped to the remaining distance, so the coin cannot
                // overshoot the target.
                var updatedPos = clickPos.coin.transform.position + Vector3.ClampMagnitude(clickPos.speed * d.normalized * emitInterval, d.magnitude);

                // Acceleration grows by 7 per second, so speed, which starts at 1, rises ever
                // faster.
                clickPos.acceleration += emitInterval * acceleration;


                clickPos.speed += emitInterval * clickPos.acceleration;

                clickPos.coin.transform.position = updatedPos;

                var emitParams = new ParticleSystem.EmitParams();
                // Particles take the target's z, so the trail lies in the target's depth plane.
                emitParams.position = new Vector3(updatedPos.x, updatedPos.y, target.z);
                emitParams.velocity = Random.insideUnitSphere * emitSpread;
                emitParams.startSize = 0.1f;
                emitParams.startLifetime = lifetime;

                emitParams.startColor = Color.white;

                particles.Emit(emitParams, 1);


                // Coin has reached its destination
                if ((clickPos.coin.transform.position - target).sqrMagnitude < 0.005f)
                {
                    Destroy(clickPos.coin);
                    // Removing the entry and decrementing i keeps the outer loop on the next coin;
                    // the break leaves the step loop because this record is gone.
                    GainedCoins.RemoveAt(i);
                    i--;
                    resultStats.rewardCoins += coinsPerAnswer;
                    UpdateText();

                    // text pops
                    var p = GetComponent<PlayableDirector>();
                    p.Play(correctAnim);
                    break;
                }
            }
        }

        var lostCoinLifetime = 2.0f;

        for (int i = 0; i < LostCoins.Count; i++)
        {
            var clickPos = LostCoins[i];
            clickPos.time += deltaTime;
            clickPos.coin.transform.Rotate(new Vector3(
                   0,
                   500 * deltaTime,
                   5 * deltaTime
                   ));
            // Lost coins rise one unit per second and are destroyed after two seconds.
            clickPos.coin.transform.position += new Vector3(0, 1 * deltaTime, 0);

            if (clickPos.time > lostCoinLifetime)
            {
                Destroy(clickPos.coin);
                LostCoins.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Per-coin state carried between frames: leftover step time, elapsed time, and the current
    /// speed and acceleration of the flight.
    /// </summary>
    class ClickPos
    {
        public GameObject coin;
        public Image material;
        public float time;
        public float emitValue;
        public float acceleration = 0f;
        public float speed = 1;

        public ClickPos(GameObject coin)
        {
            this.coin = coin;
            this.material = coin.GetComponentInChildren<Image>();
        }
    }
}
