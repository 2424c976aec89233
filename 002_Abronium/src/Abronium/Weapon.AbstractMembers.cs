/*
 * Declares the two members that every concrete weapon must supply.
 */
namespace Abronium
{
  public abstract partial class Weapon
  {
    protected abstract void Fire3();
    public abstract FloodedRenderEngine.Material GetMaterial();
  }
}
