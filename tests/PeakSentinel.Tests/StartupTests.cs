// A: the plug-in loads, wires itself and patches the game.
using System.IO;
using Xunit;

namespace PeakSentinel.Tests;

public class StartupTests
{
    [Fact]
    public void LoadsBindsTheConfigAndKeepsAChangedValueAcrossARestart()
    {
        string root;
        using (var lobby = new Lobby())
        {
            root = lobby.Root;
            // The log is passed as the failure message, so a failed load shows what was logged.
            Assert.True(lobby.Log.Contains("Peak Sentinel 1.1.6 loaded: block cheat spawns True"), lobby.Log);
            string config = File.ReadAllText(Path.Combine(root, "BepInEx", "config", "peaksentinel.cfg"));
            foreach (string section in new[] { "[Debug]", "[Manager]", "[Protection]", "[Cheat detection]", "[Other]", "[Flood]", "[Flight]", "[Stamina]", "[Speedrun]" })
                Assert.Contains(section, config);
            // Writing false here must show up as "False" in the restarted plug-in's load line.
            lobby.Set("Protection", "BlockCheatSpawns", false);
        }
        using (var restarted = new Lobby(root))
            Assert.Contains("loaded: block cheat spawns False", restarted.Log);
    }
}
