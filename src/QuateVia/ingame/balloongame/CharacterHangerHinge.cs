/*
 * Hangs a character from balloons with 2D distance joints, one per tagged balloon. The joints are
 * kept in a list that pause events disable and re-enable. AttachToBalloons reuses existing joints
 * by index, adds missing ones and destroys extras. RemoveBalloon drops joints one at a time and
 * DestroyJoints drops them all. The pause subscription is made on Awake and removed on destroy
 * unless the game has exited.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.balloongame {
    public class CharacterHangerHinge : MonoBehaviour
    {
        List<Joint2D> joints;

        void Awake()
        {
            joints = new List<Joint2D>();
            Game.Instance.PauseEvent += OnPause;
        }

        void OnPause(bool value, PauseCause cause) {
            for (var i = joints.Count -1; i >= 0; i--) {
                var joint = joints[i];
                joint.enabled = !value;
            }
        }

        void OnDestroy() {
            if (!Game.Exited) {
                Game.Instance.PauseEvent -= OnPause;
            }
        }

        public void RemoveBalloon(GameObject balloon) {
            var connectedBody = balloon.GetComponent<Rigidbody2D>();
            var count = joints.Count;
            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (var i = count - 1; i >= 0; i--) {
                var joint = joints[i];
                if (joint.connectedBody == connectedBody) {
                    joints.RemoveAt(i);
                    Destroy(joint);
                }
            }
        }

        public void AttachToBalloons(float radius)
        {
            var balloons = GameObject.FindGameObjectsWithTag("TAG_INGAME");
            var count = joints.Count;
            for (var i = 0; i < balloons.Length; i++) {
                var balloon = balloons[i].gameObject;
                DistanceJoint2D dj = null;
                // Indexes past the old count get new joints. For example, 3 existing joints and 5
                // balloons reuse joints 0 to 2 and add two.
                if (i < count) {
                    dj = (DistanceJoint2D)joints[i];
                }
                var joint = AttachBalloon(balloon, radius, dj);
                if (dj == null) {
                    joints.Add(joint);
                }
            }
            // With 5 joints and 3 balloons, this destroys joints 4 and 3.
            for (var i = count - 1; i >= balloons.Length; i--) {
                Destroy(joints[i]);
                joints.RemoveAt(i);;
            }
        }

        public Joint2D AttachBalloon(GameObject balloon, float radius, DistanceJoint2D joint = null)
        {
            if (joint == null) {
                joint = gameObject.AddComponent<DistanceJoint2D>();
            }
            Vector2 connectedAnchor = balloon.transform.up.normalized * -radius;
            joint.connectedBody = balloon.transform.GetComponent<Rigidbody2D>();
            joint.connectedAnchor = connectedAnchor;
            // The connected anchor sits radius below the balloon along its up axis, so the rest
            // distance subtracts radius from the center-to-center gap.
            joint.distance = (balloon.transform.position - transform.position).magnitude - radius;
       		joint.anchor = Vector2.zero;
			joint.autoConfigureDistance = false;
			return joint;
        }


		internal void DestroyJoints(){
			for (var i = joints.Count - 1; i >= 0; i--) {
                Destroy(joints[i]);
            }
            joints.Clear();
		}
    }
}
