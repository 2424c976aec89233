/*
 * Enumerates particle effect kinds with implicit values by position, from Ship = 0 to Twinkle2 =
 * 29, so inserting a member anywhere but the end renumbers every member after it.
 */
namespace GameTypes
{
    public enum ParticleEffectType
    {
        Ship,
        PowerupSpawn,
        ShipExplosion,
        /// <summary>
        /// EnergyBase is 3 here but 1 in ParticleSystemType, because shared names do not share
        /// values across the two enums.
        /// </summary>
        EnergyBase,
        RocketTrail,
        PowerupPickup,
        FreezeProjectile,
        GravityParticle,
        ResizetoBig,
        ResizetoSmall,
        FreezeTrail,
        IntroSmokeLeft,
        IntroSmokeRight,
        ScorePoint,
        TeamSmoke,
        PowerupBoost,
        footballTrail,
        Spinner,
        CheckPointTargetHit,
        CrossTrail,
        ExplosionSmoke,
        FlameExplosion,
        FlameImpact,
        HookImpact,
        PlasmaBlast,
        ShieldEffect,
        Sparks10x40,
        Sparks20x100,
        Twinkle,
        Twinkle2
    }
}
