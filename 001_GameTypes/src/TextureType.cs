/*
 * Six texture kinds numbered by position, from Shadow = 0 through Texture3 = 5.
 */
namespace GameTypes
{
    public enum TextureType
    {
        Shadow,
        Freeze,
        Tinted,
        Texture1,
        Texture2,
        Texture3
    }
}
