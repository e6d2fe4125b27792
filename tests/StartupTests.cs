/*
 * Checks that one load applies the joint patch and writes both feature switches into the config
 * text.
 */
using MoveClasses;
using PlayerHelpers;
using Xunit;

public class StartupTests : HostTest
{
    [Fact]
    public void LoadedPluginPatchesTheGameAndWritesItsConfig()
    {
        Load();

        // 2500 is the patched Center force, so this shows the patches are active.
        Assert.Equal(2500f, PlayerJointHelpers.GetMaxForceForJointType(JointType.Center, false));
        Assert.Contains("UseRealisticHipUnlocker = true", ConfigText);
        Assert.Contains("UseWeaponClash = true", ConfigText);
    }
}
