/*
 * Runs the balloon level's opening and closing sequences as coroutines that move the camera, the
 * aiding bird, the sounds and the UI. The start sequence hides the card panel and walls, follows
 * the bird through three timed phases, then pans and zooms out and returns the bird to play before
 * calling the end listener. The skip button clears startCinematicPlaying, which the coroutine
 * checks after its waits, so SkipCinematic can do the cleanup once in its place. The end sequence
 * can first send a flock of spawned birds at each balloon, then drops the character and plays a
 * cheer and a dance. While an end sequence plays, Update fades the level music out.
 */
using Prime31.GoKitLite;
using QuateVia.sound;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.avatar;
using QuateVia.game;

namespace QuateVia.ingame.balloongame
{
    public class BalloonGameCinematic : Cinematic
    {
        /// <summary>
        /// Seconds over which EndCinematicUpdate fades the music once an end sequence starts; after
        /// that all sounds are stopped.
        /// </summary>
        float endSoundFadingTime = 2;

        /// <summary>
        /// Durations of the three start phases, read at indexes 0, 1 and 2, so at least three
        /// entries are needed; index 2 also times the camera move, the zoom and the music fade.
        /// </summary>
        public float[] startCinematicTimes;
        /// <summary>
        /// Total span over which flock dashes are staggered; random weights are scaled so the
        /// delays add up to it.
        /// </summary>
        public float birdFlockDuration = 3f;

        GameObject skipButton;

        /// <summary>
        /// Besides reporting state, this flag is the cancel signal: LevelStartCinematic stops at
        /// its next check once SkipCinematic clears it.
        /// </summary>
        bool startCinematicPlaying = false;
        bool endCinematicPlaying = false;

        BalloonGame balloonGame;

        public AudioClip scream;
        public AudioClip endCheer;

        public BirdScript birdPrefab;

        /// <summary>
        /// Set the first time the end fade completes, so StopAllSounds runs only once rather than
        /// every frame.
        /// </summary>
        bool soundFaded;
        /// <summary>
        /// Captured in Awake as the starting level for the end-of-level fade.
        /// </summary>
        float musicVolume;

        /// <summary>
        /// Level time at which an end sequence began; EndCinematicUpdate measures its fade from
        /// here.
        /// </summary>
        float endCinematicStarted;

        private CameraFollow2D _cameraFollower;

        /// <summary>
        /// Visibility of the card panel before the start sequence hid it, restored by
        /// ExitCinematic.
        /// </summary>
        private bool cardPanelWasActive;

        public bool Playing
        {
            get
            {
                return this.startCinematicPlaying || this.endCinematicPlaying;
            }
        }

        /// <summary>
        /// Looks up the main camera's CameraFollow2D on first use and caches it; while the lookup
        /// yields null it is retried on each access.
        /// </summary>
        public CameraFollow2D CameraFollower
        {
            get
            {
                if (_cameraFollower == null)
                {
                    _cameraFollower = Camera.main.GetComponent<CameraFollow2D>();
                }

                return _cameraFollower;
            }
        }

        /// <summary>
        /// Wraps the follower's offset as a property so GoKitLite can tween it by name.
        /// </summary>
        public Vector3 CameraOffset
        {
            get
            {
                return this.CameraFollower.offset;
            }

            set
            {
                this.CameraFollower.offset = value;
            }
        }


        /// <summary>
        /// Needs a BalloonGame and an AudioSource on the same object.
        /// </summary>
        void Awake()
        {
            this.balloonGame = GetComponent<BalloonGame>();
            this.musicVolume = GetComponent<AudioSource>().volume;

        }

        private void Update()
        {
            // Update is only called while the component is enabled, which the cinematics switch on
            // and off.
            if (this.endCinematicPlaying)
            {
                this.EndCinematicUpdate();
            }

        }

        /// <summary>
        /// When showStartCinematic is set, the camera starts 0.1 right of the bird at orthographic
        /// size 0.2; the coroutine runs either way.
        /// </summary>
        internal void ShowStartCinematic(CinematicEnded endListener)
        {
            if (this.balloonGame.showStartCinematic)
            {
                Vector3 p = this.balloonGame.aidingBird.transform.position;
                Camera.main.transform.position = new Vector3(0.1f + p.x, p.y, Camera.main.transform.position.z);
                Camera.main.orthographicSize = 0.2f;
            }
            this.StartCinematic(LevelStartCinematic(), endListener);
        }

        /// <summary>
        /// Sets the flag and listener before starting the coroutine so a skip press at any point
        /// finds them in place.
        /// </summary>
        void StartCinematic(IEnumerator cinematic, CinematicEnded endListener)
        {
            this.startCinematicPlaying = true;
            this.cinematicEndListener = endListener;
            this.enabled = true;
            StartCoroutine(cinematic);
        }

        /// <summary>
        /// Toggles every RelativePositioner under the object named "Walls", which must exist when
        /// this runs.
        /// </summary>
        void EnableWalls(bool enabled)
        {
            GameObject g = GameObject.Find("Walls");
            RelativePositioner[] rp = g.GetComponentsInChildren<RelativePositioner>();
            for (int i = 0; i < rp.Length; i++)
            {
                rp[i].enabled = enabled;
            }
        }

        /// <summary>
        /// Shared tail of both the normal and the skipped start sequence: restores the walls and
        /// card panel, unlocks the background and forces a resolution refresh.
        /// </summary>
        void ExitCinematic()
        {
            EnableWalls(true);

            if (this.balloonGame.levelCards.cardHolderPanel != null)
            {
                this.balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(this.cardPanelWasActive);
            }

            GameObject backgroundObj = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
            backgroundObj.GetComponent<ModuleBackground>().LockBackground = false;
            ResolutionChange.Instance.ForceUpdate();
        }

        IEnumerator LevelStartCinematic()
        {
            // The panel's own active state is stored before hiding so it is restored as found, not
            // forced on.
            if (this.balloonGame.levelCards.cardHolderPanel != null)
            {
                this.cardPanelWasActive = this.balloonGame.levelCards.cardHolderPanel.gameObject.activeSelf;
                this.balloonGame.levelCards.cardHolderPanel.gameObject.SetActive(false);
            }

            EnableWalls(false);

            CreateCinematicSkipButton();

            BirdScript bird = this.balloonGame.aidingBird;
            Camera camera = Camera.main;
            float cameraZ = camera.transform.position.z;

            CameraFollow2D cameraFollow = camera.gameObject.AddOrGetComponent<CameraFollow2D>();
            // The camera tracks the bird 0.1 to its left during the first two phases.
            cameraFollow.Follow(bird.transform, new Vector3(-0.1f, 0, 0));

            GetComponent<AudioSource>().Play();

            Interpolation birdInterpolation = bird.GetComponent<Interpolation>();
            // Phase 1: the bird moves to (-0.5, -0.25) at its own depth over
            // startCinematicTimes[0].
            birdInterpolation.Lerp(new Vector3(-0.5f, -0.25f, bird.transform.position.z), this.startCinematicTimes[0]);
            yield return new WaitForSeconds(this.startCinematicTimes[0]);

            // After a skip, SkipCinematic has already cleaned up and called the listener, so the
            // coroutine just ends.
            if (!this.startCinematicPlaying)
            {
                yield break;
            }

            // Phase 2 targets the bird's current position, shows its "Text" child and plays the
            // scream.
            birdInterpolation.Lerp(bird.transform.position, this.startCinematicTimes[1]);
            bird.transform.Find("Text").gameObject.SetActive(true);
            SoundEngine.Instance.Play(this.scream);
            yield return new WaitForSeconds(this.startCinematicTimes[1]);

            // Following is turned off so CameraMove2D can take the camera to the origin while
            // CameraZoom2D zooms to 1, both over startCinematicTimes[2].
            cameraFollow.enabled = false;

            CameraMove2D cameraMove = camera.gameObject.AddOrGetComponent<CameraMove2D>();
            cameraMove.MoveTo(new Vector3(0, 0, cameraZ), this.startCinematicTimes[2]);

            CameraZoom2D cameraZoom = camera.gameObject.AddOrGetComponent<CameraZoom2D>();
            cameraZoom.ZoomTo(1, this.startCinematicTimes[2]);

            if (!this.startCinematicPlaying)
            {
                yield break;
            }

            birdInterpolation.Lerp(bird.transform.position, this.startCinematicTimes[2]);
            bird.transform.Find("Text").gameObject.SetActive(false);
            bird.SetFlipped(true);
            yield return new WaitForSeconds(this.startCinematicTimes[2]);

            // Fade
            StartCoroutine(MusicFadeOut(this.startCinematicTimes[2]));

            if (!this.startCinematicPlaying)
            {
                yield break;
            }

            // Normal finish: stop the music, hand the bird back to gameplay and clear the flag.
            GetComponent<AudioSource>().Stop();

            bird.CinematicStateChange();
            bird.Flying = true;

            startCinematicPlaying = false;

            // The skip button was not pressed on this path, so it is removed here.
            Destroy(this.skipButton);
            this.enabled = false;

            this.ExitCinematic();
            this.cinematicEndListener();
        }

        public IEnumerator LevelEndCinematicWithBirdFlock(BirdScript.DashListener dashListener)
        {
            // Lowers the camera offset by 0.2 over four seconds with a cubic ease while the leader
            // bird's own coroutine runs to completion.
            Vector3 targetCameraOffset = this.CameraOffset - new Vector3(0f, 0.2f, 0f);
            GoKitLite.instance.propertyTween(new Vector3TweenProperty(this, "CameraOffset", targetCameraOffset, false),
                4f).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);

            this.enabled = true;
            endCinematicPlaying = true;
            endCinematicStarted = Time.timeSinceLevelLoad;

            BirdScript leaderBird = balloonGame.aidingBird;
            yield return StartCoroutine(leaderBird.LeeroyJenkins());

            // Screen top corners at the bird's depth; each flock bird spawns at a random x across
            // the width, up to 0.5 below the top edge, raised by flightBoundMaxY.
            Vector3 screenTopLeft = Camera.main.ViewportToWorldPoint(
                new Vector3(0.0f, 1.0f, leaderBird.transform.position.z));
            Vector3 screenTopRight = Camera.main.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, leaderBird.transform.position.z));


            IList<GameObject> balloons = this.balloonGame.balloons;

            // Example with three balloons: weights 1.0, 0.8 and 1.2 sum to 3.0; with
            // birdFlockDuration 3 the durations become 1.0, 0.8 and 1.2, and the running delays
            // passed to Dash are 1.0, 1.8 and 3.0.
            var birdDashDurations = new List<float>(balloons.Count);
            float sum = 0;
            for (int i = 0; i < balloons.Count; i++)
            {
                float randomLength = RandRange.RandFloat(0.75f, 1.25f);
                sum += randomLength;

                birdDashDurations.Add(randomLength);
            }

            for (int i = 0; i < birdDashDurations.Count; i++)
            {
                birdDashDurations[i] = (birdDashDurations[i] / sum) * this.birdFlockDuration;
            }

            var birds = new List<BirdScript>(balloons.Count);

            float currentDashDelay = 0;
            for (int i = 0; i < balloons.Count; i++)
            {
                // A null balloon gets no bird, and its share is not added to the running delay.
                if (balloons[i] == null)
                {
                    Debug.LogWarning("Balloon " + i + " (count: " + balloons.Count + ") is null! This shouldn't happen.");
                    continue;
                }

                Vector3 p = new Vector3(RandRange.RandFloat(screenTopLeft.x, screenTopRight.x),
                    screenTopLeft.y - RandRange.RandFloat(0.0f, 0.5f) + leaderBird.flightBoundMaxY,
                    leaderBird.transform.position.z);
                BirdScript bird = GameObject.Instantiate(birdPrefab);
                bird.transform.position = p;
                bird.name += " - Flock " + i;
                bird.constantFacingUpdate = true;
                bird.Flying = true;

                birds.Add(bird);


                currentDashDelay += birdDashDurations[i];
                bird.Dash(balloons[i], true, dashListener, currentDashDelay);
            }



            // Polls every frame; a bird leaves the list once Flying reads true, and its cinematic
            // state is cleared at that moment.
            var dashingBirds = new List<BirdScript>(birds);
            while (dashingBirds.Count > 0)
            {
                // Update dashing birds
                for (int i = dashingBirds.Count - 1; i >= 0; i--)
                {
                    if (dashingBirds[i].Flying)
                    {
                        dashingBirds[i].SetCinematicState(false);
                        dashingBirds.RemoveAt(i);
                    }
                }

                // Yields only while birds remain, so the loop ends without spending an extra
                // frame.
                if (dashingBirds.Count > 0)
                {
                    yield return null;
                }
            }

            // The flags are cleared here and LevelEndCinematic sets them again as it starts.
            this.endCinematicPlaying = false;
            this.enabled = false;

            yield return StartCoroutine(LevelEndCinematic());
        }

        public IEnumerator LevelEndCinematic()
        {
            endCinematicPlaying = true;
            endCinematicStarted = Time.timeSinceLevelLoad;
            // The character's own Animator is turned off and the model's animator drives the drop;
            // resetting before setting the "Drop" trigger keeps a stale pending trigger from
            // firing it twice.
            balloonGame.character.GetComponent<Animator>().enabled = false;

            Animator avatarAnimator = balloonGame.character.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
            avatarAnimator.SetLayerWeight(1, 0.0f);
            avatarAnimator.ResetTrigger("Drop");
            avatarAnimator.SetTrigger("Drop");

            // The cheer gets a new AudioSource on the character at volume 0.25, faded to zero over
            // the clip's length.
            AudioSource cheer = balloonGame.character.AddComponent<AudioSource>();
            cheer.clip = this.endCheer;
            cheer.volume = 0.25f;
            cheer.Play();
            StartCoroutine(this.AudioFadeOut(balloonGame.character, this.endCheer.length));

            // Removing the hinge frees the hanger from the balloons, and its rotation is set
            // upright.
            Destroy(balloonGame.characterHanger.GetComponent<HingeJoint2D>());
            balloonGame.characterHanger.transform.rotation = Quaternion.identity;
            // The aiding bird flies over two seconds to a point 0.3 right and 0.1 above the
            // hanger.
            StartCoroutine(
                    balloonGame.aidingBird.EndDash(
                        balloonGame.characterHanger.transform.position + Vector3.right * 0.3f + Vector3.up * 0.1f, 2.0f, -1));

            // If present, the wisp is sent to the mirrored point 0.3 left of the hanger.
            GameObject wisp = GameObject.Find("WispFromCard");
            if ((bool)wisp)
            {
                var w = wisp.GetComponent<Wisp>();
                w.ResetTarget();
                w.TargetPosOverride = balloonGame.characterHanger.transform.position + Vector3.right * -0.3f + Vector3.up * 0.1f;
            }

            StartCoroutine(
                    balloonGame.aidingBird.EndDash(
                        balloonGame.characterHanger.transform.position + Vector3.right * 0.3f + Vector3.up * 0.1f, 2.0f, -1));
            
            // Over 0.25 seconds the character moves to local zero and turns 180 degrees about the
            // up axis.
            GoKitLite.instance.localPositionTo(balloonGame.character.transform, 0.25f, Vector3.down * 0.0f + Vector3.back * 0.0f, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            GoKitLite.instance.localRotationTo(balloonGame.character.transform, 0.25f, Vector3.up * 180.0f, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

            yield return new WaitForSeconds(2);

            // Two seconds after the drop the victory dance starts; chirps needs at least five
            // entries for index 4.
            this.balloonGame.PlayVictorySequence(true, avatarAnimator, "Dance");

            SoundEngine.Instance.Play(balloonGame.aidingBird.chirps[4], 0.4f);

            yield return new WaitForSeconds(4);

            endCinematicPlaying = false;
            this.enabled = false;
        }

        /// <summary>
        /// Fades the first AudioSource on go linearly to zero over t seconds by adding frame times;
        /// the last step sets exactly 0 because the loop's final fraction stays below 1, and a t of
        /// zero or less silences it at once.
        /// </summary>
        IEnumerator AudioFadeOut(GameObject go, float t)
        {
            float audioStartVolume = go.GetComponent<AudioSource>().volume;

            float timeFaded = 0;
            while (timeFaded < t)
            {
                go.GetComponent<AudioSource>().volume = Mathf.Lerp(audioStartVolume, 0, timeFaded / t);
                timeFaded += Time.deltaTime;
                yield return null;
            }
            go.GetComponent<AudioSource>().volume = 0;
        }

        /// <summary>
        /// Loads the skip button from Resources and places it on the raycast UI layer; a mouse-down
        /// removes it, disables this component and skips.
        /// </summary>
        void CreateCinematicSkipButton()
        {
            GameObject prefab = Resources.Load("graphics/controls2/SkipButton_old") as GameObject;
            skipButton = GameObject.Instantiate(prefab);
            skipButton.SetObjectLayer(ObjectLayer.LAYER_RAYCASTUI);

            skipButton.AddEventListener<MouseDownEvent>((e) =>
                {
                    Destroy(skipButton);
                    this.enabled = false;
                    SkipCinematic();
                });
        }

        /// <summary>
        /// Does nothing unless the start sequence is running; otherwise it performs the same
        /// hand-off as the end of LevelStartCinematic, setting only the zoom and not the camera
        /// position.
        /// </summary>
        void SkipCinematic()
        {
            if (!startCinematicPlaying)
            {
                return;
            }
            startCinematicPlaying = false;

            Camera.main.orthographicSize = 1;
            balloonGame.aidingBird.transform.Find("Text").gameObject.SetActive(false);
            balloonGame.aidingBird.CinematicStateChange();
            balloonGame.aidingBird.Flying = true;

            SoundEngine.Instance.StopAllSounds(true);
            GetComponent<AudioSource>().Stop();

            this.ExitCinematic();
            this.cinematicEndListener();
        }


        /// <summary>
        /// Example: with musicVolume 0.8 and a two second fade, 0.5 seconds in gives a fraction of
        /// 0.25 and a volume of 0.6.
        /// </summary>
        void EndCinematicUpdate()
        {

            if (Time.timeSinceLevelLoad - endCinematicStarted < endSoundFadingTime)
            {
                GetComponent<AudioSource>().volume = Mathf.Lerp(musicVolume, 0, (Time.timeSinceLevelLoad - endCinematicStarted) * (1 / endSoundFadingTime));
            }
            else
            {
                if (!soundFaded)
                {
                    soundFaded = true;
                    SoundEngine.Instance.StopAllSounds(true);
                }
            }

        }

        /// <summary>
        /// Same linear fade as AudioFadeOut, applied to this object's music source.
        /// </summary>
        IEnumerator MusicFadeOut(float t)
        {
            float musicStartVolume = GetComponent<AudioSource>().volume;

            float timeFaded = 0;
            while (timeFaded < t)
            {
                GetComponent<AudioSource>().volume = Mathf.Lerp(musicStartVolume, 0, timeFaded / t);
                timeFaded += Time.deltaTime;
                yield return null;

            }
            GetComponent<AudioSource>().volume = 0;
        }

    }


}
