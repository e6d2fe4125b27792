using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class HipAndMenuTests : HostTest
{
    /// <summary>
    /// Sets the local rotation outright, so 0 degrees puts the hip back upright.
    /// </summary>
    private static void Tilt(Fighter fighter, float degrees)
    {
        fighter.hip.transform.localRotation = Quaternion.AngleAxis(degrees, Vector3.forward);
    }

    /// <summary>
    /// The HIP joint's spring and damper, in its X and YZ drives.
    /// </summary>
    private static float[] HipDrives(Fighter fighter)
    {
        // Only the first ConfigurableJoint on the hip is read.
        var joint = fighter.hip.GetComponents<ConfigurableJoint>()[0];
        return new[] { joint.angularXDrive.positionSpring, joint.angularXDrive.positionDamper, joint.angularYZDrive.positionSpring, joint.angularYZDrive.positionDamper };
    }

    private static readonly float[] loose = { 1f, 1f, 1f, 1f };
    private static readonly float[] recorded = { 3000f, 150f, 3000f, 150f };

    /// <summary>
    /// The plugin is loaded before the Arena scene, and 2.1 s of stepping passes before any tilt.
    /// </summary>
    private void StartArena(bool hipUnlock)
    {
        Load(hipUnlock);
        SceneManager.LoadScene("Arena");
        Engine.Step(2.1f);
    }

    [Fact]
    public void TiltedAirborneHipLoosensAndUprightRestoresIt()
    {
        StartArena(hipUnlock: true);
        Tilt(B, 30);
        Engine.Step(0.3f);
        Assert.Equal(loose, HipDrives(B));
        Assert.Equal(recorded, HipDrives(A));

        Tilt(B, 0);
        Engine.Step(0.1f);
        Assert.Equal(recorded, HipDrives(B));

        // No assertion follows: the step only has to run without throwing once A's hip object is
        // destroyed.
        Object.Destroy(A.hip.gameObject);
        Engine.Step(0.1f);
    }

    [Fact]
    public void GroundedTiltedHipKeepsItsDrivesUntilContactAndCoyoteTimeRunOut()
    {
        StartArena(hipUnlock: true);
        Tilt(B, 30);
        // Twenty-five stays 0.02 s apart keep B grounded for 0.5 s while tilted, and the drives
        // stay recorded.
        var floorContact = new Collision(scene.floor, Vector3.zero, B.knees[0].transform.position);
        for (int i = 0; i < 25; i++)
        {
            B.knees[0].gameObject.SendMessage("OnCollisionStay", floorContact);
            Engine.Step(0.02f);
        }
        Assert.Equal(recorded, HipDrives(B));

        // After the last contact, the drives are still recorded 0.06 s later but loose by 0.26 s
        // later, so contact plus coyote time runs out in between.
        Engine.Step(0.06f);
        Assert.Equal(recorded, HipDrives(B));
        Engine.Step(0.2f);
        Assert.Equal(loose, HipDrives(B));
    }

    [Fact]
    public void WithoutTheHipPluginNoDriveChanges()
    {
        StartArena(hipUnlock: false);
        Tilt(B, 30);
        Engine.Step(2.1f);

        Assert.Equal(recorded, HipDrives(B));
        // Without the HipUnlocker assembly, no ground checker is added to the fighter.
        Assert.Null(B.health.GetComponent<CharacterGroundChecker>());
    }

    [Fact]
    public void MenuTogglesTakeEffectOnlyWhenAppliedAndTheNextStartReadsThem()
    {
        Load();
        Engine.Step(2.1f);
        InputAction.Press("<Keyboard>/f8");
        Engine.Step(0.02f);
        foreach (string line in new[] { "[Reimagined Physics Config]", "Use Realistic Hip Unlocker: True", "[x] Enable realistic hip unlock behaviour",
                     "Use Weapon Clash Stagger : True", "[x] Enable weapon clash stagger behaviour", "<Apply Settings>", "<Reset to Default>" })
            Assert.Contains(line, GUI.Text);

        // Clicking a toggle only changes the displayed value; the config file still says true and
        // the clash scripts remain until Apply Settings.
        GUI.Click("Enable weapon clash stagger behaviour");
        Engine.Step(0.04f);
        Assert.Contains("Use Weapon Clash Stagger : False", GUI.Text);
        Assert.Contains("UseWeaponClash = true", ConfigText);
        Assert.NotEmpty(Resources.FindObjectsOfTypeAll<WeaponClashScript>());

        GUI.Click("Apply Settings");
        Engine.Step(0.02f);
        Assert.Contains("UseWeaponClash = false", ConfigText);
        Assert.Empty(Resources.FindObjectsOfTypeAll<WeaponClashScript>());
        // After the clash stagger is applied as off, a full-strength hit leaves B's wrist at 100.
        Strike(A, B, new Vector3(0, 0, 25));
        Assert.Equal(100f, Arm(B.hands[0])[0].currentPercent);

        // A second F8 closes the menu, leaving no GUI text.
        InputAction.Press("<Keyboard>/f8");
        Engine.Step(0.02f);
        Assert.Equal("", GUI.Text);

        // A fresh world reuses the same config folder, so the new load reads UseWeaponClash =
        // false and adds no clash scripts.
        NewWorld();
        ImprovedPhysics plugin = Load();
        Engine.Step(2.1f);
        Assert.False(plugin.UseWeaponClashScript);
        Assert.Empty(Resources.FindObjectsOfTypeAll<WeaponClashScript>());
    }

    [Fact]
    public void SwitchesOffLeaveTheHipAloneAndResetToDefaultTurnsBothBackOn()
    {
        // The config file is written before the plugin starts, so both switches are off from the
        // first load.
        Directory.CreateDirectory(configFolder);
        File.WriteAllText(Path.Combine(configFolder, "com.yourname.ImprovedPhysics2.cfg"), "[General]\nUseRealisticHipUnlocker = false\nUseWeaponClash = false\n");
        StartArena(hipUnlock: true);
        Tilt(B, 30);
        Engine.Step(0.3f);
        Assert.Equal(recorded, HipDrives(B));
        Assert.Empty(Resources.FindObjectsOfTypeAll<WeaponClashScript>());

        InputAction.Press("<Keyboard>/f8");
        // Reset to Default writes both settings back as true and puts one clash script on each
        // weapon after a single step; the hip loosens within the next 0.3 s.
        GUI.Click("Reset to Default");
        Engine.Step(0.02f);
        Assert.Contains("UseRealisticHipUnlocker = true", ConfigText);
        Assert.Contains("UseWeaponClash = true", ConfigText);
        Assert.All(scene.fighters, f => Assert.Single(f.weapon.GetComponents<WeaponClashScript>()));

        Engine.Step(0.3f);
        Assert.Equal(loose, HipDrives(B));
    }
}
