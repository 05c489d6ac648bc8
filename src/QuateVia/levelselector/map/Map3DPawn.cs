/*
 * Wraps a 3D content object as a map pawn. Assigning Content reparents the object under the pawn,
 * caches its shadow sprite and one other renderer, may give it a random yaw, and settles which
 * MapPawnBounds to use. The bounds component on the content is preferred, and one on the pawn
 * itself is destroyed when the content has its own. Alpha only switches the cached renderers on or
 * off. A pawn is saved only when its content carries a Joint, which CreateJoint adds to the first
 * rigidbody found under the pawn.
 */
using QuateVia.levelselector.map;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class Map3DPawn : MapPawn
    {
        private Renderer m_contentObjectRenderer;

        private GameObject m_contentObject;

        private SpriteRenderer m_contentShadow;

        private MapPawnBounds m_contentBounds;

        [SerializeField]
        private bool randomRotation = true;

        public virtual GameObject Content
        {
            get { return m_contentObject; }
            set
            {
                // The previous content is only detached to the scene root, not destroyed, so the
                // caller still owns it.
                if (m_contentObject != null)
                {
                    m_contentObject.transform.parent = null;
                }

                m_contentObject = value;
                if (value != null)
                {
                    m_contentObject.transform.parent = transform;
                    // The shadow is the first SpriteRenderer in the content's hierarchy. Because a
                    // SpriteRenderer is also a Renderer, the loop below has to skip it to find the
                    // model renderer.
                    m_contentShadow = m_contentObject.GetComponentInChildren<SpriteRenderer>();
                    // Cleared first so that a renderer from the previous content cannot survive
                    // when the new content has nothing but a shadow.
                    m_contentObjectRenderer = null;
                    var renderers = value.GetComponentsInChildren<Renderer>();
                    foreach (var rendy in renderers)
                    {
                        if (rendy != m_contentShadow)
                        {
                            m_contentObjectRenderer = rendy;
                            break;
                        }
                    }

                    if (randomRotation)
                    {
                        // The content turns by a random angle between 0 and 360 degrees about the
                        // world Y axis. The pivot is the world origin, so content placed away from
                        // the origin moves as well as turns.
                        m_contentObject.transform.RotateAround(Vector3.zero, Vector3.up, RandRange.RandFloat(0, 360));
                    }

                    // Bounds are only recomputed for non-null content. The null branch below keeps
                    // the old m_contentBounds.
                    UpdatePawnBounds();
                }
                else
                {
                    m_contentShadow = null;
                    m_contentObjectRenderer = null;
                }
            }
        }

        /// <summary>
        /// Expects m_contentObject to be set.
        /// </summary>
        private void UpdatePawnBounds()
        {
            m_contentBounds = m_contentObject.GetComponent<MapPawnBounds>();
            var mapPawnBounds = gameObject.GetComponent<MapPawnBounds>();
            if (m_contentBounds != null)
            {
                if (mapPawnBounds != null)
                {
                    // The pawn's own bounds component is removed when the content brings one, and
                    // the inherited m_pawnBounds reference is dropped with it.
                    Destroy(mapPawnBounds);
                    m_pawnBounds = null;
                }
            }
            else
            {
                // Falls back to the pawn's own component, which may be null as well.
                m_contentBounds = mapPawnBounds;
            }
        }

        public override MapPawnBounds PawnBounds
        {
            get
            {
                // Resolved lazily. While neither object has bounds this returns null and tries
                // again on every read.
                if (m_contentBounds == null)
                {
                    UpdatePawnBounds();
                }

                return m_contentBounds;
            }
        }

        public override bool ShouldSave
        {
            get
            {
                // Only the content root object is checked for a Joint.
                var isFalling = Content != null && Content.GetComponent<Joint>() != null;
                return isFalling;
            }
        }

        public override void CreateJoint() // Create a falling joint that needs to keep position after saving
        {
            // GetComponentInChildren also searches this object. Without a rigidbody nothing is
            // added.
            Rigidbody rigidbody = GetComponentInChildren<Rigidbody>();
            if (rigidbody != null)
            {
                var content = rigidbody.gameObject;
                var joint = content.AddComponent<ConfigurableJoint>();

                // The joint pins the body in place: all linear motion is locked, rotation is
                // limited, and weak angular springs (spring 1, damper 10) pull the body back
                // toward its rest orientation.
                joint.autoConfigureConnectedAnchor = true;
                joint.configuredInWorldSpace = true;
                joint.anchor = Vector3.zero;
                joint.axis = Vector3.up;
                joint.secondaryAxis = Vector3.right;
                joint.angularXMotion = ConfigurableJointMotion.Limited;
                joint.angularYMotion = ConfigurableJointMotion.Limited;
                joint.angularZMotion = ConfigurableJointMotion.Limited;
                joint.xMotion = ConfigurableJointMotion.Locked;
                joint.yMotion = ConfigurableJointMotion.Locked;
                joint.zMotion = ConfigurableJointMotion.Locked;
                // The target is the body's current world position, so the body holds where it was
                // when the joint was made.
                joint.targetPosition = content.transform.position;
                joint.targetAngularVelocity = Vector3.zero;
                var drive = joint.angularXDrive;
                drive.positionSpring = 1;
                drive.positionDamper = 10;
                joint.angularXDrive = drive;
                drive = joint.angularYZDrive;
                drive.positionSpring = 1;
                drive.positionDamper = 10;
                joint.angularYZDrive = drive;
                joint.rotationDriveMode = RotationDriveMode.XYAndZ;
                // Projection snaps the body back once it drifts more than 0.01 units or 10 degrees
                // off the joint.
                joint.projectionMode = JointProjectionMode.PositionAndRotation;
                joint.projectionDistance = 0.01f;
                joint.projectionAngle = 10;
                // Infinite break force and torque mean the joint never breaks under load.
                joint.breakForce = Mathf.Infinity;
                joint.breakTorque = Mathf.Infinity;
            }
        }

        private float m_fakeAlpha = 1;
        public override float Alpha
        {
            get
            {
                return m_fakeAlpha;
            }
            set
            {
                m_fakeAlpha = value;
                // There is no real fading: any alpha below 1 hides both renderers and the value is
                // only remembered. Renderers that Content did not find are skipped.
                bool enabled = value >= 1.0f;
                if (m_contentObjectRenderer != null)
                    m_contentObjectRenderer.enabled = enabled;
                if (m_contentShadow != null)
                    m_contentShadow.enabled = enabled;
            }
        }

        public override MapLevelProgress.Pawn GetProgressData()
        {
            // The GameObject name serves as the pawn id. MapLevelBatch.CreateFrom finds the
            // selected level again by comparing names.
            return new MapLevelProgress.Pawn(name, Positioner.GetPosition());
        }
    }
}
