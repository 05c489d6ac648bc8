// Stand-in for the Unity engine (UnityEngine.Joint2D): not Unity's code. A plain stand-in: it
// holds its fields.
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }
}
