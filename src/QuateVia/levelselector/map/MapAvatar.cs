/*
 * Plays occasional long idle animations on the map avatar and points its eyes ahead. Start finds
 * the Animator on the PlayerAvatar model, records the current state as the idle state, and hangs a
 * LookTarget object from the hat bone for the EyeFollower. Update counts time spent in that idle
 * state and, after 30 seconds, fires a random trigger from longIdleAnimations. PlayerMoved resets
 * the count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.map
{
    public class MapAvatar : MonoBehaviour
    {
        private int idleHash;
        public string[] longIdleAnimations;

        private float waitBeforeNextAnimation = 30.0f;

        private Animator animator;

        public float timeIdled = 0.0f;

        private void Start()
        {
            animator = transform.GetComponent<avatar.PlayerAvatar>()
                .ModelInstance.GetComponent<Animator>();
            // Whatever state layer 0 is in at Start is treated as idle. Time only counts while the
            // animator is back in that exact state.
            idleHash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;

            GameObject hat = transform.GetComponent<avatar.PlayerAvatar>()
                .GetBone(avatar.AvatarSlot.hat);
            GameObject target = new GameObject();
            target.name = "LookTarget";
            target.transform.parent = hat.transform;
            // The offset is local to the hat bone, so the target moves with the head and keeps the
            // gaze ahead of it and slightly up.
            target.transform.localPosition = new Vector3(0.0f, 3.5f, 7.0f);

            transform.GetComponent<avatar.EyeFollower>().lookAt = target.transform;
        }

        private void Update()
        {
            if (timeIdled > waitBeforeNextAnimation)
            {
                timeIdled = 0.0f;
                // Random.Range with ints excludes the upper bound, so any entry can be picked and
                // the index stays in range.
                int trigger = Animator.StringToHash(
                    longIdleAnimations[Random.Range(0, longIdleAnimations.Length)]);
                // Clearing the trigger first drops any copy still pending before it is set again.
                animator.ResetTrigger(trigger);
                animator.SetTrigger(trigger);
            }
            else if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == idleHash)
            {
                timeIdled += Time.deltaTime;
            }
        }

        public void PlayerMoved()
        {
            timeIdled = 0.0f;
        }
    }
}
