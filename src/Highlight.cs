/*
 * Emits a two-layer highlight from the attached particle system, green for correct, red for wrong
 * and white otherwise. It can call a listener once the particle lifetime has passed.
 */
using QuateVia;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class Highlight : MonoBehaviour {
    public enum HighlightType { CORRECT, WRONG, UNDEFINED };

    private DefaultGameObjectDelegate listener;
    
    private Color32 GetColor(HighlightType type) {
        switch (type) {
            case HighlightType.CORRECT:
                return Color.green;
            case HighlightType.WRONG:
                return Color.red;
            default:
                return Color.white;
        }
    }

    public void Emit(Transform followTransform, Vector3 offset, HighlightType type, DefaultGameObjectDelegate listener = null) 
    {
        Vector3 position = Vector3.zero;
        // With a FollowTransform component, the target and offset go to it and the emit position
        // stays zero; without one, the position is the target's plus the offset; with no target,
        // the offset itself is the position.
        if ( followTransform != null )
        {
            FollowTransform followTransformScript = GetComponent<FollowTransform>();
            if( followTransformScript != null )
            {
                followTransformScript.followTarget = followTransform;
                followTransformScript.offset = offset;
            }
            else
            {
                position = followTransform.position + offset;
            }
        }
        else
        {
            position = offset;
        }
        
        float animationTime = GetComponent<ParticleSystem>().main.startLifetime.constant;

        Color32 color = GetColor(type);

        ParticleSystem particleSystem = GetComponent<ParticleSystem>();
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        
        // base particle
        emitParams.position = position;
        emitParams.velocity = Vector3.zero;
        emitParams.startSize = particleSystem.main.startSize.constant;
        emitParams.startLifetime = animationTime;
        emitParams.startColor = color;
        particleSystem.Emit(emitParams, 1);
        
        // white particle inside
        emitParams.startSize = (particleSystem.main.startSize.constant) * 0.4f;
        emitParams.startColor = Color.white;
        particleSystem.Emit(emitParams, 1);

        if ( listener != null )
        {
            // Only one listener is kept, so a second Emit before the callback replaces the first;
            // the call comes 0.1 s after the lifetime, for example 1.1 s for a 1 s lifetime.
            this.listener = listener;
            EventScheduler.Instance.ScheduleEvent(CallListener, animationTime + 0.1f);
        }
    }

    private void CallListener()
    {
        if (listener == null)
        {
            return;
        }
        listener.Invoke(this.gameObject);
        listener = null;
    }
}
