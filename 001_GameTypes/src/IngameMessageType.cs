namespace GameTypes
{
    /// <summary>
    /// Kinds of in-game message; everything after Text names a pickup, flag or weapon event.
    /// </summary>
    public enum IngameMessageType
    {
        Text,
        BigPowerUp,
        SmallPowerUp,
        BoostPowerUp,
        InvisiblePowerUp,
        CTFFlag,
        EnergyPowerUp,
        ShieldPowerUp,
        CustomWeapon
    }
}
