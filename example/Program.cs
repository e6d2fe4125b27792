// The host's part, as the game and the loader would do it: lays out a gameplay scene from the game
// stand-in, loads the plugin (and, with --hip-unlock, the hip-unlock stand-in) through the loader
// stand-in, loads the scene and steps three seconds of game time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
        GameContent.LayGameplayScene(FloorMaterialName());
        var plugins = new List<Assembly> { typeof(ImprovedPhysics).Assembly };
        if (args.Contains("--hip-unlock"))
            plugins.Add(typeof(HipUnlocker).Assembly);
        Chainloader.Start(plugins.ToArray());
        SceneManager.LoadScene("Arena");
        Engine.Step(3f);
        Console.WriteLine("Config file: " + Path.Combine(Paths.ConfigPath, "com.yourname.ImprovedPhysics2.cfg"));
    }

    /// <summary>
    /// The game's floor material has the name that the plugin's FloorColliderSetting compares
    /// material names with; it is read from that method's code rather than written again here.
    /// </summary>
    public static string FloorMaterialName()
    {
        MethodInfo moveNext = AccessTools.EnumeratorMoveNext(AccessTools.Method(typeof(ImprovedPhysics), "FloorColliderSetting"));
        List<CodeInstruction> code = PatchProcessor.GetOriginalInstructions(moveNext);
        int compare = code.FindIndex(i => i.Calls(AccessTools.Method(typeof(string), "op_Equality")));
        return (string)code[compare - 1].operand;
    }
}
