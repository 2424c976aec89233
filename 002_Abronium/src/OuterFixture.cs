/// <summary>
/// Key of a FloatingTextManager message; the messages are cast from 1, 2 and 3.
/// </summary>
public enum OuterFixture
{
    Msg1 = 1,
    Msg2,
    Msg3
}
