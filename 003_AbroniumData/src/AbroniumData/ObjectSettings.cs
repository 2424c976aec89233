using System.Collections.Generic;

namespace AbroniumData
{
    /// <summary>
    /// The definition of one object type; Properties is its "id:value;…" settings string.
    /// </summary>
    public class GameplayObjectSetting
    {
        public int SettingID { get; set; }
        public string ClassName { get; set; }
        public string Properties { get; set; }
    }

    /// <summary>
    /// The object type definitions of a settings file.
    /// </summary>
    public class ObjectSettings
    {
        public List<GameplayObjectSetting> GameplayObjectSettings { get; set; }
    }
}
