// Stand-in for the game: fighters, their joint strengths, equipment, blunt damage and the joint
// tables that the plugin reads or patches. Harmony binds by name, so the patched methods keep the
// parameter names the patches use; they are never inlined, so a patch reaches every caller.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MoveClasses;
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    public PlayerAnimator playerAnimator;
}

/// <summary>
/// The fighter's animated rig: its first child is the hip.
/// </summary>
public class PlayerAnimator : MonoBehaviour
{
    public List<FighterJoint> FighterJoints = new List<FighterJoint>();
}

public class FighterJoint
{
    public JointStrength jointStrength;
}

/// <summary>
/// How strong one joint of the fighter is, in percent; the game rereads it when
/// updateStrengthPercent is set.
/// </summary>
public class JointStrength : MonoBehaviour
{
    public string jointName;
    public ConfigurableJoint joint;
    public float currentPercent = 100f;
    public bool updateStrengthPercent;
}

public class Hand : MonoBehaviour
{
}

public class Equipment : MonoBehaviour
{
    public BluntDamageDealer bluntDamageDealer;
    public List<Hand> grabbingHands = new List<Hand>();

    public List<Hand> GetGrabbingHands() => grabbingHands;
}

public class Weapon : Equipment
{
}

public class Armour : MonoBehaviour
{
}

public enum BluntDamageType
{
    None,
    BodyPart,
    BodyPartLeg,
    Mace
}

/// <summary>
/// Deals a blunt hit to what it strikes: the hit's strength is the kinetic energy multiplier, and
/// the struck body is knocked along the direction that the calculation hands back.
/// </summary>
public class BluntDamageDealer : MonoBehaviour
{
    public BluntDamageType bluntDamageType;
    public float lastHitStrength;

    private void OnCollisionEnter(Collision collision)
    {
        Rigidbody struck = collision.rigidbody;
        if (struck == null)
            return;
        Vector3 direction = GetComponentInParent<Rigidbody>().linearVelocity;
        Vector3 contactPointLocal = collision.contacts[0].point - transform.position;
        lastHitStrength = BluntDamageHelpers.CalculateKineticEnergyMultiplier(this, contactPointLocal, ref direction);
        struck.linearVelocity += direction / struck.mass;
    }
}

internal static class BluntDamageHelpers
{
    /// <summary>
    /// The dealer body's kinetic energy along the hit direction, negative when it moves away; 1 for
    /// no dealer.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static float CalculateKineticEnergyMultiplier(BluntDamageDealer bluntDamageDealer, Vector3 contactPointLocal, ref Vector3 collisionDirection)
    {
        if (bluntDamageDealer == null)
            return 1f;
        Rigidbody body = bluntDamageDealer.GetComponentInParent<Rigidbody>();
        float speed = Vector3.Dot(body.linearVelocity, collisionDirection.normalized);
        return 0.5f * body.mass * speed * Mathf.Abs(speed);
    }
}

namespace MoveClasses
{
    public enum JointType
    {
        Center,
        HipJoint,
        LeftScapula,
        RightScapula,
        LeftShoulder,
        RightShoulder,
        LeftElbow,
        RightElbow,
        LeftWrist,
        RightWrist,
        UpperLeftLeg,
        UpperRightLeg,
        LowerLeftLeg,
        LowerRightLeg,
        LeftAnkle,
        RightAnkle
    }
}

namespace PlayerHelpers
{
    /// <summary>
    /// The game's own joint tables.
    /// </summary>
    public static class PlayerJointHelpers
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetMaxForceForJointType(JointType jointType, bool legacy)
        {
            return legacy ? float.MaxValue : jointType == JointType.Center ? 5000f : 1000f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetMaxJointSpringForJointType(JointType jointType, bool legacy)
        {
            return legacy ? GetMaxJointSpringForJointTypeLegacy(jointType) : 8000f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetMaxJointSpringForJointTypeLegacy(JointType jointType)
        {
            return jointType == JointType.Center ? 20000f : 6000f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetDamperMultiplierForJointType(JointType jointType, bool legacy)
        {
            return 0.2f;
        }
    }
}
