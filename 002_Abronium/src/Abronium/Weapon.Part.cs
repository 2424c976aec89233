namespace Abronium
{
  public abstract partial class Weapon
  {
  }
}
