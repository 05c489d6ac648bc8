/*
 * Each frame, writes a fixed float to a named animator parameter, skipping the write while no
 * animator is assigned.
 */
using UnityEngine;

public class SetAnimatorSpeed : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private float speedValue = 1.0f;
    [SerializeField]
    private string speedParam = "Speed";

    private void Update()
    {
        if (animator != null)
        {
            animator.SetFloat(speedParam, speedValue);
        }
    }
}
