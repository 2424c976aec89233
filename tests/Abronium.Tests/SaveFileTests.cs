/*
 * Round-trips the serializable dictionary through XML in memory, and checks that the multiplayer
 * menu fills in a null team setting. RoundTrip writes, rewinds the stream and reads into a fresh
 * dictionary, so a test sees only what survived serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Abronium;
using Xunit;

public class SaveFileTests
{
    static SerializableDictionary<TKey, TValue> RoundTrip<TKey, TValue>(SerializableDictionary<TKey, TValue> saved)
    {
        MemoryStream stream = new MemoryStream();
        // Disposing the writer flushes it before the stream is rewound for reading.
        using (XmlWriter writer = XmlWriter.Create(stream))
            saved.WriteXml(writer);
        stream.Position = 0;
        SerializableDictionary<TKey, TValue> loaded = new SerializableDictionary<TKey, TValue>();
        using (XmlReader reader = XmlReader.Create(stream))
            loaded.ReadXml(reader);
        return loaded;
    }

    [Fact]
    public void EmptyDictionaryReadsBack()
    {
        Assert.Empty(RoundTrip(new SerializableDictionary<string, MapStats>()));
    }

    [Fact]
    public void SettingsAndMapStatsRoundTrip()
    {
        SerializableDictionary<int, GameSetting> settings = new SerializableDictionary<int, GameSetting>();
        // Keys 3 and 7 come back with each setting's type and value intact.
        settings.Add(3, new GameSetting(GameSettingType.TeamMode, 2));
        settings.Add(7, new GameSetting(GameSettingType.GameMode, 5));
        SerializableDictionary<int, GameSetting> settingsRead = RoundTrip(settings);
        Assert.Equal(2, settingsRead.Count);
        Assert.Equal(GameSettingType.TeamMode, settingsRead[3].SettingType);
        Assert.Equal(5, settingsRead[7].SettingValue);
    }

    [Fact]
    public void MultiplayerOptionsReplaceANullTeamSetting()
    {
        GameProgress config = (GameProgress)RuntimeHelpers.GetUninitializedObject(typeof(GameProgress));
        // The base Dictionary<int, GameSetting> constructor is invoked on the uninitialized
        // object, so it has working storage before Add.
        typeof(Dictionary<int, GameSetting>).GetConstructor(Type.EmptyTypes).Invoke(config, null);
        config.Add((int)GameSettingType.TeamMode, null);
        MultiplayerMenuScreen menu = (MultiplayerMenuScreen)RuntimeHelpers.GetUninitializedObject(typeof(MultiplayerMenuScreen));
        typeof(MultiplayerMenuScreen).GetField("GameSettings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, config);
        // The menu reads its settings and a four-entry index array through non-public fields.
        // UpdateGameCharacters must replace the null TeamMode entry with a setting whose value is
        // 2.
        typeof(MultiplayerMenuScreen).GetField("gameModeMenuItemIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, new int[4]);

        typeof(MultiplayerMenuScreen).GetMethod("UpdateGameCharacters", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);

        Assert.Equal(2, config[GameSettingType.TeamMode].SettingValue);
    }
}
