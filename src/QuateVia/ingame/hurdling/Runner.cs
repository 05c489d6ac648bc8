/*
 * Moves one hurdle-race runner along x each frame and drives its animator, jump arc, stumbles,
 * sounds and shadow. The game module calls UpdateRunner with the hurdle list, and State picks the
 * behaviour. Running checks the nearest hurdle in the runner's lane, Jumping and HittingHurdle
 * play timed animations and then return to Running, and Finishing brakes to Stopped past the
 * finish line. Runner 0 is the player, which starts the game's trials and jumps only after a
 * correct first answer; other runners roll for jumps, weighted by their gap to the player.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using QuateVia.avatar;
using Debug = UnityEngine.Debug;

namespace QuateVia.ingame.hurdling
{
    public class Runner : MonoBehaviour
    {
        public enum RunnerState
        {
            Waiting,
            Running,
            Jumping,
            HittingHurdle,
            Finishing,
            Stopped
        }

        [SerializeField] private ScriptableCurve jumpCurve;
        [SerializeField] private SoundSet jumpSound;
        [SerializeField] private GameObject landingParticlesPrefab;
        [SerializeField] private SoundSet landingSound;

        private ParticleSystem landingParticles;

        private float animTime, animDuration, jumpHeight;

        private Transform shadowTransform;
        private Vector3 origShadowPos;
        /// <summary>
        /// Armed while the player is far from a hurdle, so each approach starts at most one trial.
        /// </summary>
        private bool canStartTrial = false;

        private float stumbleSpeed, stumbleAdvance;
        /// <summary>
        /// Set when a computer runner rolls against jumping, so it doesn't roll again each frame; a
        /// hurdle hit clears it.
        /// </summary>
        private bool jumpCheckDone = false;

        private AvatarExpressions facialExpressions;

        private static readonly int SPEED_HASH = Animator.StringToHash("Speed");
        private static readonly int JUMP_HASH = Animator.StringToHash("JumpTrigger");
        private static readonly int SUPER_JUMP_HASH = Animator.StringToHash("SuperJumpTrigger");

        private static readonly int[] HIT_HURDLE = new[]
        {
            Animator.StringToHash("HitHurdle"),
            Animator.StringToHash("HitHurdle2"),
            Animator.StringToHash("HitHurdle3"),
            Animator.StringToHash("HitHurdle4")
        };

        private AudioSource audioSrc;
        private bool soundPlayed;

        public Animator Animator { get; private set; }
        AnimatorLookAtTarget LookAt { get; set; }

        public int Index { get; set; }
        public float Speed { get; set; }
        public float SpeedMul { get; set; }

        /// <summary>
        /// Index 0 is the player; every other index is a computer runner.
        /// </summary>
        public bool IsPlayer => Index == 0;

        public HurdlingGame GameModule { get; set; }

        public RunnerState State { get; set; }

        public float FinishOffset { get; set; }

        private void Start()
        {
            Animator = GetComponentInChildren<Animator>(true);
            Animator.fireEvents = false;

            var particleSystemGo = Instantiate(landingParticlesPrefab, transform);
            particleSystemGo.transform.localPosition = landingParticlesPrefab.transform.localPosition;

            landingParticles = particleSystemGo.GetComponent<ParticleSystem>();

            Speed = 1f;
            State = RunnerState.Waiting;

            shadowTransform = transform.Find("Shadow");
            origShadowPos = shadowTransform.localPosition;

            facialExpressions = GetComponent<AvatarExpressions>();

            LookAt = Animator.gameObject.AddOrGetComponent<AnimatorLookAtTarget>();

            // Runners come to rest at staggered points 1 to 2 units past the finish line.
            FinishOffset = Random.Range(1f, 2f);

            audioSrc = GetComponent<AudioSource>();
            audioSrc.enabled = false;
        }

        private void Jump(bool superJump)
        {
            Animator.SetTrigger(superJump ? SUPER_JUMP_HASH : JUMP_HASH);
            State = RunnerState.Jumping;
            // The negative start holds the arc at its first curve value for 0.15 s, or 0.35 s for
            // a super jump, and the take-off sound plays as the timer crosses zero; a normal jump
            // lasts 1.05 s in total and a super jump 1.15 s.
            animTime = superJump ? -0.35f : -0.15f;
            animDuration = superJump ? 0.8f : 0.9f;

            jumpHeight = superJump ? 1.5f : 1f;

            facialExpressions.Happiness = 1f;
            soundPlayed = false;
        }

        private void HitHurdle()
        {
            // Index 3 lasts 1.25 s and keeps advancing at 0.4; the others last 1.1 s standing
            // still. Recovery starts from Speed minus 0.2 to 0.3.
            var hitIndex = Random.Range(0, HIT_HURDLE.Length);
            Animator.SetTrigger(HIT_HURDLE[hitIndex]);
            State = RunnerState.HittingHurdle;
            animTime = 0f;
            animDuration = hitIndex == 3 ? 1.25f : 1.1f;

            stumbleSpeed = Speed - Random.Range(0.2f, 0.3f);
            stumbleAdvance = hitIndex == 3 ? 0.4f : 0f;

            facialExpressions.Happiness = -1f;
        }

        public void UpdateRunner(float dt, List<Hurdle> hurdles, float timeScale)
        {
            Animator.speed = timeScale;

            var pos = transform.position;
            switch (State)
            {
                case RunnerState.Waiting:
                    Animator.SetFloat(SPEED_HASH, 0f);
                    break;

                case RunnerState.Running:
                    Animator.SetFloat(SPEED_HASH, Speed);
                    HandleApproachingHurdles(hurdles, dt);
                    // Running turns to Finishing only once the race is finishing and the runner is
                    // past the line.
                    if (GameModule.raceState == HurdlingGame.RaceState.Finishing)
                    {
                        if (pos.x > GameModule.FinishLinePos.x)
                        {
                            State = RunnerState.Finishing;
                        }
                    }

                    break;

                case RunnerState.Jumping:
                    animTime += dt;
                    pos.y = jumpCurve.curve.Evaluate(Mathf.Clamp01(animTime / animDuration)) * jumpHeight;

                    if (animTime >= 0f && !soundPlayed) PlayJumpSound(false);
                    if (animTime >= animDuration)
                    {
                        landingParticles.Play();
                        PlayJumpSound(true);
                        State = RunnerState.Running;

                        // A computer runner behind the player lands 0.05 faster per unit of gap,
                        // e.g. 4 units behind gives 1.2; when level, ahead or when the player must
                        // win, it runs at 1.
                        if (!IsPlayer)
                        {
                            var dist = pos.x - GameModule.PlayerPos.x;
                            if (dist < 0)
                            {
                                Speed = 1f + dist * -0.05f;
                            }
                            else
                            {
                                Speed = 1f;
                            }

                            if (GameModule.PlayerMustWin)
                            {
                                Speed = 1f;
                            }
                        }
                    }

                    break;

                case RunnerState.HittingHurdle:
                    animTime += dt;

                    // Speed holds the advance value for the first 70%, then eases from
                    // stumbleSpeed towards 1, but t only reaches 0.3/0.7, about 0.43, so 0.75 ends
                    // near 0.86 before the reset to 1 below.
                    if (animTime < animDuration * 0.7f)
                    {
                        Speed = stumbleAdvance;
                        Animator.SetFloat(SPEED_HASH, Speed);
                    }
                    else
                    {
                        var t = (animTime - 0.7f * animDuration) / (animDuration * 0.7f);
                        Speed = Mathf.Lerp(stumbleSpeed, 1f, t);
                        Animator.SetFloat(SPEED_HASH, Speed);
                    }

                    if (animTime >= animDuration)
                    {
                        State = RunnerState.Running;
                        Speed = 1f;

                        // Computer runners get a multiplier of 1.7 to 1.9, pinned to 1.7 if the
                        // player must win or the runner leads by over 1 unit, and to 1.3 if the
                        // player must win and the runner leads at all.
                        if (!IsPlayer)
                        {
                            var dist = pos.x - GameModule.PlayerPos.x;
                            SpeedMul = Random.Range(1.7f, 1.9f);
                            if (GameModule.PlayerMustWin || dist > 1f)
                            {
                                SpeedMul = 1.7f;
                            }

                            if (GameModule.PlayerMustWin && dist > 0f)
                            {
                                SpeedMul = 1.3f;
                            }
                        }
                    }

                    break;

                case RunnerState.Finishing:
                    // Braking starts only past the runner's own FinishOffset; the first runner to
                    // reach that point becomes Winner and brakes at 1.5 per second, the others at
                    // 1.7.
                    if (pos.x > GameModule.FinishLinePos.x + FinishOffset)
                    {
                        if (GameModule.Winner == null)
                        {
                            GameModule.Winner = this;
                        }

                        Speed -= ((GameModule.Winner == this) ? 1.5f : 1.7f) * dt;
                        if (Speed <= 0.01f)
                        {
                            State = RunnerState.Stopped;
                        }
                    }

                    Animator.SetFloat(SPEED_HASH, Speed);
                    break;
            }

            if (State == RunnerState.Running || State == RunnerState.Jumping
                || State == RunnerState.HittingHurdle || State == RunnerState.Finishing)
            {
                pos.x += Speed * SpeedMul * dt;
                transform.position = pos;
            }

            // Jump height h shifts the shadow -3h in x and +2h in z, then the shadow is pinned at
            // world y 0.01.
            var shadowPos = origShadowPos;
            shadowPos.x -= pos.y * 3;
            shadowPos.z += pos.y * 2;
            shadowTransform.localPosition = shadowPos;

            shadowPos = shadowTransform.position;
            shadowPos.y = 0.01f;
            shadowTransform.position = shadowPos;
        }

        /// <summary>
        /// Ignore marks a hurdle this runner has already jumped or hit, so each is handled once.
        /// Every threshold is widened by this frame's step, so a large dt can't carry the runner
        /// past it unseen.
        /// </summary>
        private void HandleApproachingHurdles(List<Hurdle> hurdles, float dt)
        {
            var pos = transform.position;
            var player = IsPlayer;
            var hurdle = FindNearestHurdle(pos, hurdles);
            if (hurdle == null)
            {
                return;
            }

            if (hurdle.Ignore)
            {
                return;
            }

            var distance = hurdle.transform.position.x - pos.x;

            if (player)
            {
                var dist = AdjustDistance(5f, dt);
                if (distance > dist && GameModule.raceState == HurdlingGame.RaceState.Running)
                {
                    canStartTrial = true;
                }
            }
            else if (!player && !jumpCheckDone)
            {
                // Computer runners roll once within 1.25 units: the roll gains 0.25 per unit
                // behind the player and loses 0.05 per unit ahead, so 2 units behind always jumps
                // and 4 ahead needs a raw 0.7. If the player must win, a leader never jumps and a
                // runner behind has its roll halved.
                var dist = AdjustDistance(1.25f, dt);
                if (distance < dist)
                {
                    var random = Random.value;
                    var diff = pos.x - GameModule.PlayerPos.x;
                    if (diff < 0)
                    {
                        random -= diff * 0.25f;
                    }
                    else
                    {
                        random -= diff * 0.05f;
                    }

                    if (GameModule.PlayerMustWin)
                    {
                        if (diff > 0)
                        {
                            random = 0f;
                        }
                        else
                        {
                            random *= 0.5f;
                        }
                    }

                    if (random >= 0.5f)
                    {
                        Jump(Random.value < 0.25f);
                        hurdle.Ignore = true;
                    }
                    else
                    {
                        jumpCheckDone = true;
                    }
                }
            }

            // Any runner, the player too, within 0.4 units of an unhandled hurdle knocks it down
            // and stumbles; a jump decided earlier in this call has already set Ignore.
            if (!hurdle.Ignore)
            {
                var dist = AdjustDistance(0.4f, dt);

                DebugDistance(hurdle, dist, Color.green, true);

                if (distance < dist)
                {
                    hurdle.FallDown(this);
                    hurdle.Ignore = true;
                    jumpCheckDone = false;
                    HitHurdle();
                }
            }

            if (player)
            {
                var dist = AdjustDistance(3f, dt);

                // Starts a trial only when the race is running with no active trial, then moves
                // the race into InTrial.
                if (distance < dist && !hurdle.Ignore && canStartTrial && GameModule.NeedToGenerateTrial
                    && GameModule.raceState == HurdlingGame.RaceState.Running
                    && GameModule.activeTrial == null)
                {
                    GameModule.trialBehaviour.StartTrial(0f);

                    GameModule.raceState = HurdlingGame.RaceState.InTrial;
                    canStartTrial = false;
                }

                dist = AdjustDistance(1.25f, dt);

                var closestDist = AdjustDistance(0.6f, dt);
                var farthestDist = AdjustDistance(0.8f, dt);

                DebugDistance(hurdle, dist, Color.red, true);
                DebugDistance(hurdle, closestDist, Color.cyan, false);
                DebugDistance(hurdle, farthestDist, Color.cyan, false);

                // The player jumps only after CorrectOnFirst and only 0.6 to 1.25 units out;
                // beyond 0.8 a super jump has a 25% chance.
                if (distance < dist && distance > closestDist
                                    && !hurdle.Ignore && GameModule.trialResult == TrialResult.CorrectOnFirst)
                {
                    Jump(distance > farthestDist && Random.value < 0.25f);
                    hurdle.Ignore = true;
                }
            }
        }

        internal void LookAtWinner(Transform winner)
        {
            LookAt.lookAtBodyWeight = 0.2f;
            LookAt.lookAtHeadWeight = 0.5f;
            LookAt.lookAtEyesWeight = 1f;
            // Sets a held sad expression and turns body, head and eyes toward the winner, starting
            // from a point 2 units ahead and 0.7 up.
            LookAt.StartLookingAt(winner, Random.Range(0.33f, 0.7f));
            LookAt.SetCurrentLookAtTargetPos(transform.position + new Vector3(2f, 0.7f, 0f));

            facialExpressions.Happiness = -1f;
            facialExpressions.holdExpression = true;

            var eyeFollower = GetComponentInChildren<EyeFollower>();
            if (eyeFollower != null)
            {
                eyeFollower.lookAtPosition = winner.position + Vector3.up * 0.7f;
            }
        }

        /// <summary>
        /// soundPlayed is set even with no sound set assigned, so the take-off check fires once per
        /// jump.
        /// </summary>
        private void PlayJumpSound(bool landing)
        {
            if (jumpSound != null)
            {
                audioSrc.enabled = true;
                audioSrc.clip = landing ? landingSound.GetRandomClip() : jumpSound.GetRandomClip();
                audioSrc.pitch = Random.Range(0.9f, 1.1f);
                audioSrc.Play();
            }

            soundPlayed = true;
        }

        /// <summary>
        /// Only standing hurdles in this runner's own lane, at or ahead of pos, count; returns null
        /// when none is left.
        /// </summary>
        internal Hurdle FindNearestHurdle(Vector3 pos, List<Hurdle> hurdles)
        {
            var minDist = float.MaxValue;
            Hurdle closestHurdle = null;

            foreach (var hurdle in hurdles)
            {
                if (Index != hurdle.Index || hurdle.FallenDown) continue;
                var x = hurdle.transform.position.x - pos.x;
                if (x >= 0f && x < minDist)
                {
                    minDist = x;
                    closestHurdle = hurdle;
                }
            }

            return closestHurdle;
        }

        /// <summary>
        /// e.g. 1.25 at Speed 1, SpeedMul 1.8 and dt 0.02 becomes 1.286.
        /// </summary>
        private float AdjustDistance(float dist, float dt)
        {
            return dist + Speed * SpeedMul * dt;
        }

        /// <summary>
        /// Calls compile only when UNITY_EDITOR is defined; the line spans 2 units across the lane,
        /// and check false draws nothing.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private static void DebugDistance(Hurdle hurdle, float dist, Color col, bool check)
        {
            if (check)
            {
                Debug.DrawLine(hurdle.transform.position - new Vector3(dist, 0f, 1f),
                               hurdle.transform.position - new Vector3(dist, 0f, -1f),
                               col);
            }
        }
    }
}
