/*
 * Plays a victory sound and makes the player avatar dance. The avatar either turns to face the
 * camera or spins once over the length of the clip. Map inputs are turned off one frame after the
 * dance starts. When the audio stops, the dance flag is cleared and inputs come back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BirdQuestWinningEffects : MonoBehaviour
{
    Animator anim;

    [SerializeField]
    [Tooltip("Turns to camera, otherwise does 360*")]
    public bool turnToCamera = false;

    private void Start()
    {
        // The animator is taken from the avatar, not from this object, so the dance plays on the
        // player character.
        anim = QuateVia.adventuremap.AvatarNavigator.Instance.GetComponentInChildren<Animator>();
    }

    public void WinningDance()
    {
        GetComponent<AudioSource>().Play();
        anim.SetBool("Dance", true);
        StartCoroutine(Inputs(false));

        if (turnToCamera == true) {
            // The look target uses the avatar's own height, so the avatar turns only around the
            // vertical axis.
            QuateVia.adventuremap.AvatarNavigator.Instance.transform.LookAt(new Vector3(Camera.main.gameObject.transform.position.x, QuateVia.adventuremap.AvatarNavigator.Instance.transform.position.y, Camera.main.gameObject.transform.position.z));
        }
        else
        {
            StartCoroutine(Rotate(GetComponent<AudioSource>().clip.length, QuateVia.adventuremap.AvatarNavigator.Instance, 1));
        }

        if (GetComponent<AudioSource>().isPlaying)
        {
            StartCoroutine(WaitForSound());
        }
    }

    IEnumerator Rotate(float duration, QuateVia.adventuremap.AvatarNavigator avatar, int r)
    {
        Quaternion startRot = avatar.gameObject.transform.rotation;
        float t = 0.0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            // The rotation is built on the starting rotation, and t / duration runs from 0 to 1,
            // so r full turns are made; r = 1 gives 360 degrees. On the last frame t can pass
            // duration slightly.
            avatar.gameObject.transform.rotation = startRot * Quaternion.AngleAxis(t / duration * (360 * r), Vector3.up);
            yield return null;
        }
    }

    IEnumerator Inputs(bool i)
    {
        yield return null;
        if (QuateVia.adventuremap.AdventureMapLevelSelector.Instance)
            QuateVia.adventuremap.AdventureMapLevelSelector.Instance.EnableInputs = i;
    }

    public IEnumerator WaitForSound ()
    {
        // The dance bool stays set until the AudioSource reports that it has stopped playing.
        yield return new WaitUntil(() => !GetComponent<AudioSource>().isPlaying);
        anim.SetBool("Dance", false);
        StartCoroutine(Inputs(true));
    }
}
