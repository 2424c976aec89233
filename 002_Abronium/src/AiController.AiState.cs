public sealed partial class AiController
{
    /// <summary>
    /// Names of the controller's AI states. Because the enum is private, only code inside
    /// AiController can use these values.
    /// </summary>
    private enum AiState
    {
        NotRecalculating,
        ControlTournament,
        RecalculatingInterval_Fight,
        RecalculationRandomizer,
        CheckObjectives,
        ReadyToFire,
        LeadSheep,
        FollowAIPoints,
        Wander,
        ChaseEnemy,
        ChaseObject,
        PickupWaffe,
        ManOverboard,
        DestroyTowerBlocks,
        Overtake
    }
}
