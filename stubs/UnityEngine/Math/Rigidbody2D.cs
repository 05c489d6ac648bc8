// Stand-in for the Unity engine (UnityEngine.Rigidbody2D): not Unity's code. A plain stand-in: it
// holds its fields and no step moves it; MovePosition and position move the transform at once.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private bool m_Sleeping;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        /// <summary>
        /// The force and mode are ignored and only the sleep flag clears, unlike Unity, which
        /// applies the force to the body.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            m_Sleeping = false;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position)
        {
            AddForceAtPosition(force, position, ForceMode2D.Force);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            m_Sleeping = false;
        }

        public void AddTorque(float torque)
        {
            AddTorque(torque, ForceMode2D.Force);
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            m_Sleeping = false;
        }

        public void WakeUp()
        {
            m_Sleeping = false;
        }

        /// <summary>
        /// Nothing here ever sets m_Sleeping true, so this always gives false.
        /// </summary>
        public bool IsSleeping()
        {
            return m_Sleeping;
        }
    }
}
