// Stand-in for the Unity engine's Joint2D, WheelJoint2D and JointSuspension2D (engine API used by src/; not the engine's code).
// Joints keep their settings; no constraint is solved.
namespace UnityEngine
{
    public struct JointSuspension2D
    {
        public float angle { get; set; }
        public float dampingRatio { get; set; }
    }

    public abstract class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public class WheelJoint2D : Joint2D
    {
        public JointSuspension2D suspension { get; set; }
    }
}
