/*
 * Gives the player footstep particles: one effect object for each foot bone, grouped under a
 * shared parent that starts inactive. InitializeFootstepEffects must run first. If either foot is
 * missing no parent is made, and EnableEffect then returns at once, so no effect is ever shown.
 * UpdateEffect turns emission on when it is off and moves each effect to its foot. The emitting
 * flag records the last state passed to EnableEffect.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class AvatarFootstepEffects : MonoBehaviour
    {
        [SerializeField]
        private GameObject footstepParticlePrefab = null;
        
        private Transform leftFoot;
        private Transform rightFoot;

        private GameObject leftFootEffect = null;
        private ParticleSystem leftFootParticles = null;

        private GameObject rightFootEffect = null;
        private ParticleSystem rightFootParticles = null;

        private bool emitting = false;
        
        private GameObject footstepsParent;

        /// <summary>
        /// Each effect is spawned at its foot's position with no rotation and is given a readable
        /// name in the hierarchy.
        /// </summary>
        internal void InitializeFootstepEffects(GameObject player)
        {
            Transform temp;
            temp = player.transform.FindTransformInChildren("LeftFoot");
            if (null != temp)
            {
                leftFootEffect = Instantiate(footstepParticlePrefab, temp.position, Quaternion.identity);
                leftFootEffect.name = "Left Foot Particles";
                leftFoot = temp;
                leftFootParticles = leftFootEffect.GetComponentInChildren<ParticleSystem>();
            }

            temp = player.transform.FindTransformInChildren("RightFoot");
            if (null != temp)
            {
                rightFootEffect = Instantiate(footstepParticlePrefab, temp.position, Quaternion.identity);
                rightFootEffect.name = "Right Foot Particles";
                rightFoot = temp;
                rightFootParticles = rightFootEffect.GetComponentInChildren<ParticleSystem>();
            }

            // A parent is created only when both feet were found. Without it, no effect is shown.
            if (null != leftFootEffect && null != rightFootEffect)
            {
                footstepsParent = new GameObject("Footstep Particles");
                // Passing true keeps the world position each effect was spawned at when it is
                // re-parented.
                leftFootEffect.transform.SetParent(footstepsParent.transform, true);
                rightFootEffect.transform.SetParent(footstepsParent.transform, true);
            }
            
            if (null != footstepsParent)
            {
                // The effects start with emission off and the parent inactive; a later
                // EnableEffect(true) reactivates the parent.
                EnableEffect(false);
                footstepsParent.SetActive(false);
            }
        }

        /// <summary>
        /// When the parent is missing, EnableEffect leaves emitting false, so the foot positions,
        /// which may be null, are never read.
        /// </summary>
        public void UpdateEffect()
        {
            if (!emitting)
                EnableEffect(true);

            if (emitting)
            {
                leftFootEffect.transform.position = leftFoot.position;
                rightFootEffect.transform.position = rightFoot.position;
            }
        }

        public void EnableEffect(bool enable)
        {
            if (null == footstepsParent)
                return;

            // The parent is only ever activated here. Disabling stops new particles, but particles
            // already emitted run out on their own.
            if (!footstepsParent.activeSelf && enable)
            {
                footstepsParent.SetActive(true);
            }

            // The emission module is a struct that forwards to its particle system, so setting
            // enabled on this local copy still changes the system.
            var emission = leftFootParticles.emission;
            emission.enabled = enable;

            emission = rightFootParticles.emission;
            emission.enabled = enable;

            emitting = enable;
        }
    }
}
