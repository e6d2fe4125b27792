/*
 * Replaces PlayerJointHelpers' per-joint maximum force and maximum spring lookups with fixed
 * tables. Both prefixes return false, so the originals never run.
 */
using HarmonyLib;
using MoveClasses;
using UnityEngine;

[HarmonyPatch(typeof(PlayerHelpers.PlayerJointHelpers))]
public static class PlayerJointHelpersPatch
{
    [HarmonyPatch("GetMaxForceForJointType")]
    [HarmonyPrefix]
    public static bool GetMaxForceForJointType_Prefix(JointType jointType, bool legacy, ref float __result)
    {
        // Force table: limbs and the pelvis/knee group are scaled by 0.4. A shoulder gives 560, an
        // elbow 320, a wrist 258.4, a hip 190.4, an ankle 120, and pelvis and knee give 600. Root
        // (2500) and Skull (150) are not scaled.
        float LimbStrengthMultiplier = 0.4f;
        float SpineStrengthMultiplier = 0.4f;
        if (legacy)
        {
            // Legacy mode makes the force effectively unlimited.
            __result = float.MaxValue;
            return false;
        }

        // Any JointType not listed in the switch keeps this 100.
        float num = 100f;
        switch (jointType)
        {
            case JointType.Root:
                num = 2500f;
                break;
            case JointType.LeftPelvis:
            case JointType.RightPelvis:
                // Pelvis and knee share one value and use the spine multiplier, not the limb one.
                num = 1500*SpineStrengthMultiplier;
                break;
            case JointType.LeftKnee:
            case JointType.RightKnee:
                num = 1500*SpineStrengthMultiplier;
                break;
            case JointType.Skull:
                num = 150f;
                break;
            case JointType.LeftShoulder:
                num = 1400 * LimbStrengthMultiplier;
                break;
            case JointType.RightShoulder:
                num = 1400 * LimbStrengthMultiplier;
                break;
            case JointType.LeftElbow:
            case JointType.RightElbow:
                num = 800 * LimbStrengthMultiplier;
                break;
            case JointType.LeftWrist:
            case JointType.RightWrist:
                num = 646 * LimbStrengthMultiplier;
                break;
            case JointType.LeftHip:
            case JointType.RightHip:
                num = 476 * LimbStrengthMultiplier;
                break;
            case JointType.LeftAnkle:
            case JointType.RightAnkle:
                num = 300 * LimbStrengthMultiplier;
                break;
        }

        __result = num;
        return false;
    }

    [HarmonyPatch("GetMaxJointSpringForJointType")]
    [HarmonyPrefix]
    public static bool GetMaxJointSpringForJointType_Prefix(JointType jointType, bool legacy, ref float __result)
    {
        // Spring table: scaled by 1.4, so pelvis and knee give 14000, shoulder 9800, elbow 5600,
        // wrist and hip 2380, and ankle 1400. Root (10000) and Skull (1000) are not scaled.
        float LimbStrengthMultiplier = 1.4f;
        float SpineStrengthMultiplier = 1.4f;
        if (legacy)
        {
            // Legacy mode defers to the existing legacy spring table instead of this one.
            __result = PlayerHelpers.PlayerJointHelpers.GetMaxJointSpringForJointTypeLegacy(jointType);
            return false;
        }
        // Unlisted joint types fall back to 100, as in the force table.
        float num = 100f;
        switch (jointType)
        {
            case JointType.Root:
                num = 10000f;
                break;
            case JointType.LeftPelvis:
            case JointType.RightPelvis:
            case JointType.LeftKnee:
            case JointType.RightKnee:
                num = 10000f* SpineStrengthMultiplier;
                break;
            case JointType.Skull:
                num = 1000f;
                break;
            case JointType.LeftShoulder:
            case JointType.RightShoulder:
                num = 7000f* LimbStrengthMultiplier;
                break;
            case JointType.LeftElbow:
            case JointType.RightElbow:
                num = 4000f * LimbStrengthMultiplier;
                break;
            case JointType.LeftWrist:
            case JointType.RightWrist:
                num = 1700f* LimbStrengthMultiplier;
                break;
            case JointType.LeftHip:
            case JointType.RightHip:
                num = 1700f * LimbStrengthMultiplier;
                break;
            case JointType.LeftAnkle:
            case JointType.RightAnkle:
                num = 1000f* LimbStrengthMultiplier;
                break;
        }


        __result = num;
        return false;
    }
}
