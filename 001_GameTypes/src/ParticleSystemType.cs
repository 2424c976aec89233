/*
 * Enumerates particle system kinds numbered by position, from BoostTrail = 0 through fire_fireball
 * = 38, so new members belong at the end to keep existing values fixed.
 */
namespace GameTypes
{
    public enum ParticleSystemType
    {
        BoostTrail,
        EnergyBase,
        ExplosionSmoke,
        Explosion,
        MineTrail,
        FreezeExplosion,
        FreezeExplosionSmoke,
        LaserExplosionSmoke,
        SmallEnergyGenerator,
        MediumEnergyGenerator,
        BigEnergyGenerator,
        LaserBeam,
        LightBeams,
        SuperLaserBeam,
        RopeMagnet,
        CampFireSmoke,
        SewerSteam,
        Wreckage,
        ColorSmoke,
        EnergyBaseDriveOver,
        GravityTrail,
        LaserWeaponSmoke,
        Rings,
        AfterBurner,
        Blast01,
        BombTrail,
        CheckPointEffect,
        Debris01,
        /// <summary>
        /// FlameExplosion is 28 here but 21 in ParticleEffectType, so an integer cast between the
        /// two enums yields a different member, not the same-named one.
        /// </summary>
        FlameExplosion,
        FlameImpact,
        HeatSeeker,
        HookImpact,
        MortarImpact,
        PlasmaBlast,
        PlasmaBlast2,
        Smoke,
        Spark,
        TorpedoExplosion,
        fire_fireball
    }
}
