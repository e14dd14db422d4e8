// Stand-in for the Unity engine's PhysicsMaterial2D (engine API used by src/; not the engine's code).
// Only assigned to colliders by src; no friction or bounce is simulated.
namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
    }
}
