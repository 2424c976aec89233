/*
 * Holds one setting as a GameSettingType kind paired with an integer value, both readable and
 * writable; the nested GameType enum is not used by the class itself.
 */
namespace Abronium
{
    public class GameSetting
    {
        public enum GameType
        {
            Quickplay,
            Online,
            Native
        }

        private GameSettingType settingType;
        private int settingValue;

        public GameSetting() { }

        public GameSetting(GameSettingType _settingType, int _settingValue)
        {
            settingType = _settingType;
            settingValue = _settingValue;
        }

        public GameSettingType SettingType
        {
            get { return settingType;  }
            set { settingType = value; }
        }

        public int SettingValue
        {
            get { return settingValue; }
            set { settingValue = value; }
        }       

    }
}
