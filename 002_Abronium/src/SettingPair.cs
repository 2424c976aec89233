/// <summary>
/// Holds two two-element int arrays: FirstPair gets leftX and leftY, SecondPair gets rightX and
/// rightY; Empty() sets all four to zero.
/// </summary>
public struct SettingPair
{
    public int[] FirstPair;
    public int[] SecondPair;

    public SettingPair(int leftX, int rightX, int leftY, int rightY)
    {
        FirstPair = new int[2]{ leftX, leftY };
        SecondPair = new int[2] { rightX, rightY };
    }

    public static SettingPair Empty()
    {
        return new SettingPair(0, 0, 0, 0);
    }
}
