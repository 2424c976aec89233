/*
 * Checks that a spawner's setting string is parsed into typed values keyed by setting number. It
 * also checks that the class named in the spawner receives the static content hook and the static
 * initializer. Parse runs the constructor under the invariant culture and restores the caller's
 * culture even when parsing throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Abronium;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

public class ProjectileSpawnerTests
{
    static ProjectileSpawner Parse(string setting)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            return new ProjectileSpawner(4, "Abronium.CTFFlagBase", setting, null, null);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SettingsAreParsedBySettingType()
    {
        // Entries are key:value pairs separated by semicolons, and the key decides the type. "0,5"
        // under key 1 reads as 0.5, key 24 gives a Color from three parts, and key 63 gives a
        // Vector3. A repeated key throws ArgumentException.
        Dictionary<int, object> settings = Parse("0:5;1:0,5;5:True;53:abc;24:1,2,3;63:1.5,0,2;54:7,8").settings;
        Assert.Equal(5, settings[0]);
        Assert.Equal(0.5f, settings[1]);
        Assert.Equal(true, settings[5]);
        Assert.Equal("abc", settings[53]);
        Assert.Equal(new Color(1, 2, 3), settings[24]);
        Assert.Equal(new Vector3(1.5f, 0, 2), settings[63]);
        Assert.Equal(new List<int> { 7, 8 }, settings[54]);
        Assert.Throws<ArgumentException>(() => Parse("0:1;0:2"));
    }

    [Fact]
    public void StaticContentHookReachesTheClass()
    {
        ProjectileSpawner spawner = Parse("0:1");
        // The hook sets the class's loaded flag, and the initializer clears it.
        spawner.InvokeStaticHook(null, null, null, null);
        Assert.True(CTFFlagBase.IsContentLoaded());
        spawner.InvokeStaticInitializer();
        Assert.False(CTFFlagBase.IsContentLoaded());

        GameRoot root = (GameRoot)RuntimeHelpers.GetUninitializedObject(typeof(GameRoot));
        // The root never ran its constructor, so its finalizer is suppressed. BoostZone's hook
        // then gets a root whose content field holds a bare ContentManager.
        GC.SuppressFinalize(root);
        typeof(GameRoot).GetField("content", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(root, new ContentManager(new GameServiceContainer()));
        ProjectileSpawner boost = new ProjectileSpawner(5, "Abronium.BoostZone", "0:1", null, null);
        boost.InvokeStaticHook(root, null, null, null);
        Assert.True(BoostZone.IsContentLoaded());
        boost.InvokeStaticInitializer();
        Assert.False(BoostZone.IsContentLoaded());
    }
}
