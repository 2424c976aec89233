public sealed partial class Pathfinder
{
	public enum PathStatus
	{
		Idle,
		Searching,
		Found,
		Failed
	}

	/// <summary>
	/// Private, so search modes can be chosen only inside Pathfinder.
	/// </summary>
	private enum SearchMode
	{
		Greedy,
		BreadthFirst,
		AStar
	}
}
