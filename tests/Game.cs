using System;
using System.IO;
using BepInEx;
using TrueSens;
using UnityEngine;
using Xunit;

// The plug-in is loaded once, as BepInEx loads it once a game: its patches and settings are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the tests play it: the plug-in loaded over a config file the run wrote, the log kept,
// and a match under way.
static class Game
{
    public static readonly StringWriter Log = new StringWriter();
    public static readonly FirstPersonController Player;

    static Game()
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), "[Sensitivity]\nMouse DPI = 1600\n");
        Console.SetOut(Log);
        Host.LoadPlugin();
        Player = Host.StartMatch();
    }

    // Each test starts from the same settings and a still mouse.
    public static void Reset()
    {
        Plugin.On.Value = true;
        Plugin.Dpi.Value = 800;
        Plugin.Cm360.Value = 30f;
        Plugin.AdsMult.Value = Plugin.ScopedMult.Value = 1f;
        Player.aiming = Player.scoped = false;
        Player.yaw = 0f;
        PauseManager.Instance.gamepad = Settings.Instance.toggleTwoAxis = false;
        Input.mouseHeld = false;
    }
}
