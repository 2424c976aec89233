/*
 * Groups sound cues; SoundManager.PlayCue2 takes one of these values as its first argument.
 */
namespace Abronium {
    /// <summary>
    /// Categories of sound cues.
    /// </summary>
    public enum EventCategory {
        Ambience = 0,

        Ingame_Events = 1,

        Ingame_Pickups = 2,

        Music_MainMenu = 3,

        Music_InGame = 4,

        UI_menu = 5,

        Weapons_action = 6,

        Weapons_fire = 7
    }
}
