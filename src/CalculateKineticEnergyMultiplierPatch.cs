using HarmonyLib;
using System.Reflection;
using UnityEngine;
#pragma warning disable HarmonyDontPatchNulls

[HarmonyPatch]
public static class CalculateKineticEnergyMultiplierPatch
{
    // Tweakable global multipliers to keep the overall impact reasonable
    const float GLOBAL_BLUNT_DAMAGE_MULTIPLIER = 0.33f;      // scales final damage
    const float BODYPART_DAMAGE_COMPENSATION = 4.0f;         // extra tuning for BodyPart (big strike -> more damage)
    const float BODYPARTLEG_DAMAGE_COMPENSATION = 3.0f;         // extra tuning for LegBodyPart hits
    const float GLOBAL_BLUNT_KNOCKBACK_MULTIPLIER = 0.4f;    // scales knockback
    const float BODYPART_KNOCKBACK_COMPENSATION = 1.0f;      // extra tuning for BodyPart (big strike -> more knockback)
    const float BODYPARTLEG_KNOCKBACK_COMPENSATION = 1.0f;      // extra tuning for LegBodyPart hits

    private static MethodBase TargetMethod()
    {
        var t = AccessTools.TypeByName("BluntDamageHelpers");
        return AccessTools.Method(t, "CalculateKineticEnergyMultiplier");
    }

    private static void Postfix(
        BluntDamageDealer bluntDamageDealer,
        Vector3 contactPointLocal,
        ref Vector3 collisionDirection,
        ref float __result)
    {   
        

        if ((object)bluntDamageDealer == null)
            return; // nothing to scale

        // Defensive: skip NaN/zero/neg
        if (float.IsNaN(__result) || __result <= 0f)
            return;

        // Determine special multipliers based on enum type
        float bodypartDamageCompensation = 1.0f;
        float bodypartKnockbackCompensation = 1.0f;

        // bluntDamageType is of an enum type; compare to enum members safely
        var dmgType = bluntDamageDealer.bluntDamageType;

        if (dmgType == BluntDamageType.BodyPart)
        {
            bodypartDamageCompensation = BODYPART_DAMAGE_COMPENSATION;
            bodypartKnockbackCompensation = BODYPART_KNOCKBACK_COMPENSATION;
        }
        else if (dmgType == BluntDamageType.LegBodyPart)
        {
            bodypartDamageCompensation = BODYPARTLEG_DAMAGE_COMPENSATION;
            bodypartKnockbackCompensation = BODYPARTLEG_KNOCKBACK_COMPENSATION;

        }


        // Apply multipliers
        float dmgScale = Mathf.Clamp(GLOBAL_BLUNT_DAMAGE_MULTIPLIER * bodypartDamageCompensation,0,10);
        float kbScale = Mathf.Clamp(GLOBAL_BLUNT_KNOCKBACK_MULTIPLIER * bodypartKnockbackCompensation, 0, 10);

        // Scale final damage
        __result *= dmgScale;
     
        
        float magnitude = collisionDirection.magnitude;
        if (magnitude > 0f)
        {
            float scaled = Mathf.Clamp(magnitude * kbScale,0,10);
            collisionDirection = collisionDirection.normalized * scaled;
        }


    }
}
