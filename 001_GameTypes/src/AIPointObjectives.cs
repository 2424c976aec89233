/*
 * Lists the AI point objectives as plain enum values, numbered from zero in the order written.
 */
namespace GameTypes
{
    public enum AIPointObjectives
    {
        FirstPoint,
        LastPoint,
        Goal,
        DefendProtectBase,
        CTFFlag1,
        CTFFlag2,
        PointAndShoot1,
        PointAndShoot2,
        PickUp,
        EnergyBase,
        NewLap,
        FetchBase1,
        FetchBase2
    }
}
