/// <summary>
/// A PhysicsItem collection with a stored selection index, a reset that empties it, and a random
/// index in [0, Count).
/// </summary>
public sealed class MapPool : FloodedRenderEngine.BatchRemovalCollection<PhysicsItem>
{
	public int selectedIndex;

	public MapPool()
	{
	}

	public void ResetCollection()
	{
		base.Clear();
	}

	public int GetRandomIndex()
	{
		return AbroniumData.RandomMath.Random.Next(base.Count);
	}
}
