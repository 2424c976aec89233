/*
 * Checks that the table has one entry for each SettingName, indexed by the enum value cast to int,
 * and that TintColor maps to SettingType.c.
 */
using System;
using GameTypes;
using Xunit;

public class SettingTypesTests
{
    [Fact]
    public void TableHoldsOneEntryPerSettingName()
    {
        Assert.Equal(Enum.GetValues(typeof(SettingName)).Length, SettingTypes.settingTypes.Length);
        Assert.Equal(SettingType.c, SettingTypes.settingTypes[(int)SettingName.TintColor]);
    }
}
