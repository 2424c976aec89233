namespace GameTypes
{
    /// <summary>
    /// Kinds of in-game message; after Text come pickup, flag and weapon events, then score popups.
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
        CustomWeapon,
        Reward,
        Assist,
        Kill,
        Bonus,
        Capture,
        Pickup
    }
}
