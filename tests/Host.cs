// The tests' host part: each test starts from an empty stand-in world with the example's gameplay
// scene, and loads the plugin through the loader stand-in as the example does. The stand-ins' world
// is static, so the tests run one at a time.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class HostTest
{
    protected readonly string configFolder = Path.Combine(Path.GetTempPath(), "improved-physics-tests", Guid.NewGuid().ToString());
    protected readonly GameplayScene scene;

    protected HostTest()
    {
        Engine.Reset();
        Paths.ConfigPath = configFolder;
        scene = GameContent.LayGameplayScene(Program.FloorMaterialName());
    }

    protected Fighter A => scene.fighters[0];
    protected Fighter B => scene.fighters[1];
    protected string ConfigText => File.ReadAllText(Path.Combine(configFolder, "com.yourname.ImprovedPhysics2.cfg"));

    /// <summary>
    /// Harmony patches are process-wide, so the plugin's earlier patches are removed before it
    /// patches again.
    /// </summary>
    protected ImprovedPhysics Load(bool hipUnlock = false)
    {
        new Harmony("com.example.ImprovedPhysics2").UnpatchAll("com.example.ImprovedPhysics2");
        if (hipUnlock)
            Chainloader.Start(typeof(ImprovedPhysics).Assembly, typeof(HipUnlocker).Assembly);
        else
            Chainloader.Start(typeof(ImprovedPhysics).Assembly);
        return (ImprovedPhysics)Chainloader.PluginInfos["com.yourname.ImprovedPhysics2"].Instance;
    }
}
