// Stand-in for the physics library: the game imports this namespace but uses nothing from it. It
// must hold no copies of the framework types, or the game's Vector3/Matrix/MathHelper clash.
namespace Farseer.Xna.Framework
{
    public static class FarseerXnaNamespaceAnchor
    {
    }
}
