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
    protected GameplayScene scene;

    protected HostTest()
    {
        NewWorld();
    }

    /// <summary>
    /// An empty world with the example's scene; the config folder stays.
    /// </summary>
    protected void NewWorld()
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

    /// <summary>
    /// The striker's weapon hits a collider, as Unity reports it to the striking weapon. By default
    /// it hits the other fighter's weapon 0.5 m beside that fighter's hip, 0.5 m from the hand.
    /// </summary>
    protected static void Strike(Fighter striker, Fighter struck, Vector3 impulse)
    {
        Strike(striker, struck.weapon.GetComponent<Collider>(), impulse, struck.hip.transform.position + new Vector3(0.5f, 0, 0));
    }

    protected static void Strike(Fighter striker, Collider struck, Vector3 impulse, Vector3 point)
    {
        striker.weapon.gameObject.SendMessage("OnCollisionEnter", new Collision(struck, impulse, point));
    }

    /// <summary>
    /// The wrist, elbow, shoulder and scapula strengths above a hand.
    /// </summary>
    protected static JointStrength[] Arm(Hand hand)
    {
        var wrist = hand.GetComponentInParent<JointStrength>();
        var elbow = wrist.transform.parent.GetComponent<JointStrength>();
        var shoulder = elbow.transform.parent.GetComponent<JointStrength>();
        return new[] { wrist, elbow, shoulder, shoulder.transform.parent.GetComponent<JointStrength>() };
    }
}
