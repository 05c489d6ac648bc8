/*
 * Drives one balloon object. Awake moves its children under a generated wrapper, and FixedUpdate
 * bobs that wrapper up and down with GoKitLite tweens whenever no rising, fleeing or dropping
 * tween moves the root. The TextMeshPro label fades through a tween whose settings are saved, so a
 * stopped fade can resume with the time it had left. Arrows are fired through a child Shooter,
 * either once or on a random 5 to 10 second repeat. A cannon ball hit plays sounds, explodes the
 * balloon, disables its collider and drops it. Tween ids are kept in fields so the status
 * properties can query them and OnDestroy can stop them.
 */
using System.Collections;
using Prime31.GoKitLite;
using UnityEngine;
using QuateVia.game;
using QuateVia.sound;

public class HotAirBalloon : MonoBehaviour
{
    private const string BALLOON_DRIFTING_TWEEN_NAME = "balloon_drifting";

    public enum Direction
    {
        LEFT = 0,
        RIGHT
    }

    public AudioClip[] yarrSounds;

    public AudioClip[] impactSounds;

    public AudioClip deflateSound;

    private Transform text;

    private Transform balloon;

    private Shooter shooter;

    private bool missTarget = true;

    private bool repeatShooting;

    public bool enableDrifting = true;

    public float droppingSpeed = 40f;

    /// <summary>
    /// Each tween id starts at -1, meaning no tween has been started. StopTextFade treats any id of
    /// zero or below as no fade.
    /// </summary>
    private int m_fadeTextTweenId = -1;

    private int m_droppingTweenId = -1;

    private int m_fleeingTweenId = -1;

    private int m_risingTweenId = -1;

    private int m_driftingTweenId = -1;

    private ItemHolder itemHolder;

    private GameObject contentWrapper;

    private TMPro.TextMeshPro m_textMesh;

    private TextFadingParameters lastTextFading;

    public bool enableCollisions;

    public bool isHit;

    public bool playInflatingSound;

    public bool playYarrSoundWhenHit;

    public BalloonExploder exploder;

    public TMPro.TextMeshPro tmp { get { return m_textMesh; } }

    public Color ParticleTintColor { get; set; }

    public bool Shooting
    {
        get { return repeatShooting; }

        // Setting true fires a shot at once, and HandleShootingRequest then reschedules itself
        // while repeatShooting stays true. Setting false cancels the pending Invoke.
        set
        {
            repeatShooting = value;

            if (value) HandleShootingRequest();
            else CancelInvoke("HandleShootingRequest");
        }
    }

    public QuateVia.adaptation.TrialItem Item
    {
        get { return itemHolder.item; }

        // Assigning an item also clears enableCollisions.
        set
        {
            itemHolder.item = value;
            enableCollisions = false;
        }
    }

    public string Text
    {
        get { return m_textMesh.text; }
        set { m_textMesh.text = value; }
    }

    public bool IsFleeing
    {
        get { return GoKitLite.instance.isTweenActive(m_fleeingTweenId); }
    }

    public bool IsRising
    {
        get { return GoKitLite.instance.isTweenActive(m_risingTweenId); }
    }

    public bool IsDropping
    {
        get { return GoKitLite.instance.isTweenActive(m_droppingTweenId); }
    }

    public float TextAlpha
    {
        get { return m_textMesh.color.a; }
        set { m_textMesh.color = new Color(m_textMesh.color.r, m_textMesh.color.g, m_textMesh.color.b, value); }
    }

    public bool IsTextFading
    {
        get { return GoKitLite.instance.isTweenActive(m_fadeTextTweenId); }
    }

    public void SetText(string newText)
    {
        m_textMesh.text = newText;
    }

    public Shooter.ShootingArea CenterArea()
    {
        var bounds = balloon.gameObject.GetBounds();
        // The area is centred on the balloon's bounds and is a third of its width and height, so
        // bounds of 3 by 6 give 0.999 by 1.998.
        return new Shooter.ShootingArea(bounds.center, bounds.size.x * 0.333f, bounds.size.y * 0.333f);
    }

    public void StopTextFade()
    {
        // Recording endTime lets RestartTextFade work out how far the stopped fade had progressed.
        if (m_fadeTextTweenId > 0 && GoKitLite.instance.isTweenActive(m_fadeTextTweenId))
        {
            GoKitLite.instance.stopTween(m_fadeTextTweenId);
            m_fadeTextTweenId = -1;
            lastTextFading.endTime = Time.timeSinceLevelLoad;
        }
    }

    public void RestartTextFade()
    {
        if (!IsTextFading)
        {
            // For example, delay 1 and duration 0.5 started at 10 and stopped at 10.8 give tdone
            // 0.8 and tremain 0.2, so the fade restarts with a 0.2 delay and the full 0.5
            // duration. Stopped at 11.2 instead, tremain is -0.2, so the duration becomes 0.3 with
            // no delay.
            var tdone = lastTextFading.endTime - lastTextFading.startTime;
            var dur = lastTextFading.duration;
            var tremain = lastTextFading.delay - tdone;

            if (tremain < 0)
            {
                dur += tremain;
                tremain = 0;

                // A negative duration means the fade had already run past its delay plus duration,
                // so nothing is restarted.
                if (dur < 0)
                {
                    Debug.LogError("Trying to restart a text fading operation that should have ended already! Start time: " + lastTextFading.startTime +
                        ", end time: " + lastTextFading.endTime);
                    return;
                }
            }

            FadeText(lastTextFading.hide, dur, tremain);
        }
    }

    public void FadeText(bool hide, float duration = 0.25f, float delay = 0.0f)
    {
        // Stopping first keeps a single fade tween running, and it stamps the previous fade's
        // endTime before the new settings overwrite it.
        StopTextFade();

        var targetAlpha = hide ? 0.0f : 1.0f;
        var curAlpha = TextAlpha;

        // When the alpha is already at the target, neither a tween nor new settings are stored,
        // and lastTextFading keeps its previous values.
        if (curAlpha != targetAlpha)
        {
            lastTextFading.hide = hide;
            lastTextFading.delay = delay;
            lastTextFading.duration = duration;
            lastTextFading.startTime = Time.timeSinceLevelLoad;

            // The handler clears the label only when no item is held.
            System.Action<Transform> completion = (obj) => { if (Item == null) Text = string.Empty; };

            if (duration > 0.0f)
            {
                var tw = GoKitLite.instance.propertyTween(new FloatTweenProperty(this, "TextAlpha", targetAlpha), duration)
                    .setDelay(delay).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

                // When fading in, the handler runs at once. When fading out, it runs on
                // completion, so the text is cleared only after it is invisible.
                if (targetAlpha > 0.0f) completion(this.transform);
                else tw.setCompletionHandler(completion);

                m_fadeTextTweenId = tw.getId();
            }
            else
            {
                // A duration of zero or below applies the alpha immediately and ignores the delay.
                completion(this.transform);
                TextAlpha = targetAlpha;
            }
        }
    }

    private void Awake()
    {
        //make sure we have the script to keep track of our TrialObject
        itemHolder = gameObject.AddComponent<ItemHolder>();

        //add event listener for handling mouse clicks
        gameObject.AddEventListener((MouseClickedEvent e) => HandleMouseClick(e));

        //disable clickable behaviour
        gameObject.SetClickable(false);

        // The child lookups are by name. Without a "Text" child, m_textMesh stays null, which
        // HandleCannonBallHit checks for.
        balloon = transform.Find("Balloon");

        shooter = GetComponentInChildren<Shooter>();

        text = transform.Find("Text");
        if (text != null) m_textMesh = text.GetComponent<TMPro.TextMeshPro>();

        contentWrapper = new GameObject("Balloon Content Wrapper");
        contentWrapper.transform.parent = this.transform;
        contentWrapper.transform.localPosition = Vector3.zero;

        // The loop runs backwards because SetParent removes each child from this transform's list.
        // The wrapper itself is a child and is skipped. Drifting moves the wrapper locally, while
        // rise, flee and drop tweens move the root, so the two motions do not overwrite each
        // other.
        for (var c = transform.childCount - 1; c >= 0; c--)
        {
            var child = transform.GetChild(c);

            if (child != contentWrapper.transform)
            {
                child.SetParent(contentWrapper.transform, true);
            }
        }

        if (text != null)
        {
            // Labels start fully transparent, so FadeText(false) is needed to show them.
            var color = m_textMesh.color;
            color.a = 0.0f;
            m_textMesh.color = color;

            text.SetParent(contentWrapper.transform, true);
        }
    }

    private void OnDestroy()
    {
        // This stops every tween the balloon may have started, so none keeps animating a destroyed
        // transform.
        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(m_droppingTweenId);
            GoKitLite.instance.stopTween(m_fleeingTweenId);
            GoKitLite.instance.stopTween(m_fadeTextTweenId);
            GoKitLite.instance.stopTween(m_risingTweenId);
            GoKitLite.instance.stopTween(m_driftingTweenId);
        }
    }

    //handle shooting to random direction
    //NOTE: this happens every 5-10 seconds separately for every balloon that is supposed to shoot
    private Arrow HandleShootingRequest()
    {
        // The result stays null when the object is inactive, has no Shooter, or Shoot returned
        // nothing.
        Arrow instantiatedArrow = null;

        //if gameobject is not active then we don't want to shoot
        if (gameObject.activeSelf && shooter != null)
        {
            var arrow = shooter.Shoot(missTarget);
            if (arrow != null) instantiatedArrow = arrow.GetComponent<Arrow>();
        }

        // Rescheduling happens even while the object is inactive, so the cycle carries on and
        // resumes firing once it is active again.
        if (repeatShooting)
        {
            //shoot in a random frequency of 5-10 seconds (NOTE: separately for every balloon)
            Invoke("HandleShootingRequest", RandRange.RandFloat(5, 10));
        }

        return instantiatedArrow;
    }

    //shoot once or repeatedly depending on 'repeating'
    public Arrow Shoot(bool missTarget = true, bool repeating = false)
    {
        // Both values are stored before firing, so every later repeated shot reuses the same
        // missTarget.
        this.missTarget = missTarget;
        repeatShooting = repeating;

        return HandleShootingRequest();
    }

    //handle mouse clicking (body click)
    private void HandleMouseClick(MouseEvent e)
    {
        // Clicking a balloon whose item is a target stops its repeated shooting.
        if (Item != null && Item.isTarget)
        {
            Shooting = false;
        }
    }

    //handle randomized yarr sounds & dropping when hit by a cannon ball
    public void HandleCannonBallHit()
    {
        // isHit makes a second hit a no-op. Nothing in this class resets it.
        if (!isHit && gameObject.activeInHierarchy)
        {
            isHit = true;

            if (m_textMesh != null)
            {
                StopTextFade();
                TextAlpha = 0.0f;
            }

            if (playYarrSoundWhenHit) PlayYarrSound();

            if (impactSounds != null && impactSounds.Length > 0)
            {
                SoundEngine.Instance.Play(impactSounds[RandRange.RandInt(0, impactSounds.Length - 1)]);
            }

            exploder.Explode(ParticleTintColor);

            // Disabling the collider prevents further hits while the balloon falls.
            GetComponent<Collider>().enabled = false;

            //drop balloon
            DropBalloon();
        }
    }

    public void PlayYarrSound()
    {
        if (yarrSounds != null && yarrSounds.Length > 0)
            SoundEngine.Instance.Play(yarrSounds[RandRange.RandInt(0, yarrSounds.Length - 1)]);
    }

    public void DropBalloon()
    {
        StartCoroutine(DropBalloonRoutine());
    }

    private IEnumerator DropBalloonRoutine()
    {
        // The drop goes 20 units below the current position over 20 / droppingSpeed seconds, so
        // the default of 40 gives 0.5 s, and the quadratic ease-in makes it accelerate.
        var newPosition = gameObject.transform.position + (new Vector3(0.0f, -20.0f, 0.0f));
        var dropDuration = 20.0f / droppingSpeed;
        GoKitLite.Tween tween = GoKitLite.instance
            .positionTo(gameObject.transform, dropDuration, newPosition)
            .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
        // On landing, any TrialObject on the balloon is marked DEACTIVATED.
        tween.setCompletionHandler((t) => {
                    var trialObject = t.GetComponent<TrialObject>();
                    if (trialObject != null) trialObject.ItemState = TrialObject.TrialItemState.DEACTIVATED;
                });
        m_droppingTweenId = tween.getId();

        if (playInflatingSound)
        {
            // The deflate sound starts 0.2 s after the drop begins.
            yield return new WaitForSeconds(0.2f);
            SoundEngine.Instance.Play(deflateSound, 1.0f);
        }
    }

    public void StartRisingAnimation(float duration)
    {
        Vector3 newPosition = new Vector3(transform.position.x, -10.0f, transform.position.z);

        // positionFrom starts the balloon at y = -10 and moves it up to where it currently is.
        GoKitLite.Tween tween = GoKitLite.instance.positionFrom(transform, duration, newPosition)
            .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);

        m_risingTweenId = tween.getId();
    }

    public void StartFleeingAnimation(Direction direction, bool destroy = false)
    {
        // The target local position is x = -50 for LEFT and 50 otherwise, with y = -10, and z is
        // copied from the world position. The move takes 3 s.
        Vector3 newPosition = new Vector3(50f * (direction == Direction.LEFT ? -1 : 1), -10.0f, transform.position.z);

        GoKitLite.Tween tween = GoKitLite.instance.localPositionTo(transform, 3.0f, newPosition)
            .setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);

        tween.setCompletionHandler((t) =>
            {
                // Unlike the drop handler, this one uses TrialObject without a null check, then
                // resets it after deactivating.
                var trialObject = t.GetComponent<TrialObject>();
                trialObject.ItemState = TrialObject.TrialItemState.DEACTIVATED;
                trialObject.ResetTrialObject();
            });

        m_fleeingTweenId = tween.getId();

        //if we want to destroy the balloon after the animation (so it does not live through for example the entire level)
        if (destroy) Destroy(gameObject, 6);
    }

    private IEnumerator SetActiveRoutine(bool active, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Nothing happens when the object is already in the requested state. Before deactivating,
        // the fade, flee and drop tweens are stopped.
        if (active == gameObject.activeSelf) yield break;

        if (!active)
        {
            GoKitLite.instance.stopTween(m_fadeTextTweenId);
            GoKitLite.instance.stopTween(m_fleeingTweenId);
            GoKitLite.instance.stopTween(m_droppingTweenId);
        }

        gameObject.SetActive(active);
    }

    private void FixedUpdate()
    {
        // A new drift step starts only after the previous one has finished and while no other
        // motion tween is active.
        if (enableDrifting && !GoKitLite.instance.isTweenActive(m_driftingTweenId) && !IsRising && !IsFleeing && !IsDropping)
        {
            // The step moves up when the wrapper sits below its origin and down otherwise, so it
            // oscillates around zero. It covers 0.25 to 0.5 units at 0.25 units per second, taking
            // 1 to 2 s. For example, from y = 0.1 with a random 0.4, the wrapper moves to -0.3
            // over 1.6 s.
            var randomFactor = RandRange.RandFloat(0.25f, 0.5f) * (contentWrapper.transform.localPosition.y < 0 ? 1.0f : -1.0f);
            var newPosition = contentWrapper.transform.localPosition + (new Vector3(0.0f, randomFactor, 0.0f));
            var distance = Mathf.Abs(randomFactor);
            var duration = distance / 0.25f;

            var tween = GoKitLite.instance.localPositionTo(contentWrapper.transform, duration, newPosition)
                .setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);

            m_driftingTweenId = tween.getId();
        }
    }

    /// <summary>
    /// These settings hold the last fade's settings and timing, so RestartTextFade can resume it
    /// after StopTextFade.
    /// </summary>
    private struct TextFadingParameters
    {
        public bool hide;
        public float startTime;
        public float duration;
        public float delay;
        public float endTime;
    }
}
