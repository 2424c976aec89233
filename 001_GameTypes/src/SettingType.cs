/*
 * Value kinds a setting can take; SettingTypes assigns one to each SettingName.
 */
namespace GameTypes
{
    public enum SettingType
    {
        s,
        i,
        f,
        b,
        t,
        a,
        IngameMessageType,
        ParticleEffectType,
        ParticleSystemType,
        c,
        iList,
        ObjectShape,
        v3
    }
}
