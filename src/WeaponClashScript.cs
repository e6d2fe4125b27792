/*
 * Gives a weapon a stagger effect: when it strikes a strong enough blow against another fighter's
 * weapon-layer rigidbody, the arm and leg joints of whoever holds that body lose strength, then
 * get it back over time. OnCollisionEnter filters the hit and turns its impulse into a capped
 * force. applyStagger splits that force across the holding hands and derives a horizontal torque
 * about the hip. ApplyStaggerToHand and ApplyStaggerToHip subtract from
 * JointStrength.currentPercent and raise updateStrengthPercent. The matching coroutines then add
 * the same totals back in three timed steps. The bluntDamageType cached in Awake makes mace hits
 * stronger and their recovery slower.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using BepInEx;
using HarmonyLib;
using POpts;
using UnityEngine;
using UnityEngine.Profiling;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;


/// Attach to a weapon GameObject (must have Collider + Rigidbody).
/// Inspector:
/// - forceMultiplier: scales the collision impulse to desired force magnitude.
/// - maxImpulse: clamps to prevent unrealistic bounce.
[RequireComponent(typeof(Rigidbody))]
public class WeaponClashScript : MonoBehaviour
{
    /// <summary>
    /// Applied to the raw collision impulse before the maxImpulse cap, e.g. an impulse of 40
    /// becomes 16.
    /// </summary>
    [Tooltip("Scale applied to collision impulse to produce visible bounce.")]
    [SerializeField] private float forceMultiplier = 0.4f;

    /// <summary>
    /// Caps the already-scaled force, not the raw impulse, so any raw impulse above 125 gives the
    /// same 50 at the default multiplier.
    /// </summary>
    [Tooltip("Maximum impulse magnitude to avoid extreme launches.")]
    [SerializeField] private float maxImpulse = 50f;
    
    /// <summary>
    /// Cached once in Awake. A Mace adds 20% to the stagger force and makes hand recovery 1.5 times
    /// longer.
    /// </summary>
    private BluntDamageType bluntDamageType;

    /// <summary>
    /// Starts true so collisions stay ignored until Awake has confirmed the scene is not
    /// MoveEditor.
    /// </summary>
    private bool isMoveEditor = true;
    private bool clashEnabled = true;

    /// <summary>
    /// Only gates new collisions; restore coroutines already running still finish and return the
    /// strength they owe.
    /// </summary>
    public void SetEnable(bool enable)
    {
        clashEnabled = enable;
        Debug.Log($"clashEnabled{clashEnabled}");
    }
    
    /// <summary>
    /// Reads the type from the Weapon component through its Equipment view when present, otherwise
    /// from Equipment, so one of the two must exist on this GameObject.
    /// </summary>
    public void SetBluntDamageType()
    {
        if (GetComponent<Weapon>() != null)
        {
            bluntDamageType = ((Equipment)GetComponent<Weapon>()).bluntDamageDealer.bluntDamageType;
        }
        else
        {
            bluntDamageType = GetComponent<Equipment>().bluntDamageDealer.bluntDamageType;
        }
        
        Debug.Log($"type set: {name}, {bluntDamageType}");
    }
    
    /// <summary>
    /// The blunt type is read before the scene check; in the MoveEditor scene the component then
    /// removes itself and isMoveEditor stays true.
    /// </summary>
    private void Awake()
    {
        SetBluntDamageType();
        
        if (SceneManager.GetActiveScene().name == "MoveEditor")
        {
            Destroy(this);
            return;
        }
        
        isMoveEditor = false;
    }
    
    /// <summary>
    /// The checks run from cheapest to costliest: the flags, then layer, rigidbody, contacts,
    /// impulse size and owner.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (!clashEnabled)
        {
            return;
        }
        
        if (isMoveEditor)
        {
            return;
        }
        
        //Only explore if it's the weapon layer
        if (collision.gameObject.layer != LayerMask.NameToLayer("Weapons"))
            return;
        
        // Only apply forces if the other object has a Rigidbody (no change to immovable walls).
        var otherRB = collision.rigidbody;
        if (otherRB == null)
            return;
        
        // Need contact points for direction.
        var contacts = collision.contacts;
        if (contacts == null || contacts.Length == 0)
            return;
        
        // Ignore small hits
        if (collision.impulse.magnitude < 5)
            return;
        
        // Skips hits between bodies with the same PlayerHealth parent, so a fighter's own weapons
        // never stagger each other; two unowned objects both give null and are skipped too.
        if (GetComponentInParent<PlayerHealth>() == collision.rigidbody.gameObject.GetComponentInParent<PlayerHealth>())
        {
            return;
        }
        
        // Average contact point some hits produce two contact points.
        Vector3 hitPoint = Vector3.zero;
        // Averages all contacts, e.g. points at y 1.0 and 1.2 give a hit point at y 1.1.
        for (int i = 0; i < contacts.Length; i++) hitPoint += contacts[i].point;
        hitPoint /= contacts.Length;
        
        // Scale collision impulse to get a force magnitude for the bounce.
        float forceMagnitude = collision.impulse.magnitude * forceMultiplier;
        forceMagnitude = Mathf.Min(forceMagnitude, maxImpulse);
            
        // A Weapon is also an Equipment, so the Equipment's hands are staggered only when the
        // struck body has no Weapon; otherwise the same hands would be staggered twice.
        var weapon = otherRB.GetComponent<Weapon>();
        var other  = otherRB.GetComponent<Equipment>();
        
        if (weapon != null)
        {
            var hands = weapon.GetGrabbingHands();
            if (hands != null && hands.Count > 0) applyStagger(hands, forceMagnitude, otherRB, hitPoint, collision);
        }
            
        else if (other != null)
        {
            var hands = other.GetGrabbingHands();
            if (hands != null && hands.Count > 0)  applyStagger(hands, forceMagnitude, otherRB, hitPoint, collision);
        }
    }
    
    /// <summary>
    /// Scales the capped force down for heavier struck bodies. It passes each hand a share, then
    /// turns the hit into a yaw torque on the holder's hip.
    /// </summary>
    public void applyStagger(List<Hand> hands, float impulse, Rigidbody otherRB, Vector3 hitPoint, Collision collision)
    {
        
        // A logarithmic mass falloff: for mass 1, ln 2 ≈ 0.69 gives a factor ≈ 4.6, so an impulse
        // of 10 becomes ≈ 46; for mass 3 the factor is ≈ 2.3, giving ≈ 23. The result is held in
        // 1..100.
        float impulseForce = Mathf.Clamp(impulse * (3.2f / Mathf.Log(otherRB.mass + 1)), 1, 100);

        if (bluntDamageType == BluntDamageType.Mace)
        {
            impulseForce *= 1.2f;
            Debug.Log($"{name}(mace) hit to {otherRB.name}");
        }
        
        // With two hands, each gets the other hand's share of the two distances as its weight, so
        // the hand nearer the hit takes more. A narrow grip scales the total by up to 1.9, and a
        // grip 0.9 apart or wider by 1.
        if (hands.Count == 2)
        {
            //Support situation 
            Hand hand1 = hands[0];
            Hand hand2 = hands[1];
            
            float distance1 = Vector3.Distance(hand1.transform.position, hitPoint);
            float distance2 = Vector3.Distance(hand2.transform.position, hitPoint);
            
            float totalDistance = distance1 + distance2 + 0.001f;
            
            float h1 = distance2 / totalDistance;
            float h2 = distance1 / totalDistance;
            
            float distanceBetween = Vector3.Distance(hand1.transform.position, hand2.transform.position);
            // Example: hands 0.4 apart give 0.5, so totalAmp is 1.5 × force. With force 20, d1 =
            // 0.2 and d2 = 0.6, hand1 gets 30 × 0.75 / 2 = 11.25 and hand2 gets 30 × 0.25 / 2 =
            // 3.75.
            float twoHandFactor = Mathf.Clamp01((0.1f + distanceBetween) / 1f);
            float totalAmp = impulseForce * (2f - twoHandFactor);
            
            ApplyStaggerToHand(hand1, (totalAmp * h1 / 2), otherRB, hitPoint);
            ApplyStaggerToHand(hand2, (totalAmp * h2 / 2), otherRB, hitPoint);
        }
        else
        {
            // One hand, or more than two: the force grows with the distance from hand to hit like
            // a lever, e.g. force 20 at 0.5 gives 10.
            foreach (Hand hand in hands)
            {
                float distance = Vector3.Distance(hand.transform.position, hitPoint);
                float scaledForce = impulseForce * distance;
                ApplyStaggerToHand(hand, scaledForce, otherRB, hitPoint);
            }
        }
        
        // Climbs a fixed seven levels up from the first hand, so this depends on the rig's
        // transform hierarchy.
        Transform hip = hands[0].gameObject.transform.parent.parent.parent.parent.parent.parent.parent;

        // Both vectors are flattened to the ground plane, so the cross product measures only yaw
        // torque: a lever of (0.5,0,0) and an impulse of (0,0,20) give a magnitude of 10.
        Vector3 effectivePosition = hitPoint - hip.position;
        effectivePosition.y = 0;
            
        Vector3 effectiveVelocity = collision.impulse;
        effectiveVelocity.y = 0;
            
        Vector3 torqueVector = Vector3.Cross(effectivePosition, effectiveVelocity);
        float hipTorque = torqueVector.magnitude;
        
        ApplyStaggerToHip(hip, hipTorque);
        
    }
    
    /// <summary>
    /// The force is torque × 0.6 held in 10..150, and each leg joint loses 40% of it. Torque 10
    /// gives 6, raised to 10, so the legs lose 4. Recovery time is torque/300 capped at 0.7 s.
    /// </summary>
    private void ApplyStaggerToHip(Transform hip, float hipTorque)
    {
        float force = Mathf.Clamp(hipTorque * 0.6f, 10, 150f);
        float legForce = force * 0.4f;

        // Hip JointStrength and ConfigurableJoint components at index 2 are the left leg and index
        // 3 the right; each knee is reached through its joint's connectedBody.
        var hipJointLeftStrength = hip.GetComponents<JointStrength>()[2];
        var kneeLeftStrength = hip.GetComponents<ConfigurableJoint>()[2].connectedBody.GetComponent<JointStrength>();
        var hipJointRightStrength = hip.GetComponents<JointStrength>()[3];
        var kneeRightStrength = hip.GetComponents<ConfigurableJoint>()[3].connectedBody.GetComponent<JointStrength>();
        var partHealth = hip.GetComponent<WeaponDamageableBodyPart>();
        
        hipJointLeftStrength.currentPercent -= legForce;
        hipJointLeftStrength.updateStrengthPercent = true;
        kneeLeftStrength.currentPercent -= legForce;
        kneeLeftStrength.updateStrengthPercent = true;
        hipJointRightStrength.currentPercent -= legForce;
        hipJointRightStrength.updateStrengthPercent = true;
        kneeRightStrength.currentPercent -= legForce;
        kneeRightStrength.updateStrengthPercent = true;

        float aimTime = Mathf.Min(hipTorque/300, .7f);
      
        StartCoroutine(RestoreHipAfterImpact(hipJointLeftStrength, kneeLeftStrength, hipJointRightStrength, kneeRightStrength, aimTime, force, legForce));
    }
    
    /// <summary>
    /// Waits 15%, 35% and 50% of waitTime, which add up to waitTime. The steps return 20%, 40% and
    /// 40% of legIncreasePercent, which add up to exactly what ApplyStaggerToHip removed.
    /// </summary>
    public IEnumerator RestoreHipAfterImpact(JointStrength hipJointLeftStrength, JointStrength kneeLeftStrength, JointStrength hipJointRightStrength, JointStrength kneeRightStrength, float waitTime, float hipIncreasePercent, float legIncreasePercent)
    {
        
        yield return new WaitForSeconds(waitTime * 0.15f);
        
        hipJointLeftStrength.currentPercent += legIncreasePercent * 0.2f;
        kneeLeftStrength.currentPercent +=  legIncreasePercent * 0.2f;
        hipJointRightStrength.currentPercent += legIncreasePercent * 0.2f;
        kneeRightStrength.currentPercent +=  legIncreasePercent * 0.2f;
        
        hipJointLeftStrength.updateStrengthPercent = true;
        kneeLeftStrength.updateStrengthPercent = true;
        hipJointRightStrength.updateStrengthPercent = true;
        kneeRightStrength.updateStrengthPercent = true;

        yield return new WaitForSeconds(waitTime * 0.35f);
        
        hipJointLeftStrength.currentPercent += legIncreasePercent * 0.4f;
        kneeLeftStrength.currentPercent +=  legIncreasePercent * 0.4f;
        hipJointRightStrength.currentPercent += legIncreasePercent * 0.4f;
        kneeRightStrength.currentPercent +=  legIncreasePercent * 0.4f;
        
        hipJointLeftStrength.updateStrengthPercent = true;
        kneeLeftStrength.updateStrengthPercent = true;
        hipJointRightStrength.updateStrengthPercent = true;
        kneeRightStrength.updateStrengthPercent = true;
        
        yield return new WaitForSeconds(waitTime * 0.5f);
        
        hipJointLeftStrength.currentPercent += legIncreasePercent * 0.4f;
        kneeLeftStrength.currentPercent +=  legIncreasePercent * 0.4f;
        hipJointRightStrength.currentPercent += legIncreasePercent * 0.4f;
        kneeRightStrength.currentPercent +=  legIncreasePercent * 0.4f;
        
        hipJointLeftStrength.updateStrengthPercent = true;
        kneeLeftStrength.updateStrengthPercent = true;
        hipJointRightStrength.updateStrengthPercent = true;
        kneeRightStrength.updateStrengthPercent = true;
    }

    /// <summary>
    /// Walks up three parents from the wrist's JointStrength to elbow, shoulder and scapula. Each
    /// joint loses twice its weight times reducePercent, e.g. 9 gives wrist 9, elbow 18, shoulder
    /// 9, scapula 4.5.
    /// </summary>
    private void ApplyStaggerToHand(Hand hand, float reducePercent, Rigidbody otherRB, Vector3 hitPoint)
    {
       var wristLimb = hand.gameObject.GetComponentInParent<JointStrength>();
       var elbowLimb = wristLimb.gameObject.transform.parent.GetComponent<JointStrength>();
       var shoulderLimb = elbowLimb.gameObject.transform.parent.GetComponent<JointStrength>();
       var scapulaLimb = shoulderLimb.gameObject.transform.parent.GetComponent<JointStrength>();
        

        wristLimb.currentPercent -= (reducePercent * 0.5f) * 2;
        elbowLimb.currentPercent -= (reducePercent * 1f) * 2;
        shoulderLimb.currentPercent -= (reducePercent * 0.5f) * 2;
        scapulaLimb.currentPercent -= (reducePercent * 0.25f) * 2;
        
        wristLimb.updateStrengthPercent = true;
        elbowLimb.updateStrengthPercent = true; 
        shoulderLimb.updateStrengthPercent = true;
        scapulaLimb.updateStrengthPercent = true;  
        
        // The recovery time grows with the force and shrinks with the struck mass: 9/25 with mass
        // 1 gives 0.36 s. A mace then makes it 0.54 s, and the 1.5 factor can push it past the cap
        // of 1.
        float aimTime = Mathf.Min((reducePercent/25 /otherRB.mass), 1);

        if (bluntDamageType == BluntDamageType.Mace)
        {
            aimTime *= 1.5f;
        }
     
        StartCoroutine(RestoreLimbsAfterImpact(wristLimb, elbowLimb, shoulderLimb, scapulaLimb, aimTime, reducePercent));
    }
    
    /// <summary>
    /// Each joint gets back its weight × increasePercent in steps of 1, 0.5 and 0.5. These add up
    /// to the 2 × weight that ApplyStaggerToHand took away, spread over waitTime split 15/35/50%.
    /// </summary>
    public IEnumerator RestoreLimbsAfterImpact(JointStrength wrist, JointStrength elbow, JointStrength shoulder, JointStrength scapula, float waitTime, float increasePercent)
    {
        yield return new WaitForSeconds(waitTime * 0.15f);
        
        wrist.currentPercent += (increasePercent * 0.5f) * 1;
        elbow.currentPercent += (increasePercent * 1f) * 1;
        shoulder.currentPercent += (increasePercent * 0.5f) * 1;
        scapula.currentPercent += (increasePercent * 0.25f) * 1;
        
        wrist.updateStrengthPercent = true;
        elbow.updateStrengthPercent = true;
        shoulder.updateStrengthPercent = true;
        scapula.updateStrengthPercent = true;

        yield return new WaitForSeconds(waitTime * 0.35f);
        
        wrist.currentPercent += (increasePercent * 0.5f) * 0.5f;
        elbow.currentPercent += (increasePercent * 1f) * 0.5f;
        shoulder.currentPercent += (increasePercent * 0.5f) * 0.5f;
        scapula.currentPercent += (increasePercent * 0.25f) * 0.5f;
        
        wrist.updateStrengthPercent = true;
        elbow.updateStrengthPercent = true;
        shoulder.updateStrengthPercent = true;
        scapula.updateStrengthPercent = true;
        
        yield return new WaitForSeconds(waitTime * 0.5f);
        
        wrist.currentPercent += (increasePercent * 0.5f) * 0.5f;
        elbow.currentPercent += (increasePercent * 1f) * 0.5f;
        shoulder.currentPercent += (increasePercent * 0.5f) * 0.5f;
        scapula.currentPercent += (increasePercent * 0.25f) * 0.5f;
        
        wrist.updateStrengthPercent = true;
        elbow.updateStrengthPercent = true;
        shoulder.updateStrengthPercent = true;
        scapula.updateStrengthPercent = true;
    }
}
