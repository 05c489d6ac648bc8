/*
 * Drives an avatar that throws pooled items at a target. ThrowRoutine spawns an item, places it in
 * the right hand through ResetItem, and plays the throw trigger and sound. After a short delay it
 * releases the item as a physics body on a low arc. Items go back to the pool when ThrownObject
 * reports a hit. The routine ends with a random correct or wrong reaction.
 */
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.sound;
using QuateVia.ui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShootingAvatar : MonoBehaviour
{
    private Animator animator;
    private PlayerAvatar avatar;
    private int throwHash;

    public GameObject throwedItemPrefab;

    public AudioClip throwSound;

    /// <summary>
    /// Caches the animator and trigger hash and creates a pool of four items, so ThrowRoutine
    /// depends on Start having run.
    /// </summary>
    private void Start()
    {
        avatar = transform.GetComponent<PlayerAvatar>();
        animator = avatar.ModelInstance.GetComponent<Animator>();
        throwHash = Animator.StringToHash("Throw");

        ObjectPool.CreatePool(throwedItemPrefab, 4);
    }

    private void OnEnable()
    {
        ThrownObject.OnItemHit += HandleThrownHit;
    }

    private void OnDisable()
    {
        ThrownObject.OnItemHit -= HandleThrownHit;
    }

    private void HandleThrownHit(GameObject thrownItem, GameObject collidedObject)
    {
        ObjectPool.Recycle(thrownItem);
    }

    public IEnumerator ThrowRoutine(Transform target, bool wasCorrect)
    {
        //Spawn and prepare
        GameObject thrownItem = ObjectPool.Spawn(throwedItemPrefab);
        ThrownObject thrown = thrownItem.GetComponent<ThrownObject>();
        ResetItem(thrownItem);

        // A wrong throw has no collider, so it cannot report a hit, and the routine waits a fixed
        // time instead.
        if (!wasCorrect)
        {
            Transform model = thrownItem.transform.Find("Model");
            model.GetComponent<Collider>().enabled = false;
        }
        else
        {
            //Disable hitten colliders
            List<GameObject>  plushies = ObjectPoolExtensions.GetSpawned(throwedItemPrefab);

            // A correct throw ignores collisions with other spawned items whose colliders are
            // still enabled.
            foreach (GameObject plushie in plushies)
            {
                if (plushie != thrownItem)
                {
                    ThrownObject to = plushie.GetComponent<ThrownObject>();
                    if (to.GetCollider().enabled)
                    {
                        Physics.IgnoreCollision(to.GetCollider(), thrown.GetCollider());
                    }
                }
            }
        }

        //Play animations
        animator.ResetTrigger(throwHash);
        // Resetting first clears a stale trigger so the throw fires once.
        animator.SetTrigger(throwHash);

        if (throwSound != null)
        {
            SoundEngine.Instance.Play(throwSound, 1, 1);
        }
        // The item stays in the hand for 0.25 seconds before it is detached and made
        // non-kinematic.
        yield return new WaitForSeconds(0.25f);

        thrownItem.transform.parent = null;
        Rigidbody rigidBody = thrownItem.GetComponent<Rigidbody>();
        rigidBody.isKinematic = false;
        rigidBody.interpolation = RigidbodyInterpolation.Interpolate;

        //Throw now
        float velocity = 10;
        // The impulse is the direction for the low arc scaled by the fixed speed of 10.
        Vector3 dir = Trajectory.CalculateAngle(thrownItem.transform.position, target.position, velocity, PreferredTrajectory.LOW);
        rigidBody.AddForce(dir * velocity, ForceMode.Impulse);

        thrown.flying = true;
        thrown.expectingHit = wasCorrect;

        float timer = 0;
        if (wasCorrect)
        {
            // Waits until ThrownObject clears flying, and gives up with an error after 2 seconds
            // so the coroutine cannot hang.
            while (thrown.flying)
            {
                timer += Time.deltaTime;
                if (timer > 2)
                {
                    Debug.LogError("Missed target item: " + target + ", ID: " + target.GetInstanceID() + ", position: " + target.position);
                    break;
                }
                yield return null;
            }

        }
        else
        {
            yield return new WaitForSeconds(0.75f);
        }
        CharacterReaction(wasCorrect);
    }

    /// <summary>
    /// Returns a pooled item to its held state with physics off and its model shown, at the hand
    /// origin, with its flags cleared.
    /// </summary>
    private void ResetItem(GameObject thrownItem)
    {
        ThrownObject thrown = thrownItem.GetComponent<ThrownObject>();
        GameObject rightHand = avatar.GetBone(AvatarSlot.rightHandItem);
        Rigidbody rigidBody = thrownItem.GetComponent<Rigidbody>();

        rigidBody.isKinematic = true;
        rigidBody.interpolation = RigidbodyInterpolation.None;

        Transform model = thrownItem.transform.Find("Model");
        model.GetComponent<Collider>().enabled = true;
        model.GetComponent<Renderer>().enabled = true;

        thrownItem.transform.parent = rightHand.transform;
        thrownItem.transform.localScale = Vector3.one;
        thrownItem.transform.localRotation = Quaternion.Euler(Vector3.zero);
        thrownItem.transform.localPosition = Vector3.zero;

        thrown.flying = false;
        thrown.expectingHit = false;
    }

    //Wrong or Correct happyness
    public void CharacterReaction(bool wasCorrect)
    {
        //Start the correct animation
        string clipName;
        // The integer Range excludes its maximum, so index is 1 or 2, giving triggers such as
        // Correct1 or Wrong2.
        int index = Random.Range(1, 3);
        if (wasCorrect)
        {
            clipName = "Correct" + index;// as these names will be used in editor.
        }
        else
        {
            clipName = "Wrong" + index;// as these names will be used in editor.
        }
        animator.ResetTrigger(clipName);
        animator.SetTrigger(clipName);
    }
}
