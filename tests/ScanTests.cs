/*
 * Tests the scan that runs a while after Load and configures scene rigidbodies. It sets masses by
 * body name, adds foot bodies to knees, weighs armour, sets damping and spin caps from colliders,
 * gives weapons a shared material, sets joint projection and retunes the floor. Most tests create
 * their extra objects before Load and then step the engine 2.1 seconds, past the scan's delay. The
 * last test reloads scenes to check which parts run again for each scene name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ScanTests : HostTest
{
    private static readonly Vector3 size = new Vector3(0.2f, 0.2f, 0.2f);

    private static Rigidbody Body(Fighter fighter, string name)
    {
        // Finds one of the fighter's body rigidbodies by its exact name. Throws if none matches.
        return fighter.health.GetComponentsInChildren<Rigidbody>().First(b => b.name == name);
    }

    [Fact]
    public void MassesFollowBodyNamesAndUpperCaseKneesGetAFoot()
    {
        Rigidbody both = GameContent.Body("shoulder_elbow", null, Vector3.zero, 5f, size);
        Rigidbody lowerKnee = GameContent.Body("knee_l", null, Vector3.zero, 5f, size);
        GameContent.Child("FootBallMesh", lowerKnee.transform, Vector3.zero).AddComponent<BoxCollider>();
        Rigidbody bareKnee = GameContent.Body("KNEE_X", null, Vector3.zero, 5f, size);
        Rigidbody crate = GameContent.Body("crate", null, Vector3.zero, 5f, size);
        Load();
        Engine.Step(2.1f);

        var expected = new (string name, float mass)[]
        {
            ("hip", 11f), ("Spine1", 12f), ("spine2", 13f), ("scapula_R", 0.7f), ("shoulder_R", 1.8f),
            ("elbow_R", 1.4f), ("wrist_R", 0.5f), ("hip_joint", 8f), ("KNEE_L", 3.6f)
        };
        foreach (var (name, mass) in expected)
            Assert.Equal(mass, Body(A, name).mass);
        // A name containing both "shoulder" and "elbow" gets the elbow mass of 1.4.
        Assert.Equal(1.4f, both.mass);
        Assert.Equal(5f, crate.mass);

        // Only the fighter's knee gets a foot rigidbody: one kilogram, interpolated, continuous
        // dynamic, and held by a FixedJoint.
        Rigidbody foot = A.knees[0].transform.Find("FootBallMesh").GetComponent<Rigidbody>();
        Assert.Equal(1f, foot.mass);
        Assert.Equal(RigidbodyInterpolation.Interpolate, foot.interpolation);
        Assert.Equal(CollisionDetectionMode.ContinuousDynamic, foot.collisionDetectionMode);
        Assert.Same(foot, A.knees[0].GetComponent<FixedJoint>().connectedBody);

        // The lower-case knee keeps the knee mass but gets no foot body or joint, even though it
        // has a FootBallMesh child. The upper-case knee without that child gets no joint either.
        Assert.Equal(3.6f, lowerKnee.mass);
        Assert.Null(lowerKnee.transform.Find("FootBallMesh").GetComponent<Rigidbody>());
        Assert.Null(lowerKnee.GetComponent<FixedJoint>());
        Assert.Equal(3.6f, bareKnee.mass);
        Assert.Null(bareKnee.GetComponent<FixedJoint>());
    }

    [Fact]
    public void RootArmourGainsItsTableWeight()
    {
        Rigidbody unknown = GameContent.SpawnArmour("Bucket(Clone)", 5f, Vector3.zero);
        Rigidbody rack = GameContent.Body("rack", null, Vector3.zero, 5f, size);
        GameObject greaves = GameContent.Child("Greaves", rack.transform, Vector3.zero);
        greaves.AddComponent<Armour>();
        greaves.AddComponent<BoxCollider>();
        Load();
        Engine.Step(2.1f);

        // The scene's armour gets its table weight. An unlisted name and a body holding armour
        // only on a child keep 5.
        Assert.Equal(7.2f, scene.armour.mass, 4);
        Assert.Equal(5f, unknown.mass);
        Assert.Equal(5f, rack.mass);
    }

    [Fact]
    public void DragAndSpinCapComeFromTheBodysOwnSolidColliders()
    {
        Rigidbody box = GameContent.Body("crate", null, new Vector3(0, 5, 0), 2f, new Vector3(0.2f, 0.4f, 0.2f));
        Rigidbody bare = new GameObject("bare").AddComponent<Rigidbody>();
        Rigidbody shell = GameContent.Body("shell", null, Vector3.zero, 2f, size);
        shell.GetComponent<Collider>().isTrigger = true;
        GameContent.Body("core", shell.transform, Vector3.zero, 2f, Vector3.one);
        Load();
        Engine.Step(2.1f);

        // The 0.2 × 0.4 × 0.2 box of 2 kg gives 0.091 for both dampings and a spin cap of about
        // 18.3.
        Assert.Equal(0.091f, box.linearDamping, 3);
        Assert.Equal(0.091f, box.angularDamping, 3);
        Assert.Equal(18.3f, box.maxAngularVelocity, 1);
        // A body with no collider, and one whose own collider is a trigger, fall back to 0.05
        // damping and a cap of 20. The child's collider does not count for the shell.
        foreach (Rigidbody body in new[] { bare, shell })
        {
            Assert.Equal(0.05f, body.linearDamping);
            Assert.Equal(0.05f, body.angularDamping);
            Assert.Equal(20f, body.maxAngularVelocity);
        }
        // Every rigidbody, including inactive and asset ones, carries exactly one
        // RigidbodyAutoConfig.
        Assert.All(Resources.FindObjectsOfTypeAll<Rigidbody>(), b => Assert.Single(b.GetComponents<ImprovedPhysics.RigidbodyAutoConfig>()));
    }

    [Fact]
    public void WeaponsShareOneBouncyMaterialAndJointsProject()
    {
        Load();
        Engine.Step(2.1f);

        // All weapon colliders across all fighters must share one material instance, while the hip
        // keeps no material.
        var materials = scene.fighters.SelectMany(f => f.weapon.GetComponentsInChildren<Collider>()).Select(c => c.sharedMaterial).Distinct().ToList();
        PhysicsMaterial bouncy = Assert.Single(materials);
        Assert.Equal("WeaponBouncy", bouncy.name);
        Assert.Equal(0.8f, bouncy.bounciness);
        Assert.Equal(PhysicsMaterialCombine.Minimum, bouncy.bounceCombine);
        Assert.Equal(0.9f, bouncy.staticFriction);
        Assert.Equal(0.9f, bouncy.dynamicFriction);
        Assert.Equal(PhysicsMaterialCombine.Average, bouncy.frictionCombine);
        Assert.Null(A.hip.GetComponent<Collider>().sharedMaterial);

        Assert.All(A.hip.GetComponents<ConfigurableJoint>(), joint =>
        {
            Assert.Equal(JointProjectionMode.PositionAndRotation, joint.projectionMode);
            Assert.Equal(5f, joint.projectionAngle);
            Assert.Equal(0.02f, joint.projectionDistance);
        });
    }

    [Fact]
    public void FloorMaterialIsRetunedAfterOneSecond()
    {
        var other = new PhysicsMaterial("Floor_Wood") { bounciness = 0.5f };
        PhysicsMaterial floor = scene.floor.sharedMaterial;
        Load();
        // Before one second the floor material is still unchanged.
        Engine.Step(0.9f);
        Assert.Equal(PhysicsMaterialCombine.Average, floor.bounceCombine);

        Engine.Step(0.2f);
        Assert.Equal(0.1f, floor.bounciness);
        Assert.Equal(PhysicsMaterialCombine.Minimum, floor.bounceCombine);
        Assert.Equal(PhysicsMaterialCombine.Average, floor.frictionCombine);
        // A separate material named like a floor material is left alone, so only the floor's own
        // material is retuned.
        Assert.Equal(0.5f, other.bounciness);
        Assert.Equal(PhysicsMaterialCombine.Average, other.bounceCombine);
    }

    [Fact]
    public void SceneNameChoosesWhatRunsAgain()
    {
        Load();
        Engine.Step(2.1f);
        PhysicsMaterial floor = scene.floor.sharedMaterial;
        Rigidbody late = GameContent.Body("hip", null, Vector3.zero, 5f, size);

        floor.bounciness = 0.5f;
        // MainMenu reruns neither part. Arena retunes only the floor. LevelEditor retunes the
        // floor and masses, so the hip created late reaches 11.
        SceneManager.LoadScene("MainMenu");
        Engine.Step(2.1f);
        Assert.Equal(0.5f, floor.bounciness);
        Assert.Equal(5f, late.mass);

        SceneManager.LoadScene("Arena");
        Engine.Step(2.1f);
        Assert.Equal(0.1f, floor.bounciness);
        Assert.Equal(5f, late.mass);

        floor.bounciness = 0.5f;
        SceneManager.LoadScene("LevelEditor");
        Engine.Step(2.1f);
        Assert.Equal(0.1f, floor.bounciness);
        Assert.Equal(11f, late.mass);
    }
}
