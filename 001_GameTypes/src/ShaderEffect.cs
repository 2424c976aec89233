/*
 * Two shader choices: None is 0 and the default value, Bloom is 1.
 */
namespace GameTypes
{
    public enum ShaderEffect
    {
        None,
        Bloom
    }
}
