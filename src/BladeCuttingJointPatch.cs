/*
 * Replaces the blade's cut-start handling with a Harmony prefix that returns false on every path,
 * so the game's own method body never runs. Private Blade members are reached through reflection
 * handles looked up once, when the class loads. Each hit is routed by what the collider or its
 * parent carries. Organ parts are destroyed, and bones only when the bone-break check passes.
 * Other damageable parts are registered as penetrated and tied to the weapon by a damped
 * ConfigurableJoint, and bare cuttable objects are only registered.
 */
using System.Linq;
using HarmonyLib;
using MoveClasses;
using PlayerHelpers;
using UnityEngine;

[HarmonyPatch(typeof(Blade))]
public static class BladeCuttingJointPatch
{
    // Private field access via reflection
    private static readonly System.Reflection.FieldInfo forceNotAsleepField =
        AccessTools.Field(typeof(Blade), "forceNotAsleepThisFrame");

    private static readonly System.Reflection.FieldInfo cutResistanceField =
        AccessTools.Field(typeof(Blade), "cutResistanceIncreaseVariable");

    private static readonly System.Reflection.FieldInfo collisionEnterPosField =
        AccessTools.Field(typeof(Blade), "collisionEnterPos");

    // Private method access via reflection
    private static readonly System.Reflection.MethodInfo addPenetratingMethod =
        AccessTools.Method(typeof(Blade), "AddPenetratingGameObject");

    [HarmonyPatch("HandleBladeCutStart")]
    [HarmonyPrefix]
    public static bool HandleBladeCutStart_Prefix(Blade __instance, Collider collision, IBlade iBlade)
    {
        // Set private field: forceNotAsleepThisFrame = true
        forceNotAsleepField.SetValue(__instance, true);

        GameObject objectRoot = collision.gameObject;
        IWeaponDamageable damageableComponent = collision.transform.GetComponent<IWeaponDamageable>();

        // Fallback to parent
        if (damageableComponent == null && collision.transform.parent != null)
        {
            damageableComponent = collision.transform.parent.GetComponent<IWeaponDamageable>();
            objectRoot = collision.transform.parent.gameObject;
        }

        if (damageableComponent != null)
        {
            // Organ hits never register penetration or create a joint, and when disableLocalLogic
            // is set nothing happens to them at all.
            if (damageableComponent.IsOrgan())
            {
                if (__instance.disableLocalLogic)
                    return false;

                if (damageableComponent.IsBone())
                {
                    // Called without a magnitude, so CheckBoneBreak_Prefix in BladeCuttingPatch
                    // derives one from relative velocity.
                    if (__instance.CheckBoneBreak(damageableComponent, collision))
                        damageableComponent.Destory();
                }
                else
                {
                    damageableComponent.Destory();
                }

                return false;
            }

            __instance.bladePenetrating = true;
            __instance.colliderTagName = collision.gameObject.tag;

            // Registration comes before the disableLocalLogic check, so penetration is recorded
            // even when the local joint logic is skipped.
            addPenetratingMethod.Invoke(__instance, new object[] {
                objectRoot, collision, iBlade,
                damageableComponent.bladePaintables,
                damageableComponent.GetCuttableGameObjects()
            });

            if (__instance.disableLocalLogic)
                return false;

            // Set private field: collisionEnterPos = transform.position
            collisionEnterPosField.SetValue(__instance, __instance.gameObject.transform.position);

            // The joint connection part
            Rigidbody collisionRigidbody = collision.GetComponent<Rigidbody>();
            // A plain reference comparison that bypasses Unity's overloaded equality; the parent's
            // rigidbody is tried only when the collider has none.
            if ((object)collisionRigidbody == null)
            {
                collisionRigidbody = collision.transform.parent?.GetComponent<Rigidbody>();
            }

            if (collisionRigidbody != null)
            {
                // A joint is rebuilt only when it is missing or has no connected body; a connected
                // joint is kept and just retargeted, keeping its drives.
                if (__instance.joint == null || __instance.joint.connectedBody == null)
                {
                    if (__instance.joint != null)
                        Object.Destroy(__instance.joint);
                    var newJoint = __instance.weaponRigidbody.gameObject.AddComponent<ConfigurableJoint>();
                    __instance.joint = newJoint;

                    newJoint.anchor = __instance.dragPoint.transform.localPosition;
                    newJoint.connectedBody = collisionRigidbody;

                    // With these settings the weapon may slide along the joint's x axis and turn
                    // about its y and z axes, while x rotation and y/z sliding are held.
                    newJoint.angularXMotion = ConfigurableJointMotion.Locked;
                    newJoint.angularYMotion = ConfigurableJointMotion.Free;
                    newJoint.angularZMotion = ConfigurableJointMotion.Free;
                    newJoint.xMotion = ConfigurableJointMotion.Free;
                    newJoint.yMotion = ConfigurableJointMotion.Locked;
                    newJoint.zMotion = ConfigurableJointMotion.Locked;
                    newJoint.enableCollision = true;

                    float maxForceAllowed = 3000f;

                    // Drive strengths are capped at 3000 and become damping of 3000 − 2 × value,
                    // floored at 50, so a stronger blade meets less damping. Example:
                    // slashMultiplier 1 and cutResistance 200 give slashValue 800 and a damper of
                    // 1400, and stabMultiplier 2 gives 2000 and a damper of 50. Resistance above
                    // 1000 × slashMultiplier makes slashValue negative and pushes the damper above
                    // 3000.
                    float cutResistance = (float)cutResistanceField.GetValue(__instance);
                    float slashValue = (1000f * __instance.slashMultiplier) - cutResistance;
                    float stabValue = 1000f * __instance.stabMultiplier;

                    slashValue = Mathf.Min(slashValue, maxForceAllowed);
                    stabValue = Mathf.Min(stabValue, maxForceAllowed);

                    float dampReducer = 2f;

                    float slashDamper = Mathf.Max(50, maxForceAllowed - (slashValue * dampReducer));
                    float stabDamper = Mathf.Max(50, maxForceAllowed - (stabValue * dampReducer));

                    // With zero spring these drives pull toward no position and only resist
                    // motion; the unlimited maximum force leaves the damper uncapped.
                    JointDrive slashDrive = new JointDrive
                    {
                        positionSpring = 0,
                        positionDamper = slashDamper,
                        maximumForce = float.MaxValue
                    };

                    JointDrive stabDrive = new JointDrive
                    {
                        positionSpring = 0,
                        positionDamper = stabDamper,
                        maximumForce = float.MaxValue
                    };


                    // Only xDrive and yDrive take the stab damping; the angular drives and zDrive
                    // take the slash damping.
                    newJoint.angularXDrive = slashDrive;
                    newJoint.angularYZDrive = slashDrive;
                    newJoint.xDrive = stabDrive;
                    newJoint.yDrive = stabDrive;
                    newJoint.zDrive = slashDrive;

                }
                else
                {
                    __instance.joint.connectedBody = collisionRigidbody;
                }
            }
        }
        else
        {
            // Registered with no paintables, no cuttable list and no joint; the collider's own
            // GameObject is passed even when the CuttableObject came from its parent.
            CuttableObject cuttableObject = collision.transform.GetComponent<CuttableObject>();
            if ((object)cuttableObject == null)
            {
                cuttableObject = collision.transform.parent?.GetComponent<CuttableObject>();
            }

            if (cuttableObject != null)
            {
                addPenetratingMethod.Invoke(__instance, new object[] {
                    collision.gameObject, collision, iBlade, null, null
                });
            }
        }

        return false;
    }

}
