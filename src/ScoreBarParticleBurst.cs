/*
 * Plays score bar particles: a WRONG highlight emits 30 wrong-burst particles, and any other type
 * emits one highlight particle plus 30 correct-burst particles.
 */
using UnityEngine;
using QuateVia;

public class ScoreBarParticleBurst : MonoBehaviour
{
    public ParticleSystem correctBurstParticles;
    public ParticleSystem correctHighlightParticles;
    public ParticleSystem wrongBurstParticles;

    internal void Burst(Highlight.HighlightType type)
    {

        if (type == Highlight.HighlightType.WRONG)
        {
            wrongBurstParticles.Emit(30);
        }
        else // default
        {
            correctHighlightParticles.Emit(1);
            correctBurstParticles.Emit(30);
        }
    }
}
