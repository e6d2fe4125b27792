/*
 * Harmony patches that take over game calculations. Most are prefixes that write __result and
 * return false, so the game's own method never runs. They set the maximum force, spring and damper
 * for each joint type, the bone-break test and the cut-start handling of a Blade. A postfix
 * rescales the blunt kinetic-energy multiplier and knockback direction after the game computes
 * them. The cut-start prefix calls CheckBoneBreak, so bone breaks during cuts also go through the
 * patched test.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using BepInEx;
using HarmonyLib;
using POpts;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Every method here fully replaces its target for both the legacy and the non-legacy path.
/// </summary>
[HarmonyPatch(typeof(PlayerHelpers.PlayerJointHelpers))]
public static class PlayerJointHelpersPatch
{
    /// <summary>
    /// Legacy joints get float.MaxValue. Elsewhere elbows and wrists get 1500 × 0.5 = 750,
    /// shoulders 1400 × 0.4 = 560, scapulae 320, upper legs 258.4, lower legs 190.4 and ankles 120.
    /// Center is 2500 and HipJoint 150.
    /// </summary>
    [HarmonyPatch("GetMaxForceForJointType")]
    [HarmonyPrefix]
    public static bool GetMaxForceForJointType_Prefix(MoveClasses.JointType jointType, bool legacy, ref float __result)
    {
        // limbStrengthMultiplier scales the shoulders, scapulae and legs, and holdWeapon scales the
        // elbows and wrists.
        float limbStrengthMultiplier = 0.4f;
        float holdWeapon = 0.5f;

        if (legacy)
        {
            __result = float.MaxValue;
            return false;
        }

        // Any joint type without a case keeps this default of 100.
        float maxForce = 100f;
        switch (jointType)
        {
            case MoveClasses.JointType.Center:
                maxForce = 2500f;
                break;
            case MoveClasses.JointType.LeftElbow:
            case MoveClasses.JointType.RightElbow:
                maxForce = 1500f * holdWeapon;
                break;
            case MoveClasses.JointType.LeftWrist:
            case MoveClasses.JointType.RightWrist:
                maxForce = 1500f * holdWeapon;
                break;
            case MoveClasses.JointType.HipJoint:
                maxForce = 150f;
                break;
            case MoveClasses.JointType.LeftShoulder:
                maxForce = 1400f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.RightShoulder:
                maxForce = 1400f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.LeftScapula:
            case MoveClasses.JointType.RightScapula:
                maxForce = 800f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.UpperLeftLeg:
            case MoveClasses.JointType.UpperRightLeg:
                maxForce = 646f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.LowerLeftLeg:
            case MoveClasses.JointType.LowerRightLeg:
                maxForce = 476f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.LeftAnkle:
            case MoveClasses.JointType.RightAnkle:
                maxForce = 300f * limbStrengthMultiplier;
                break;
        }

        __result = maxForce;
        return false;
    }

    /// <summary>
    /// Legacy joints go to the game's own legacy table. Otherwise elbows and wrists get 14000,
    /// shoulders 9800, scapulae 5600, upper and lower legs 2380 and ankles 1400. Center is 10000,
    /// HipJoint 1000 and anything else 100.
    /// </summary>
    [HarmonyPatch("GetMaxJointSpringForJointType")]
    [HarmonyPrefix]
    public static bool GetMaxJointSpringForJointType_Prefix(MoveClasses.JointType jointType, bool legacy, ref float __result)
    {

        float limbStrengthMultiplier = 1.4f;
        float holdWeapon = 1.4f;
        
        if (legacy)
        {
            __result = PlayerHelpers.PlayerJointHelpers.GetMaxJointSpringForJointTypeLegacy(jointType);
            return false;
        }

        float maxSpring = 100f;
        switch (jointType)
        {
            case MoveClasses.JointType.Center:
                maxSpring = 10000f;
                break;
            case MoveClasses.JointType.LeftElbow:
            case MoveClasses.JointType.RightElbow:
            case MoveClasses.JointType.LeftWrist:
            case MoveClasses.JointType.RightWrist:
                maxSpring = 10000f * holdWeapon;
                break;
            case MoveClasses.JointType.HipJoint:
                maxSpring = 1000f;
                break;
            case MoveClasses.JointType.LeftShoulder:
            case MoveClasses.JointType.RightShoulder:
                maxSpring = 7000f  * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.LeftScapula:
            case MoveClasses.JointType.RightScapula:
                maxSpring = 4000f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.UpperLeftLeg:
            case MoveClasses.JointType.UpperRightLeg:
                maxSpring = 1700f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.LowerLeftLeg:
            case MoveClasses.JointType.LowerRightLeg:
                maxSpring = 1700f * limbStrengthMultiplier;
                break;
            case MoveClasses.JointType.LeftAnkle:
            case MoveClasses.JointType.RightAnkle:
                maxSpring = 1000f * limbStrengthMultiplier;
                break;
        }

        __result = maxSpring;
        return false;
    }
    
        
    /// <summary>
    /// Returns a fixed damper multiplier for each joint type. The ifs test disjoint types, so at
    /// most one assigns, and types with no match keep 0.09.
    /// </summary>
    [HarmonyPatch("GetDamperMultiplierForJointType")]
    [HarmonyPrefix]
    public static bool GetDamperMultiplierForJointType_Prefix(
    MoveClasses.JointType jointType,
    bool legacy,
    ref float __result)
        {
            
            float jointDamperMultiplier = 0.09f;
            
            // Legacy keeps 0.09, except ankles at 0.05 and Center at 0.27.
            if (legacy)
            {
                jointDamperMultiplier = 0.09f;
                if (jointType == MoveClasses.JointType.RightAnkle || jointType == MoveClasses.JointType.LeftAnkle)
                {
                    jointDamperMultiplier = 0.05f;
                }
                if (jointType == MoveClasses.JointType.Center)
                {
                    jointDamperMultiplier = 0.27f;
                }
                __result = jointDamperMultiplier;
                return false;
            }

            if (jointType == MoveClasses.JointType.RightAnkle || jointType == MoveClasses.JointType.LeftAnkle) 
            {
                jointDamperMultiplier = 0.04f;
            }
            if (jointType == MoveClasses.JointType.LowerRightLeg || jointType == MoveClasses.JointType.LowerLeftLeg) 
            {
                jointDamperMultiplier = 0.09f;
            }
            if (jointType == MoveClasses.JointType.UpperLeftLeg || jointType == MoveClasses.JointType.UpperRightLeg) 
            {
                jointDamperMultiplier = 0.1f;
            }
            if (jointType == MoveClasses.JointType.LeftScapula || jointType == MoveClasses.JointType.RightScapula) 
            {
                jointDamperMultiplier = 0.11f;
            }
            if (jointType == MoveClasses.JointType.LeftShoulder || jointType == MoveClasses.JointType.RightShoulder || jointType == MoveClasses.JointType.HipJoint) 
            {
                jointDamperMultiplier = 0.17f;
            }
            if (jointType == MoveClasses.JointType.RightWrist || jointType == MoveClasses.JointType.LeftWrist) 
            {
                jointDamperMultiplier = 0.12f;
            }
            if (jointType == MoveClasses.JointType.RightElbow || jointType == MoveClasses.JointType.LeftElbow) 
            {
                jointDamperMultiplier = 0.13f;
            }
            if (jointType == MoveClasses.JointType.Center)
            {
                jointDamperMultiplier = 0.27f;
            }

            __result = jointDamperMultiplier;
            return false;
        }
}

/// <summary>
/// Replaces the bone-break test with one based on speed along the blade, scaled by the blade's stab
/// or slash bone multiplier.
/// </summary>
[HarmonyPatch(typeof(Blade))]
public static class BladeCuttingPatch
{
    [HarmonyPatch("CheckBoneBreak")]
    [HarmonyPrefix]
    public static bool CheckBoneBreak_Prefix(Blade __instance, IWeaponDamageable damageable, Collider collision, ref bool __result, float collisionMagnitude = -1f)
    {
        // Without a rigidbody there is no velocity to measure, so the bone never breaks.
        if (collision.attachedRigidbody == null)
        {
            __result = false;
            return false;
        }

        Vector3 closestEnemyPoint = collision.ClosestPoint(__instance.gameObject.transform.position);
        Vector3 closestBladePoint = __instance.bladeTriggerCollider.ClosestPoint(collision.attachedRigidbody.transform.position);
        // The midpoint between the nearest points of each collider to the other's transform is
        // where velocities are sampled.
        Vector3 hitPoint = (closestEnemyPoint + closestBladePoint) / 2f;
        
        // A negative collisionMagnitude means the caller gave none, so it is built from the
        // squared relative speed plus the speed along the blade collider's up axis. A relative
        // velocity of (0,3,0) with up (0,1,0) gives 9 + 3 = 12, and (2,0,1) gives 5 + 0 = 5.
        if (collisionMagnitude < 0f)
        {
            Vector3 velocity = collision.attachedRigidbody.GetPointVelocity(hitPoint);
            Vector3 velBlade = __instance.weaponRigidbody.GetPointVelocity(hitPoint);
            Vector3 relative = velocity - velBlade;
            float velocityMag = relative.sqrMagnitude; 
            
            // Use the collider's up to measure how aligned the relative motion is with the blade cut plane
            Vector3 up = __instance.bladeTriggerCollider.transform.up.normalized;
            float dot = Vector3.Dot(relative, up);

            // Add the motion into/out of the plane on top of the relative speed
            float penetrationSpeed = Mathf.Abs(dot) * 1;
            collisionMagnitude = velocityMag + penetrationSpeed;
        }

        float boneSpeed =  (__instance.IsStabbing(collision) ? 
            ((collisionMagnitude) * __instance.stabBoneMultiplier) :
            ((collisionMagnitude) * __instance.slashBoneMultiplier));
        
        // Breaks when the scaled value passes 9, e.g. 12 with a multiplier of 0.8 gives 9.6 and
        // breaks, while 5 would need a multiplier above 1.8.
        if (boneSpeed > 9)
        {
            __result = true;
            return false;
        }

        __result = false;
        return false;
    }
}

/// <summary>
/// Replaces cut-start handling. It registers penetration through private Blade members reached by
/// reflection and joins the blade to the struck body with a damped ConfigurableJoint, so the body's
/// resistance slows the cut.
/// </summary>
[HarmonyPatch(typeof(Blade))]
public static class BladeCuttingJointPatch
{
    private static readonly FieldInfo forceNotAsleepField =
        AccessTools.Field(typeof(Blade), "forceNotAsleepThisFrame");

    private static readonly FieldInfo cutResistanceField =
        AccessTools.Field(typeof(Blade), "cutResistanceIncreaseVariable");
    
    private static readonly FieldInfo collisionEnterPosField =
        AccessTools.Field(typeof(Blade), "collisionEnterPos");
    
    private static readonly MethodInfo addPenetratingMethod =
        AccessTools.Method(typeof(Blade), "AddPenetratingGameObject");
    
    [HarmonyPatch("HandleBladeCutStart")]
    [HarmonyPrefix]
    public static bool HandleBladeCutStart_Prefix(Blade __instance, Collider collision, IBlade iBlade)
    {
        // Set first, so it takes effect even on the early-return paths below.
        forceNotAsleepField.SetValue(__instance, true);

        var objectRoot = collision.gameObject;

        // The damageable may sit on the collider or on its parent; objectRoot follows whichever
        // one supplied it.
        var damageableComponent = collision.transform.GetComponent<IWeaponDamageable>();

        if (damageableComponent == null && collision.transform.parent != null)
        {
            damageableComponent = collision.transform.parent.GetComponent<IWeaponDamageable>();
            objectRoot = collision.transform.parent.gameObject;
        }

        if (damageableComponent != null)
        {
            // Organs never get penetration or a joint. Bones are destroyed only when the patched
            // CheckBoneBreak passes, and other organs are destroyed at once.
            if (damageableComponent.IsOrgan())
            {
                if (__instance.disableLocalLogic)
                    return false;

                if (damageableComponent.IsBone())
                {
                    bool breakBone = __instance.CheckBoneBreak(damageableComponent, collision, -1f);
                    
                    if (breakBone)
                        damageableComponent.Destory(null, true);
                }
                else
                {
                    damageableComponent.Destory(null, true);
                }

                return false;
            }
            
            // Penetration is recorded before the disableLocalLogic check, so it is registered even
            // when local joint logic is off.
            __instance.bladePenetrating = true;
            __instance.colliderTagName = collision.gameObject.tag;
            
            addPenetratingMethod.Invoke(
                __instance,
                new object[]
                {
                    objectRoot,
                    collision,
                    iBlade,
                    damageableComponent.bladePaintables,
                    damageableComponent.GetCuttableGameObjects()
                }
            );

            if (__instance.disableLocalLogic)
                return false;

            collisionEnterPosField.SetValue(
                __instance,
                __instance.gameObject.transform.position
            );
                
            // Takes the rigidbody from the collider or its parent; with neither, no joint is made.
            Rigidbody rb = collision.GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = collision.transform.parent?.GetComponent<Rigidbody>();
            }
            if (rb == null)
                return false;
            
            // A joint is built only when none exists or it has lost its body, and one that lost
            // its body is removed first so it no longer pins the weapon to the world; otherwise
            // the existing joint is moved onto the new body.
            if (__instance.joint == null || __instance.joint.connectedBody == null)
            {
                if (__instance.joint != null)
                    UnityEngine.Object.Destroy(__instance.joint);
                ConfigurableJoint configurableJoint =
                    __instance.weaponRigidbody.gameObject.AddComponent<ConfigurableJoint>();

                __instance.joint = configurableJoint;

                configurableJoint.anchor = __instance.dragPoint.transform.localPosition;
                configurableJoint.connectedBody = rb;

                // Only rotation about X and movement along Y and Z stay free, so the blade can
                // swing in its cut plane and slide along its edge.
                configurableJoint.angularXMotion = ConfigurableJointMotion.Free;
                configurableJoint.angularYMotion = ConfigurableJointMotion.Locked;
                configurableJoint.angularZMotion = ConfigurableJointMotion.Locked;

                configurableJoint.xMotion = ConfigurableJointMotion.Locked;
                configurableJoint.yMotion = ConfigurableJointMotion.Free;
                configurableJoint.zMotion = ConfigurableJointMotion.Free;

                configurableJoint.enableCollision = true;

                // Each weapon strength is capped at 3000, and the damper is 3000 minus twice that
                // strength, never below 50. With slashMultiplier 1 and resistance 200, strength is
                // 800 and the damper 1400. At 1.5 with no resistance the damper floors at 50.
                // Resistance above the slash strength pushes the damper past 3000.
                float maxForce = 3000f;
                float cutResistance = (float)cutResistanceField.GetValue(__instance);

                float slashDamperWeapon = ((1000f * __instance.slashMultiplier) - cutResistance);
                float stabDamperWeapon = (1000f * __instance.stabMultiplier);

                slashDamperWeapon = Mathf.Min(slashDamperWeapon, maxForce);
                stabDamperWeapon = Mathf.Min(stabDamperWeapon, maxForce);
                
                float cuttingStiffness = 2f;
                
                float damperValueSlash = Mathf.Max(50f, maxForce - slashDamperWeapon * cuttingStiffness);
                float damperValueStab  = Mathf.Max(50f, maxForce - stabDamperWeapon  * cuttingStiffness);

                // With zero spring and unlimited force, the drives only resist speed and never
                // pull the blade back to a position.
                JointDrive slashDrive = new JointDrive
                {
                    positionSpring = 0,
                    positionDamper = damperValueSlash,
                    maximumForce = float.MaxValue
                };

                JointDrive stabDrive = new JointDrive
                {
                    positionSpring = 0,
                    positionDamper = damperValueStab,
                    maximumForce = float.MaxValue
                };

                configurableJoint.angularXDrive = slashDrive;
                configurableJoint.angularYZDrive = slashDrive;

                configurableJoint.xDrive = stabDrive;
                configurableJoint.yDrive = stabDrive; // actually used for stab
                configurableJoint.zDrive = slashDrive;
            }
            else
            {
                __instance.joint.connectedBody = rb; 
            }
        }
        else
        {
            // A struck object that is not damageable can still be cut when it or its parent has a
            // CuttableObject; it then penetrates with no paintables or cuttable parts.
            CuttableObject cuttableObject = collision.transform.GetComponent<CuttableObject>();

            if (cuttableObject == null)
            {
                cuttableObject = collision.transform.parent?.GetComponent<CuttableObject>();
            }
            
            if (cuttableObject != null)
            {
                addPenetratingMethod.Invoke(
                    __instance,
                    new object[] { collision.gameObject, collision, iBlade, null, null }
                );
            }
        }

        return false;
    }
}

/// <summary>
/// The target class is internal, so TargetMethod finds it by name. Its postfix scales the result
/// and the knockback vector the game has already computed.
/// </summary>
[HarmonyPatch]
public static class CalculateKineticEnergyMultiplierPatch
{
    private const float GLOBAL_BLUNT_DAMAGE_MULTIPLIER = 0.33f;  // global default 33%
    private const float BODYPART_DAMAGE_COMPENSATION = 4f;       // compensate for 25% base
    private const float BODYPARTLEG_DAMAGE_COMPENSATION = 3f;    // compensate for 33% base

    private const float GLOBAL_BLUNT_KNOCKBACK_MULTIPLIER = 0.4f;  // global default 40%
    private const float BODYPART_KNOCKBACK_COMPENSATION = 1f;
    private const float BODYPARTLEG_KNOCKBACK_COMPENSATION = 1f;

    // Find the target method by name because its declaring type is internal
    static MethodBase TargetMethod()
    {
        // Get the internal static class
        Type helpersType = AccessTools.TypeByName("BluntDamageHelpers");
        // Get the method from within that class
        return AccessTools.Method(helpersType, "CalculateKineticEnergyMultiplier");
    }

    /// <summary>
    /// Net damage factors: BodyPart 0.33 × 4 = 1.32, BodyPartLeg 0.99, and 0.33 for every other
    /// type. Knockback is 0.4 for every type, since both of its compensations are 1.
    /// </summary>
    static void Postfix(
        BluntDamageDealer bluntDamageDealer,
        Vector3 contactPointLocal,
        ref Vector3 collisionDirection,
        ref float __result)
    {
        // If no dealer, do nothing
        if (bluntDamageDealer == null)
            return;

        // NaN, zero and negative results pass through unchanged, and so does the direction vector.
        if (float.IsNaN(__result) || __result <= 0f)
            return;

        float specificDamageMultiplier = 1f;
        float specificKnockbackMultiplier = 1f;
        BluntDamageType type = bluntDamageDealer.bluntDamageType;
        
        if (type == BluntDamageType.BodyPart)
        {
            specificDamageMultiplier = BODYPART_DAMAGE_COMPENSATION;
            specificKnockbackMultiplier = BODYPART_KNOCKBACK_COMPENSATION;
        }
        else if (type == BluntDamageType.BodyPartLeg)
        {
            specificDamageMultiplier = BODYPARTLEG_DAMAGE_COMPENSATION;
            specificKnockbackMultiplier = BODYPARTLEG_KNOCKBACK_COMPENSATION;
        }

        float totalDamageMult = Mathf.Clamp(GLOBAL_BLUNT_DAMAGE_MULTIPLIER * specificDamageMultiplier, 0f, 10f);
        float totalKnockbackMult = Mathf.Clamp(GLOBAL_BLUNT_KNOCKBACK_MULTIPLIER * specificKnockbackMultiplier, 0f, 10f);

        __result *= totalDamageMult;

        // Only the length of the direction changes: a magnitude of 5 becomes 2 with its direction
        // kept, lengths are capped at 10, and a zero vector stays as it is.
        float dirMag = collisionDirection.magnitude;
        if (dirMag > 0f)
        {
            float newMag = Mathf.Clamp(dirMag * totalKnockbackMult, 0f, 10f);
            collisionDirection = collisionDirection.normalized * newMag;
        }
    }
}
