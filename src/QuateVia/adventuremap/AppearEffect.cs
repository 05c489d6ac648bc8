/*
 * Plays a one-off appearance for an object: a particle burst and sounds, each limited by distance
 * to the avatar, plus an optional scale tween. The appearAnimPlayed flag is set only when some
 * part actually plays. Once set, it blocks further calls until ResetAppear clears it. The flag is
 * written to one byte by SerializeBytes and read back by DeserializeBytes. OnDestroy stops a tween
 * that is still running by its stored id.
 */
using System;
using Prime31.GoKitLite;
using QuateVia.adventuremap.serialization;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class AppearEffect : SaveableScript
    {
        [SpaceAttribute]
        [SerializeField]
        private bool playOnStart = true;
        
        [HeaderAttribute("Appear effect")]
        [SerializeField]
        private ParticleSystem appearParticlesPrefab;
        [SerializeField]
        private float destroyAfterSeconds = 2;
        [SerializeField]
        private AudioClip appearSound;
        [SerializeField]
        private AudioClip[] additionalSounds;
        
        /// <summary>
        /// effect's position offset from original main object
        /// </summary>
        [SerializeField]
        private Vector3 effectOffset = Vector3.zero;

        /// <summary>
        /// If nothing played, for example because the avatar was too far and no tween transform is
        /// set, the flag stays false and a later PlayEffect call can still play.
        /// </summary>
        private bool appearAnimPlayed;

        [HeaderAttribute("Scale tween")]
        [SerializeField]
        public Transform scaleTweenTransform;
        [SerializeField]
        private float scaleTweenDuration = 1f;
        /// <summary>
        /// A value of 0 means no tween has been started, and OnDestroy relies on that.
        /// </summary>
        private int scaleTweenID;

        private static Func<float, float, float> aos,
                aot;

        private void Start()
        {
            if (playOnStart)
            {
                PlayEffect();
            }
        }

        private void OnDestroy()
        {
            // HasInstance is checked before GoKitLite.instance is used, so no stop is attempted
            // when no tween system instance exists.
            if (GoKitLite.HasInstance && scaleTweenID != 0)
            {
                GoKitLite.instance.stopTween(scaleTweenID);
            }
        }

        /// <summary>
        /// Toggle on the appear effect again
        /// </summary>
        public void ResetAppear()
        {
            appearAnimPlayed = false;
        }

        public void PlayEffect(bool reverse = false)
        {
            try
            {
                if (!appearAnimPlayed)
                {
                    float distanceSqm = 0;
                    // With no avatar the distance stays 0, which passes the particle check. The
                    // sound branch tests HasInstance itself, so it does not play in that case.
                    if (AvatarNavigator.HasInstance)
                    {
                        distanceSqm = (transform.position - AvatarNavigator.Instance.transform.position).sqrMagnitude;
                    }
                    
                    // 30*30 is 900 squared units: an avatar 25 units away (625) gets particles,
                    // one 35 units away (1225) does not.
                    if (appearParticlesPrefab != null && distanceSqm <= (30*30))
                    {
                        var instance = Instantiate(appearParticlesPrefab);
                        instance.transform.position = transform.position + effectOffset;
                        // Destroying with a delay removes the spawned burst after
                        // destroyAfterSeconds, 2 by default.
                        Destroy(instance.gameObject, destroyAfterSeconds);
                        appearAnimPlayed = true;
                    }

                    // The sound radius is smaller, at 20 units (400 squared). An avatar 25 units
                    // away sees particles but hears nothing.
                    if (appearSound != null && AvatarNavigator.HasInstance && distanceSqm <= (20*20))
                    {
                        SoundEngine.Instance.Play3D(appearSound, gameObject);
                        appearAnimPlayed = true;
                        // Additional clips play only together with the main appear sound, each as
                        // its own 3D sound on this object.
                        if (additionalSounds != null && additionalSounds.Length > 0)
                        {
                            foreach (AudioClip clip in additionalSounds)
                            {
                                SoundEngine.Instance.Play3D(clip, gameObject);
                            }
                        }
                    }

                    if (scaleTweenTransform != null)
                    {
                        // The scale is captured before the tween changes it, so the completion
                        // handler can restore it exactly.
                        Vector3 originalScale = scaleTweenTransform.localScale;
                        Prime31.GoKitLite.GoKitLite.Tween tween;
                        if (reverse)
                        {
                            // A reverse play shrinks the object to 0.01 and has no completion
                            // handler, so the object stays that small.
                            tween = Prime31.GoKitLite.GoKitLite.instance.scaleTo(scaleTweenTransform,
	                            scaleTweenDuration, new Vector3(0.01f, 0.01f, 0.01f));
                            tween.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
                        }
                        else
                        {
	                        // A forward play grows the object from 0.01 back to its captured
	                        // scale. The handler then sets that scale exactly.
	                        tween = Prime31.GoKitLite.GoKitLite.instance.scaleFrom(scaleTweenTransform, scaleTweenDuration, new Vector3(0.01f,0.01f,0.01f));
	                        tween.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
	                        tween.setCompletionHandler(tr =>
	                        {
		                        tr.localScale = originalScale;
	                        });
                        }
                        
                        scaleTweenID = tween.getId();
                        appearAnimPlayed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The object name is logged too, because the exception alone does not say which
                // instance failed. Flags set before the throw stay set.
                Debug.LogException(ex);
                Debug.LogError("Error in " + gameObject.name);
            }
        }

        public override byte[] SerializeBytes()
        {
            // One byte: 1 if the appearance has played, 0 otherwise.
            return new[] { (byte) (appearAnimPlayed ? 1 : 0) };
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Only the first byte is read, and any value other than 1 counts as not played.
            appearAnimPlayed = bytes[0] == 1;
        }
    }
}
