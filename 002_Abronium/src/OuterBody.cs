/// <summary>
/// Icon kind of a Spark hint; callers only cast it from the icon index.
/// </summary>
public enum OuterBody
{
}
