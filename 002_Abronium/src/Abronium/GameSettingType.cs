/*
 * Declares the kinds of game setting, numbered implicitly from 0 (TournamentMode) through 10
 * (DifficultyLevel) in declaration order.
 */
namespace Abronium
{
    public enum GameSettingType
    {
        TournamentMode,
        GameMode,
        TeamMode,
        MapSelectionMode,
        LocalHost,
        Players,
        Matches,
        AutoRearangeGroups,
        JoinInProgress,
        KnockoutMode,
        DifficultyLevel
    }
}
