// Stand-in for the physics library: the game imports this namespace but uses no joints.
namespace FarseerPhysics.Dynamics.Joints
{
    public static class JointsNamespaceAnchor
    {
    }
}
