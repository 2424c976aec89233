/*
 * Names each configurable setting, and each member's implicit integer value is its position, from
 * Speed = 0 to Particles_explosion2 = 78. SettingTypes.settingTypes holds the value kind of each
 * setting at that same index, so the two lists must change together.
 */
namespace GameTypes
{
    public enum SettingName
    {
        Speed,
        Mass,
        Width,
        Shield,
        Acceleration,
        IsAirUnit,
        WeaponType,
        RotateShip,
        MoneyValue,
        Texture,
        Animation,
        UseIngameMessages,
        UseParticleSystem,
        TakeOverTime,
        SFX,
        IngameMessageType,
        SettingsID,
        WaveNr,
        DeployTime,
        NrOfObjects,
        FrozenTime,
        AimSpeed,
        Range,
        ReloadTime,
        TintColor,
        ObjectShape,
        RotationSpeed,
        Duration,
        Damage,
        DamageRadius,
        DamageOwner,
        DamageTeam,
        ParticleEffect,
        ParticleSystem_main,
        Particles_main,
        SFXDie,
        IsShockWavable,
        IsTouchable,
        IsGravitonable,
        IsPickable,
        IsRopable,
        IsKickable,
        IsMovable,
        AddToCollisionManager,
        EnergyUsage,
        IconTexture,
        SettingsID2,
        Altitude,
        InitialWeaponSettingsID,
        RopeGunSettingsID,
        TeamWeaponTowerSettingsID,
        TeamWeaponBaseSettingsID,
        UseBloom,
        Name,
        SettingsIDList,
        IgnoreTouchNr,
        Height,
        ParticleSystem_explosion,
        ParticleSystem_explosionsmoke,
        Particles_explosion,
        Particles_explosionsmoke,

        /// <summary>
        /// Blank lines do not affect numbering, so TintColor_effect_main directly follows
        /// Particles_explosionsmoke and takes the value 61.
        /// </summary>
        TintColor_effect_main,
        ZIndex,
        Rotation3D,
        RotationSpeed3D,
        IsWireFrame,
        UseTeamColor,

        /// <summary>
        /// Map_Lives is 67, and the count runs on unbroken to 78. A new setting goes at the end,
        /// together with a matching SettingTypes entry appended at the same position.
        /// </summary>
        Map_Lives,
        Map_NrOfToWin,
        Map_Money,
        Map_Time,
        Map_WaveWaitTime,
        Map_DeployTime,
        Restitution,
        LinearDrag,
        Map_NrOfCloudLayers,
        ParticleEffect_offset,
        ParticleSystem_explosion2,
        Particles_explosion2
    }
}
