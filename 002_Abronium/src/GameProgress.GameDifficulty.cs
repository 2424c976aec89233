public sealed partial class GameProgress
{
	/// <summary>
	/// Difficulty options nested in GameProgress. Normal has the value zero.
	/// </summary>
	public enum GameDifficulty
	{
		Normal,
		Gamepad,
		Kiosk,
		Showcase
	}
}
