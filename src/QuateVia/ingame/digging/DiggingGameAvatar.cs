/*
 * Drives the digging avatar's animator, tools and particles, and keeps its eyes wandering. Start
 * finds the pick, shovel and right-hand transforms and records the digging particles' base size,
 * speed and gravity, so DigDirt can rescale from those values each time. Walk, DigDirt and DigRock
 * face along the step direction, hold an animator bool for movementTime and then face the main
 * camera again. HitObstacle sets the Wrong trigger and plays rock-hit particles for two seconds.
 * Start must run before these coroutines, and TrialItemFactory must be set, as DiggingGame.Awake
 * does, before Update reads it.
 */
using System.Collections;
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.ingame.digging
{
  public class DiggingGameAvatar : MonoBehaviour
  {
    /// <summary>
    /// Hashed animator parameter ids, computed once.
    /// </summary>
    private static readonly int DIG = Animator.StringToHash("Dig");
    private static readonly int ROCK = Animator.StringToHash("Rock");
    private static readonly int WRONG = Animator.StringToHash("Wrong");
    private static readonly int WALKING = Animator.StringToHash("Walking");

    public Animator avatarAnimator;

    EyeFollower avatarEyes;
    Transform shovel, pick, rightHand;
    ParticleSystem diggingParticles;

    /// <summary>
    /// Base particle values captured in Start and scaled from on every DigDirt call.
    /// </summary>
    float diggingParticleStartSize;

    float diggingParticleStartSpeed;

    float diggingParticleStartGravity;

    [SerializeField]
    ParticleSystem rockHitParticles;

    [SerializeField]
    ParticleSystem rockDestroyParticles;

    /// <summary>
    /// Seconds until the next gaze change; zero or below makes the next Update pick a new target.
    /// </summary>
    float lookAtTime = 0;
    Color dirtColor;

    Camera mainCam;
    
    internal BaseItemFactory TrialItemFactory { get; set; }

    void Awake()
    {
      mainCam = Camera.main;
    }

    void Start()
    {
      avatarAnimator = transform.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();

      // The pick stays hidden until DigRock swaps it in for the shovel.
      pick = transform.FindTransformInChildren("Pick(Clone)");
      pick.gameObject.SetActive(false);

      shovel = transform.FindTransformInChildren("Shovel(Clone)");
      rightHand = transform.FindTransformInChildren("RightHandIndex2");

      diggingParticles = shovel.GetComponentInChildren<ParticleSystem>();
      diggingParticleStartSize = diggingParticles.main.startSize.constant;
      diggingParticleStartSpeed = diggingParticles.main.startSpeed.constant;
      diggingParticleStartGravity = diggingParticles.main.gravityModifier.constant;

      avatarEyes = GetComponent<EyeFollower>();
    }

    void Update()
    {
      if (shovel != null && shovel.gameObject.activeSelf) {
        // Ok, this is probably silly but it works: as the inverse kinematics has already
        // been processed during this frame, don't do anything without the LookAt which
        // will move the shovel through the avatar's hand.
        shovel.LookAt(rightHand);

        // Rotate shovel to point upwards
        shovel.transform.localRotation.SetLookRotation(rightHand.transform.position, Vector3.up);
      }

      lookAtTime -= Time.deltaTime;
      if (lookAtTime < 0) {
        // The integer Range excludes its maximum, so this is a 50/50 choice, and Range(2,5) below
        // yields 2, 3 or 4 seconds.
        if (Random.Range(0, 2) == 0) {
          // Look to random direction
          avatarEyes.lookAtPosition = transform.position + new Vector3(Random.Range(-5f, 5f), Random.Range(-5f, 5f), 0);
          lookAtTime = Random.Range(2,5);
        } else {
          // Look at random object
          var objects = TrialItemFactory.activeTrialObjects;
          if (objects != null && objects.Count > 0) {
            avatarEyes.lookAtPosition = objects[Random.Range(0, objects.Count)].transform.position;
            lookAtTime = Random.Range(0.7f, 2);
          } else {
            // don't call as often when objects are not available
            lookAtTime = 0.2f;
          }
        }
      }
    }

    public void LookAt(Transform lookTarget)
    {
      // Move head towards position
      avatarEyes.lookAt = lookTarget;
    }

    public IEnumerator HitObstacle(Transform obstacle, float obstacleSize, Color obstacleColor)
    {
      avatarAnimator.SetTrigger(WRONG);
      rockHitParticles.transform.localScale = Vector3.one * obstacleSize;
      rockHitParticles.transform.position = obstacle.position;

      var main = rockHitParticles.main;
      main.startColor = obstacleColor;

      rockHitParticles.gameObject.SetActive(true);
      rockHitParticles.Play();

      yield return new WaitForSeconds(2f);

      rockHitParticles.Stop();
      avatarAnimator.ResetTrigger(WRONG);
    }

    public IEnumerator Walk(DigStep direction, float movementTime)
    {
      avatarAnimator.SetBool(WALKING, true);

      // Uses the DigStep integer value as an x offset of one unit, without the block-size scaling
      // that Dig applies.
      var targetPosition = transform.position + (int)direction * Vector3.right;
      transform.LookAt(targetPosition);

      yield return new WaitForSeconds(movementTime);

      transform.LookAt(mainCam.transform);
      avatarAnimator.SetBool(WALKING, false);
    }

    public IEnumerator DigDirt(DigStep direction, float movementTime, float blockSize)
    {
      // Change the size of the digging particles based on the size of the blocks
      float particleSizeMultiplier = blockSize / 0.2857143f;
      var main = diggingParticles.main;
      main.startSize = diggingParticleStartSize * particleSizeMultiplier;
      main.startSpeed = diggingParticleStartSpeed * particleSizeMultiplier;
      main.gravityModifier = diggingParticleStartGravity * particleSizeMultiplier;
      // Until SetDirtColor is called, dirtColor holds the all-zero default Color.
      main.startColor = dirtColor;

      shovel.gameObject.SetActive(true);
      pick.gameObject.SetActive(false);

      yield return StartCoroutine(Dig(DIG, direction, movementTime, blockSize, diggingParticles));
    }

    public IEnumerator DigRock(Transform rock, DigStep direction, float movementTime, float blockSize, Color rockColor)
    {
      rockDestroyParticles.transform.localScale = Vector3.one * blockSize;
      rockDestroyParticles.transform.position = rock.position;

      shovel.gameObject.SetActive(false);
      pick.gameObject.SetActive(true);

      yield return StartCoroutine(Dig(ROCK, direction, movementTime, blockSize, rockDestroyParticles));
    }

    private IEnumerator Dig(int animationId, DigStep direction, float movementTime, float blockSize, ParticleSystem particles)
    {
      // Resetting lookAtTime at the start and end makes Update choose a new gaze target right
      // away.
      lookAtTime = 0;
      if (particles != null) {
        particles.Play();
      }
      avatarAnimator.SetBool(animationId, true);

      // The facing offset is scaled by blockSize.
      var targetPosition = transform.position + (int)direction * Vector3.right * blockSize;
      transform.LookAt(targetPosition);

      yield return new WaitForSeconds(movementTime);

      transform.LookAt(mainCam.transform);
      if (particles != null) {
        particles.Stop();
      }
      avatarAnimator.SetBool(animationId, false);
      lookAtTime = 0;
    }

    public void SetDirtColor(Color color)
    {
      dirtColor = color;
    }

    internal void Smile()
    {
      // Full happiness, held for 5 seconds.
      AvatarExpressions expressions = gameObject.AddOrGetComponent<AvatarExpressions>();
      expressions.Happiness = 1f;
      expressions.HoldExpressionFor = 5.0f;
    }
  }
}
