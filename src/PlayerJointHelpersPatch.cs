/*
 * Replaces the two joint-limit lookups of PlayerJointHelpers with prefixes that return per-joint
 * values from fixed tables and skip the originals. Both tables fall back to 100 for joint types
 * they do not list. Most entries are scaled by local multipliers, 0.4 for maximum force and 1.4
 * for maximum spring, while Root and Skull stay unscaled. The legacy flag bypasses the tables in
 * both methods.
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
        float LimbStrengthMultiplier = 0.4f;
        float SpineStrengthMultiplier = 0.4f;
        if (legacy)
        {
            // Legacy joints get no force limit at all.
            __result = float.MaxValue;
            return false;
        }

        // Resulting forces: Root 2500, pelvis and knee 600, Skull 150, shoulders 560, elbows 320,
        // wrists 258.4, hips 190.4, ankles 120.
        float maxForce = 100f;
        switch (jointType)
        {
            case JointType.Root:
                maxForce = 2500f;
                break;
            case JointType.LeftPelvis:
            case JointType.RightPelvis:
                // Pelvis and knee use the spine multiplier and shoulder through ankle use the limb
                // one, so the two groups can be tuned apart though both hold 0.4.
                maxForce = 1500*SpineStrengthMultiplier;
                break;
            case JointType.LeftKnee:
            case JointType.RightKnee:
                maxForce = 1500*SpineStrengthMultiplier;
                break;
            case JointType.Skull:
                maxForce = 150f;
                break;
            case JointType.LeftShoulder:
                maxForce = 1400 * LimbStrengthMultiplier;
                break;
            case JointType.RightShoulder:
                maxForce = 1400 * LimbStrengthMultiplier;
                break;
            case JointType.LeftElbow:
            case JointType.RightElbow:
                maxForce = 800 * LimbStrengthMultiplier;
                break;
            case JointType.LeftWrist:
            case JointType.RightWrist:
                maxForce = 646 * LimbStrengthMultiplier;
                break;
            case JointType.LeftHip:
            case JointType.RightHip:
                maxForce = 476 * LimbStrengthMultiplier;
                break;
            case JointType.LeftAnkle:
            case JointType.RightAnkle:
                maxForce = 300 * LimbStrengthMultiplier;
                break;
        }

        __result = maxForce;
        return false;
    }

    [HarmonyPatch("GetMaxJointSpringForJointType")]
    [HarmonyPrefix]
    public static bool GetMaxJointSpringForJointType_Prefix(JointType jointType, bool legacy, ref float __result)
    {
        float LimbStrengthMultiplier = 1.4f;
        float SpineStrengthMultiplier = 1.4f;
        if (legacy)
        {
            // Legacy spring values come from the helper's own legacy table, unlike the force
            // lookup, which returns an unlimited value.
            __result = PlayerHelpers.PlayerJointHelpers.GetMaxJointSpringForJointTypeLegacy(jointType);
            return false;
        }
        // Resulting springs: Root 10000, pelvis and knee 14000, Skull 1000, shoulders 9800, elbows
        // 5600, wrists and hips 2380, ankles 1400.
        float maxSpring = 100f;
        switch (jointType)
        {
            case JointType.Root:
                maxSpring = 10000f;
                break;
            case JointType.LeftPelvis:
            case JointType.RightPelvis:
            case JointType.LeftKnee:
            case JointType.RightKnee:
                maxSpring = 10000f* SpineStrengthMultiplier;
                break;
            case JointType.Skull:
                maxSpring = 1000f;
                break;
            case JointType.LeftShoulder:
            case JointType.RightShoulder:
                maxSpring = 7000f* LimbStrengthMultiplier;
                break;
            case JointType.LeftElbow:
            case JointType.RightElbow:
                maxSpring = 4000f * LimbStrengthMultiplier;
                break;
            case JointType.LeftWrist:
            case JointType.RightWrist:
                maxSpring = 1700f* LimbStrengthMultiplier;
                break;
            case JointType.LeftHip:
            case JointType.RightHip:
                maxSpring = 1700f * LimbStrengthMultiplier;
                break;
            case JointType.LeftAnkle:
            case JointType.RightAnkle:
                maxSpring = 1000f* LimbStrengthMultiplier;
                break;
        }


        __result = maxSpring;
        return false;
    }
}
