/*
 * Replaces Blade.CheckBoneBreak with a prefix that sets the result itself and always skips the
 * original, breaking a bone only when a scaled impact value exceeds a fixed threshold.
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
            __result = false;
            return false;
        }
        // The hit point is the midpoint between the collider's point nearest the blade and the
        // blade trigger's point nearest the hit body's rigidbody.
        Vector3 closestEnemyPoint = collision.ClosestPoint(__instance.gameObject.transform.position);
        Vector3 closestBladePoint = __instance.bladeTriggerCollider.ClosestPoint(collision.attachedRigidbody.transform.position);
        Vector3 hitPoint = (closestEnemyPoint + closestBladePoint) / 2f;
        // A negative magnitude, the default, means none was given; it is built as the squared
        // relative speed at the hit point plus the absolute speed along the blade's up axis.
        if (collisionMagnitude < 0f)
        {
            Vector3 velocity = collision.attachedRigidbody.GetPointVelocity(hitPoint);
            Vector3 velBlade = __instance.weaponRigidbody.GetPointVelocity(hitPoint);
            Vector3 relative = velocity - velBlade;
            float sqrMagnitude = relative.sqrMagnitude;
            Vector3 up = __instance.bladeTriggerCollider.transform.up.normalized;
            float dot = Vector3.Dot(relative, up);
            float penetrationSpeed = Mathf.Abs(dot) * 1f;
            collisionMagnitude = sqrMagnitude + penetrationSpeed;
        }
        float boneSpeed = (!__instance.IsStabbing(collision)) ? collisionMagnitude * __instance.slashBoneMultiplier : collisionMagnitude * __instance.stabBoneMultiplier;
        // Example: relative velocity (0,3,0) with up (0,1,0) gives 9 + 3 = 12, which with a
        // multiplier of 1 breaks the bone, while (3,0,0) gives exactly 9 and does not.
        if (boneSpeed > 9f)
        {
            __result = true;
            return false;
        }
        __result = false;
        return false;
    }

}
