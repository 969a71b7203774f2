/*
 * Hands Load a config text that sets only [Icons] Multishop to false, then checks that Multishop
 * reads false, the other listed entries true, debug logging false, the toggle key F, and that the
 * load message is logged. It also checks that exactly one reveal hook is attached, and that none
 * is left once the manager object is destroyed.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace AdvancedRadarScanner.Tests;

public class LoadTests : PluginTest
{
    [Fact]
    public void LoadingBindsTheConfigFileAndHooksRevealsUntilUnloaded()
    {
        Load("[Icons]\nMultishop = false\n");

        Assert.False(Plugin.EnableMultishop.Value);
        Assert.All(
            new[] { Plugin.EnableLegendaryChest, Plugin.EnableScrapper, Plugin.EnableEquipmentBarrel, Plugin.EnableVoidCradle, Plugin.EnableRadioScanner, Plugin.EnableLunar, Plugin.ShareIgnoredMarkers },
            entry => Assert.True(entry.Value));
        Assert.False(Plugin.DebugLogging.Value);
        Assert.Equal(KeyCode.F, Plugin.ToggleIgnoreShortcut.Value.MainKey);
        Assert.Contains("[Info   :Advanced Radar Scanner] Advanced Radar Scanner 0.3.17 loaded.", Output);
        Assert.Single(RevealHooks());

        UnityEngine.Object.Destroy(Manager);

        Assert.Empty(RevealHooks());
    }

    private static Delegate[] RevealHooks()
    {
        // Reflection reads the event's private delegate field, which is null while no hook is
        // attached.
        var hooks = (Delegate?)typeof(On.RoR2.ChestRevealer.RevealedObject)
            .GetField("OnEnable", BindingFlags.NonPublic | BindingFlags.Static)!
            .GetValue(null);
        return hooks?.GetInvocationList() ?? Array.Empty<Delegate>();
    }
}
