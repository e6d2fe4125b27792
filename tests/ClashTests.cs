/*
 * Drives weapon hits through Strike and checks the JointStrength percentages of the struck
 * holder's arm, hip and knee joints, both right after the hit and after further engine steps. Each
 * test loads the plugin and steps 2.1 s before striking. The tests compare exact rounded
 * percentages, so they fix the stagger's output for this impulse and hit point.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class ClashTests : HostTest
{
    /// <summary>
    /// The 4.9 impulse in the second test leaves every arm at 100, so the expected percentages in
    /// these tests rest on this 25-unit impulse.
    /// </summary>
    private static readonly Vector3 hit = new Vector3(0, 0, 25);

    [Fact]
    public void ClashStaggersTheStruckWeaponsHolderThenRecovers()
    {
        Load();
        Engine.Step(2.1f);
        Strike(A, B, hit);
        Strike(B, A, hit);

        JointStrength[] arm = Arm(B.hands[0]);
        foreach (Hand hand in new[] { B.hands[0], A.hands[0] })
            Assert.Equal(new[] { 76.9, 53.8, 76.9, 88.5 }, Arm(hand).Select(j => System.Math.Round(j.currentPercent, 1)));
        // Skip(2) drops the first two JointStrength components on the hip, so legs holds the hip's
        // remaining ones plus one per knee; which joints those are depends on the order of
        // components on the hip.
        JointStrength[] legs = B.hip.GetComponents<JointStrength>().Skip(2)
            .Concat(B.knees.Select(k => k.GetComponent<JointStrength>())).ToArray();
        Assert.All(legs, j => Assert.Equal(96f, j.currentPercent, 3));
        Assert.All(arm.Concat(legs), j => Assert.True(j.updateStrengthPercent));

        // In this default case, one second of stepping brings every staggered joint back to 100;
        // the mace test shows a slower hand.
        Engine.Step(1f);
        Assert.All(arm.Concat(legs), j => Assert.Equal(100f, j.currentPercent, 3));
    }

    [Fact]
    public void WeakHitsOtherLayersLooseCollidersOwnWeaponsAndDisabledScriptsDoNotStagger()
    {
        Load();
        Engine.Step(2.1f);
        Vector3 point = B.hip.transform.position + new Vector3(0.5f, 0, 0);
        GameObject debris = GameContent.Child("Debris", null, point);
        debris.layer = LayerMask.NameToLayer("Weapons");
        Rigidbody dagger = GameContent.Body("Dagger", A.health.transform, new Vector3(-0.5f, 1.5f, 0), 1f, Vector3.one);
        dagger.gameObject.layer = LayerMask.NameToLayer("Weapons");
        dagger.gameObject.AddComponent<Equipment>().grabbingHands.Add(A.hands[1]);

        // Each strike below must not stagger: an impulse of 4.9, a hit on the hip's collider, one
        // on a loose Weapons-layer object with no body, one on a dagger held by the striker's own
        // hands[1], and a strike after the striker's clash script is disabled.
        Strike(A, B, new Vector3(0, 0, 4.9f));
        Strike(A, B.hip.GetComponent<Collider>(), hit, point);
        Strike(A, debris.AddComponent<BoxCollider>(), hit, point);
        Strike(A, dagger.GetComponent<Collider>(), hit, point);
        A.weapon.GetComponent<WeaponClashScript>().SetEnable(false);
        Strike(A, B, hit);

        Assert.All(Arm(B.hands[0]).Concat(Arm(A.hands[1])), j => Assert.Equal(100f, j.currentPercent));

        SceneManager.LoadScene("MoveEditor");
        Assert.True(B.weapon.gameObject.AddComponent<WeaponClashScript>() == null);
    }

    [Fact]
    public void MaceStaggersHarderAndItsHandRecoveryLastsLonger()
    {
        A.weapon.bluntDamageDealer.bluntDamageType = BluntDamageType.Mace;
        Load();
        Engine.Step(2.1f);
        Strike(A, B, hit);

        // A mace drops the wrist to 72.3, against 76.9 for the default type; it has not recovered
        // after 1 s and is back to 100 by 1.6 s.
        JointStrength wrist = Arm(B.hands[0])[0];
        Assert.Equal(72.3f, wrist.currentPercent, 1);
        Engine.Step(1f);
        Assert.True(wrist.currentPercent < 99f);
        Engine.Step(0.6f);
        Assert.Equal(100f, wrist.currentPercent, 3);
    }

    [Fact]
    public void WithTwoHandsTheHandNearerTheHitTakesMore()
    {
        Load();
        Engine.Step(2.1f);
        // Sharing the weapon between two hands lifts hand 0's wrist from 76.9 to 84.1, and the
        // second hand gets a lighter 92.9.
        B.weapon.grabbingHands.Add(B.hands[1]);
        Strike(A, B, hit);

        Assert.Equal(84.1f, Arm(B.hands[0])[0].currentPercent, 1);
        Assert.Equal(92.9f, Arm(B.hands[1])[0].currentPercent, 1);
    }

    [Fact]
    public void EachWeaponCarriesOneClashScriptAfterStartupAndApplies()
    {
        Load();
        Engine.Step(2.1f);
        Assert.All(scene.fighters, f => Assert.Single(f.weapon.GetComponents<WeaponClashScript>()));

        // Opening the menu and applying three times must not stack extra clash scripts on a
        // weapon.
        InputAction.Press("<Keyboard>/f8");
        for (int i = 0; i < 3; i++)
        {
            GUI.Click("Apply Settings");
            Engine.Step(0.02f);
        }
        Assert.All(scene.fighters, f => Assert.Single(f.weapon.GetComponents<WeaponClashScript>()));
    }
}
