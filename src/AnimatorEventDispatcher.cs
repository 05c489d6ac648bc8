/*
 * Relays the Animator's root-motion and IK callbacks to subscribers of two events, passing the IK
 * layer index through.
 */
using QuateVia;
using UnityEngine;


[RequireComponent(typeof(Animator))]
public class AnimatorEventDispatcher : MonoBehaviour {
  public event DefaultDelegate onAnimatorMove;
  public event IntDelegate onAnimatorIK;


  void OnAnimatorMove() {
    if (onAnimatorMove != null) {
      onAnimatorMove();
    }
  }

  void OnAnimatorIK(int layerIndex) {
    if (onAnimatorIK != null) {
      onAnimatorIK(layerIndex);
    }
  }
}
