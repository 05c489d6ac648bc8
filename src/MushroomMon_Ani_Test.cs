using UnityEngine;

/// <summary>
/// Plays the mushroom monster's animations on its animator.
/// </summary>
public class MushroomMon_Ani_Test : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private string deathTrigger = "Death";

    public void DeathAni()
    {
        if (animator != null)
        {
            animator.SetTrigger(deathTrigger);
        }
    }
}
