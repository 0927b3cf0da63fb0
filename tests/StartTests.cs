/*
 * Checks that starting the plugin adds the manager and binds every listed setting into the cfg
 * named by the plugin's Guid. It also checks that edits to that file are read by the next World
 * built on the same directory, while untouched values keep their defaults.
 */
using System.IO;
using OreWeakSpots;
using Xunit;

public class StartTests : Harness
{
    private static readonly string[] Keys =
    {
        "Enabled", "DebugLog", "AllRocks", "OreNames", "Excluded", "SpotCount", "SpotSize", "SpotLifetime", "MaxDistance",
        "MinSpacing", "ActiveDuration", "SpotColor", "HitTolerance", "CritMultiplier", "CritNumberColor", "CritSound", "SoundVolume",
    };

    [Fact]
    public void StartBindsEverySettingWritesTheCfgAndReadsItBack()
    {
        string dir = NewConfigDir();
        World w = new World(dir);
        Assert.NotNull(w.Plugin.GetComponent<WeakSpotManager>());
        Assert.Contains("Shader usado: Sprites/Default", Log);
        Assert.Equal(10f, Plugin.SpotLifetime.Value);
        Assert.Equal(CritNumberColorOption.Amarelo, Plugin.CritNumberColor.Value);

        string cfg = Path.Combine(dir, Plugin.Guid + ".cfg");
        string text = File.ReadAllText(cfg);
        // The leading newline makes each key match only at the start of a line.
        foreach (string key in Keys) Assert.Contains("\n" + key + " = ", text);
        // The replacements match the default text, so this relies on DebugLog defaulting to false
        // and CritSound defaulting to Automatico.
        File.WriteAllText(cfg, text.Replace("DebugLog = false", "DebugLog = true").Replace("CritSound = Automatico", "CritSound = Nenhum"));

        new World(dir);
        Assert.True(Plugin.DebugLog.Value);
        Assert.Equal(CritSoundOption.Nenhum, Plugin.CritSound.Value);
        Assert.Equal(10f, Plugin.SpotLifetime.Value);
    }
}
