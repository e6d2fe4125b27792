/*
 * Replaces Blade.CheckBoneBreak. It takes the midpoint of the two colliders' closest points,
 * estimates the impact strength there, and reports a break when the scaled value exceeds 9.
 */
using HarmonyLib;
using MoveClasses;
using UnityEngine;

[HarmonyPatch(typeof(Blade))]
public static class BladeCuttingPatch
{

    [HarmonyPatch("CheckBoneBreak")]
    [HarmonyPrefix]
    public static bool CheckBoneBreak_Prefix(Blade __instance, IWeaponDamageable damageable, Collider collision, ref bool __result, float collisionMagnitude = -1f)
    {
        // Fallback if the collider has no rigidbody: no bone break.
        if (collision.attachedRigidbody == null)
        {
            // Without an attached rigidbody there is no velocity to sample, so the contact never
            // breaks a bone.
            __result = false;
            return false;
        }
        Vector3 A = collision.ClosestPoint(__instance.gameObject.transform.position);
        Vector3 b = __instance.bladeTriggerCollider.ClosestPoint(collision.attachedRigidbody.transform.position);
        Vector3 a = (A + b) / 2f;
        // The default of -1 means no magnitude was passed in. Example: a relative velocity of
        // (0,3,0) along the blade's up axis gives 9 + 3 = 12, and a slash multiplier of 1 keeps it
        // at 12, which breaks.
        if (collisionMagnitude < 0f)
        {
            Vector3 pointVelocity = collision.attachedRigidbody.GetPointVelocity(a);
            Vector3 pointVelocity2 = __instance.weaponRigidbody.GetPointVelocity(a);
            Vector3 vector = pointVelocity - pointVelocity2;
            float sqrMagnitude = vector.sqrMagnitude;
            Vector3 normalized = __instance.bladeTriggerCollider.transform.up.normalized;
            float num = Vector3.Dot(vector, normalized);
            float num2 = Mathf.Abs(num) * 1f;
            collisionMagnitude = sqrMagnitude + num2;
        }
        float num3 = (!__instance.IsStabbing(collision)) ? collisionMagnitude * __instance.slashBoneMultiplier : collisionMagnitude * __instance.stabBoneMultiplier;
        if (num3 > 9f)
        {
            __result = true;
            return false;
        }
        __result = false;
        return false;
    }

}
