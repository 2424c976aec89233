/*
 * Maps each setting to its value kind through one static array whose order mirrors SettingName, so
 * entry n belongs to the member whose implicit value is n. Both hold 79 items, so a SettingName
 * cast to int indexes the array directly. For example, index 9 (Texture) gives t and index 54
 * (SettingsIDList) gives iList.
 */
namespace GameTypes
{
    public struct SettingTypes
    {
        /// <summary>
        /// Adding, removing or reordering a SettingName member needs the same change here, or every
        /// later lookup returns the neighbouring setting's type, and an index past 78 throws
        /// IndexOutOfRangeException. Settings named after enums, such as IngameMessageType (15) and
        /// ObjectShape (25), are typed i here. The SettingType values named after enums appear
        /// nowhere in this array.
        /// </summary>
        public static SettingType[] settingTypes =
                {
                    SettingType.i,
                    SettingType.f,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.b,
                    SettingType.s,
                    SettingType.b,
                    SettingType.i,
                    SettingType.t,
                    SettingType.a,
                    SettingType.b,
                    SettingType.b,
                    SettingType.f,
                    SettingType.s,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.f,
                    SettingType.i,
                    SettingType.f,
                    SettingType.f,
                    SettingType.i,
                    SettingType.f,
                    SettingType.c,
                    SettingType.i,
                    SettingType.f,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.b,
                    SettingType.b,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.s,
                    SettingType.b,
                    SettingType.b,
                    SettingType.b,
                    SettingType.b,
                    SettingType.b,
                    SettingType.b,
                    SettingType.b,
                    SettingType.b,
                    SettingType.i,
                    SettingType.t,
                    SettingType.i,
                    SettingType.f,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.b,
                    SettingType.s,
                    SettingType.iList,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.c,
                    SettingType.i,
                    SettingType.v3,
                    SettingType.v3,
                    SettingType.b,
                    SettingType.b,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.i,
                    SettingType.f,
                    SettingType.f,
                    SettingType.f,
                    SettingType.f,
                    SettingType.i,
                    SettingType.f,
                    SettingType.i,
                    SettingType.i
                };
    }
}
