/// <summary>
/// Mutable record holding a slot, position, velocity and three flags.
/// </summary>
public sealed class SpawnInfo
{
	public int slot;

	public Microsoft.Xna.Framework.Vector2 position;

	public Microsoft.Xna.Framework.Vector2 velocity;

	public bool isAlive;

	public bool isLinked;

	public bool isTrigger;
}
