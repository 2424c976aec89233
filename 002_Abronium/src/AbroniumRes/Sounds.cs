namespace AbroniumRes
{
    /// <summary>
    /// Names of the CTF carrier messages; each name held is the member's own name.
    /// </summary>
    public static class Sounds
    {
        public const string CTF_PointForCarrier = nameof(CTF_PointForCarrier);
        public const string CTF_MinusPointForCarrierCarrier = nameof(CTF_MinusPointForCarrierCarrier);
    }
}
