/*
 * Emits item particles at a point. With no radius it uses the system's default emission from that
 * local position. With a radius it emits an even ring moving outward in the XY plane, the XZ plane
 * or a camera's plane, and that camera defaults to the main camera.
 */
using QuateVia;
using UnityEngine;

public class ItemParticles : MonoBehaviour
{
    public enum ParticlePlane { XYPlane, XZPlane, CameraAligned }
    public ParticlePlane particlePlane;
    
    [Space]
    [SerializeField] private Camera alignCamera;

    private ParticleSystem _particleSystem;
    
    public int particles = 30;
    [SerializeField] private Vector3 particlePlaneOffset = Vector3.zero;
    [SerializeField] private Vector3 cameraAlignOffset = Vector3.zero;

    private ParticleSystem ItemParticleSystem
    {
        get
        {
            if ( _particleSystem == null )
            {
                _particleSystem = GetComponent<ParticleSystem>();
            }
            return _particleSystem;
        }
    }

    private void Start()
    {
        if (alignCamera == null && particlePlane == ParticlePlane.CameraAligned)
        {
            alignCamera = Camera.main;
        }
    }

    public void EmitParticles(Vector3 point, float r = 0f)
    {
        if (r > 0)
        {
            // Dividing by the radius keeps the configured speed, since velocity is position times
            // this factor: radius 2 and speed 4 give factor 2, and a ring point 2 units out moves
            // at 4, when no camera offset is used.
            var startSpeed = ItemParticleSystem.main.startSpeed.constant / r;
            var angleIncrement = 2 * Mathf.PI / particles;
            var startSize = ItemParticleSystem.main.startSize.constant;
            var startLifetime = ItemParticleSystem.main.startLifetime.constant;
            var startColor = (Color32) ItemParticleSystem.main.startColor.color;
            var alignTransform = alignCamera != null ? alignCamera.transform : null;
            
            for (int i = 0; i < particles; ++i)
            {
                var angle = i * angleIncrement;
                var x = Mathf.Cos(angle);
                var z = Mathf.Sin(angle);
                // Angle 0 gives (0, r) and a quarter turn gives (-r, 0), so the ring starts at the
                // top and runs counter-clockwise; 30 particles sit 12 degrees apart.
                var xx = -r * z;
                var zz = r * x;

                var position = new Vector3(xx, zz, 0f);
                
                if (particlePlane == ParticlePlane.CameraAligned && alignTransform != null)
                {
                    // The camera offset is added before the camera axes are applied, so it shifts
                    // the ring within the camera plane and along the view direction, and it scales
                    // into the velocity too.
                    position = alignTransform.right   * (xx + cameraAlignOffset.x) +
                               alignTransform.up      * (zz + cameraAlignOffset.y) +
                               alignTransform.forward * cameraAlignOffset.z;
                } 
                else if (particlePlane == ParticlePlane.XZPlane)
                {
                    position = new Vector3(xx, 0f, zz);
                }

                var velocity = position * startSpeed;

                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
                emitParams.position = point + position + particlePlaneOffset;
                emitParams.velocity = velocity;
                emitParams.startSize = startSize;
                emitParams.startLifetime = startLifetime;
                emitParams.startColor = startColor;

                ItemParticleSystem.Emit(emitParams, 1);
            }
        }
        else
        {
            // With no radius, the object itself moves to the point in local space, and the system
            // emits the particle count with its own settings.
            transform.localPosition = point;
            ItemParticleSystem.Emit(particles);
        }
    }
}
