/// <summary>
/// The set of music tracks a MusicPlayer plays for a map.
/// </summary>
public enum TrackSet
{
	First,
	Second,
	Third
}
