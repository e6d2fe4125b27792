/*
 * Staggers whoever holds another weapon when this rigidbody strikes it. OnCollisionEnter filters
 * the contact, and applyStagger splits the impact between the grabbing hands and also derives a
 * hip torque. ApplyStaggerToHand and ApplyStaggerToHip then lower JointStrength.currentPercent on
 * arm, hip and leg joints, setting updateStrengthPercent after each change. Each reduction starts
 * a coroutine that adds the same total back in three steps over a computed wait time. The
 * component removes itself in the MoveEditor scene, and SetEnable can switch clashing off while
 * running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class WeaponClashScript : MonoBehaviour
{
    [Tooltip("Scale applied to collision impulse to produce visible bounce.")]
    [SerializeField] private float forceMultiplier = 0.4f;

    [Tooltip("Maximum impulse magnitude to avoid extreme launches.")]
    [SerializeField] private float maxImpulse = 50f;
    /// <summary>
    /// Starts true so collisions are ignored until Awake confirms the scene is not the move editor.
    /// </summary>
    private bool isMoveEditor = true;

    private bool clashEnabled = true;

    /// <summary>
    /// Checked first in OnCollisionEnter. Turning it off stops new staggers but not restore
    /// coroutines already running.
    /// </summary>
    public void SetEnable(bool enable)
    {
        clashEnabled = enable;
        Debug.Log($"clashEnabled{clashEnabled}");
    }
    void Awake()
    {

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MoveEditor")
        {
            Destroy(this);
        }
        else
        {
            isMoveEditor = false;
        }
    }
    void OnCollisionEnter(Collision collision)
    {
        if (clashEnabled == false)
        {
            return;
        }
        if (isMoveEditor)
        {
            return;
        }
        // Only objects on the Weapons layer count. A rigidbody, at least one contact and an
        // impulse of 5 or more are also required.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Weapons"))
        {

            Rigidbody otherRB = collision.rigidbody;
            if (otherRB == null) return;

            ContactPoint[] contacts = collision.contacts;

            if (contacts == null || contacts.Length == 0) return;
            if (collision.impulse.magnitude < 5) return;

            // Disable hit with yourself
            if (GetComponentInParent<PlayerHealth>() == collision.rigidbody.gameObject.GetComponentInParent<PlayerHealth>())
            {
                return;
            }

            // The average of all contact points is used as the hit point for the hand distances
            // and the hip lever arm.
            Vector3 averagePoint = Vector3.zero;
            for (int i = 0; i < contacts.Length; i++) averagePoint += contacts[i].point;
            averagePoint /= contacts.Length;

            // Example: a collision impulse of 40 becomes 16. Raw impulses above 125 are capped at
            // maxImpulse.
            float impulse = collision.impulse.magnitude * forceMultiplier;
            impulse = Mathf.Min(impulse, maxImpulse);

            // The stagger lands on the hands grabbing the other rigidbody. A Weapon component
            // takes precedence over Equipment, and nothing happens when no hand holds it.
            var weapon = otherRB.GetComponent<Weapon>();
            var equipment = otherRB.GetComponent<Equipment>();


            if (weapon != null)
            {
                List<Hand> grabbingHands = weapon.GetGrabbingHands();
                if (grabbingHands != null && grabbingHands.Count > 0)
                    applyStagger(grabbingHands, impulse, otherRB, averagePoint, collision);
            }

            else if (equipment != null)
            {
                List<Hand> grabbingHands = equipment.GetGrabbingHands();
                if (grabbingHands != null && grabbingHands.Count > 0)
                    applyStagger(grabbingHands, impulse, otherRB, averagePoint, collision);
            }



        }
    }

    public void applyStagger(List<Hand> hands, float impulse, Rigidbody otherRB, Vector3 hitPoint, Collision collision)
    {
        // Heavier struck objects soften the effect through ln(mass + 1). Example: impulse 16 on
        // mass 2 gives 16 × 3.2 / 1.0986 ≈ 46.6, which is then clamped to 1–100.
        float impactStrength = Mathf.Clamp(impulse * (3.2f / Mathf.Log(otherRB.mass + 1)), 1, 100f);

        if (hands.Count == 2)
        {
            Hand handA = hands[0];
            Hand handB = hands[1];

            float distanceA = Vector3.Distance(handA.transform.position, hitPoint);
            float distanceB = Vector3.Distance(handB.transform.position, hitPoint);

            // The 0.001 keeps the division defined when both hands sit on the hit point.
            float totalDistance = distanceA + distanceB + 0.001f;

            // Each hand takes the other hand's share of the total distance, so the closer hand is
            // hit harder. Example: distances 0.2 and 0.6 give A ≈ 0.749 and B ≈ 0.250.
            float impactFactorA = distanceB / totalDistance;
            float impactFactorB = distanceA / totalDistance;

            float distanceBetween = Vector3.Distance(handA.transform.position, handB.transform.position);
            // Hands held closer together amplify the impact. The factor is 0.1 plus their spacing,
            // capped at 1, so the multiplier runs from 1.9 down to 1. Example: hands 0.5 apart
            // give 0.6, so ×1.4, and the result is then halved per hand.
            float twoHandFactor = Mathf.Clamp01((0.1f + distanceBetween) / 1f);
            float effectiveImpactStrength = impactStrength * (2f - twoHandFactor);

            ApplyStaggerToHand(handA, (effectiveImpactStrength * impactFactorA) / 2, otherRB, hitPoint);
            ApplyStaggerToHand(handB, (effectiveImpactStrength * impactFactorB) / 2, otherRB, hitPoint);
        }
        else // One Hand Case
        {
            // Any hand count other than two lands here. Each hand's reduction grows with its
            // distance from the hit, so a hit 0.5 away gives half of impactStrength.
            foreach (var hand in hands)
            {
                float distance = Vector3.Distance(hand.transform.position, hitPoint);
                float weightedImpact = impactStrength * distance;
                ApplyStaggerToHand(hand, weightedImpact, otherRB, hitPoint);
            }
        }

        // The hip is found seven parent levels above the first hand, so the rig hierarchy must
        // have exactly that shape.
        Transform hip = hands[0].gameObject.transform.parent.parent.parent.parent.parent.parent.parent;


        // Both vectors are flattened to the horizontal plane, and only the magnitude of their
        // cross product is used.
        Vector3 hipToHitVector = hitPoint - hip.position;
        hipToHitVector.y = 0;

        Vector3 horizontalImpulse = collision.impulse;
        horizontalImpulse.y = 0;

        Vector3 horizontalTorqueVector = Vector3.Cross(hipToHitVector, horizontalImpulse);

        float hipTorque = horizontalTorqueVector.magnitude;

        ApplyStaggerToHip(hip, hipTorque);

    }

    private void ApplyStaggerToHip(Transform hip, float hipTorque)
    {
        // Example: hipTorque 100 gives magnitude 60 and leg 18. Any torque maps into the range
        // 10–150.
        float magnitude = Mathf.Clamp(hipTorque * 0.6f, 10f, 150f);
        float leg = magnitude * 0.3f;

        JointStrength hipStrength = hip.GetComponent<JointStrength>();
        // Assumes the hip's third and fourth JointStrength and ConfigurableJoint components belong
        // to the left and right leg, in matching order. The knees are reached through each joint's
        // connected body.
        JointStrength hipJointLeftStrength = hip.GetComponents<JointStrength>()[2];
        JointStrength kneeLeftStrength = hip.GetComponents<ConfigurableJoint>()[2].connectedBody.GetComponent<JointStrength>();
        JointStrength hipJointRightStrength = hip.GetComponents<JointStrength>()[3];
        JointStrength kneeRightStrength = hip.GetComponents<ConfigurableJoint>()[3].connectedBody.GetComponent<JointStrength>();


        hipStrength.currentPercent -= magnitude;
        hipStrength.updateStrengthPercent = true;

        hipJointLeftStrength.currentPercent -= leg;
        hipJointLeftStrength.updateStrengthPercent = true;

        kneeLeftStrength.currentPercent -= leg;
        kneeLeftStrength.updateStrengthPercent = true;

        hipJointRightStrength.currentPercent -= leg;
        hipJointRightStrength.updateStrengthPercent = true;

        kneeRightStrength.currentPercent -= leg;
        kneeRightStrength.updateStrengthPercent = true;

        // Example: hipTorque 100 gives about 0.333 seconds. The wait is capped at 0.7.
        float waitTime = Mathf.Min(hipTorque / 300, 0.7f);

        StartCoroutine(RestoreHipAfterImpact(hipStrength, hipJointLeftStrength, kneeLeftStrength, hipJointRightStrength, kneeRightStrength, waitTime, magnitude, leg));
    }

    /// <summary>
    /// Waits 15%, 35% and 50% of waitTime. At each step it adds back 50%, 25% and 25% of the hip
    /// reduction and 20%, 40% and 40% of the leg reduction. After waitTime, every joint has
    /// regained exactly what ApplyStaggerToHip removed.
    /// </summary>
    public IEnumerator RestoreHipAfterImpact(JointStrength hipStrength, JointStrength hipJointLeftStrength, JointStrength kneeLeftStrength, JointStrength hipJointRightStrength, JointStrength kneeRightStrength, float waitTime, float hipIncreasePercent, float legIncreasePercent)
    {

        yield return new WaitForSeconds(waitTime * 0.15f);
        hipStrength.currentPercent += hipIncreasePercent * (0.5f);

        hipJointLeftStrength.currentPercent += (legIncreasePercent * (0.2f));
        kneeLeftStrength.currentPercent += legIncreasePercent * (0.2f);
        hipJointRightStrength.currentPercent += (legIncreasePercent * (0.2f));
        kneeRightStrength.currentPercent += legIncreasePercent * (0.2f);

        hipStrength.updateStrengthPercent = true;
        hipJointLeftStrength.updateStrengthPercent = true;
        kneeLeftStrength.updateStrengthPercent = true;
        hipJointRightStrength.updateStrengthPercent = true;
        kneeRightStrength.updateStrengthPercent = true;
        yield return new WaitForSeconds(waitTime * 0.35f);

        hipStrength.currentPercent += hipIncreasePercent * (0.25f);

        hipJointLeftStrength.currentPercent += legIncreasePercent * (0.4f);
        kneeLeftStrength.currentPercent += legIncreasePercent * (0.4f);
        hipJointRightStrength.currentPercent += legIncreasePercent * (0.4f);
        kneeRightStrength.currentPercent += legIncreasePercent * (0.4f);

        hipStrength.updateStrengthPercent = true;
        hipJointLeftStrength.updateStrengthPercent = true;
        kneeLeftStrength.updateStrengthPercent = true;
        hipJointRightStrength.updateStrengthPercent = true;
        kneeRightStrength.updateStrengthPercent = true;

        yield return new WaitForSeconds(waitTime * 0.5f);
        hipStrength.currentPercent += hipIncreasePercent * (0.25f);

        hipJointLeftStrength.currentPercent += legIncreasePercent * (0.4f);
        kneeLeftStrength.currentPercent += legIncreasePercent * (0.4f);
        hipJointRightStrength.currentPercent += legIncreasePercent * (0.4f);
        kneeRightStrength.currentPercent += legIncreasePercent * (0.4f);

        hipStrength.updateStrengthPercent = true;
        hipJointLeftStrength.updateStrengthPercent = true;
        kneeLeftStrength.updateStrengthPercent = true;
        hipJointRightStrength.updateStrengthPercent = true;
        kneeRightStrength.updateStrengthPercent = true;
    }

    private void ApplyStaggerToHand(Hand hand, float reducePercent, Rigidbody otherRB, Vector3 hitPoint)
    {
        JointStrength handStrength = hand.gameObject.GetComponentInParent<JointStrength>();
        // Walks three parent levels up from the hand's JointStrength object to reach the wrist,
        // elbow and shoulder.
        var wrist = handStrength.gameObject.transform.parent;
        JointStrength wristStrength = wrist.GetComponent<JointStrength>();
        var elbow = wrist.gameObject.transform.parent;
        JointStrength elbowStrength = elbow.GetComponent<JointStrength>();
        var shoulder = elbow.gameObject.transform.parent;
        JointStrength shoulderStrength = shoulder.GetComponent<JointStrength>();


        // The reduction weights work out to 1, 2, 1 and 0.5 of reducePercent for the hand, wrist,
        // elbow and shoulder strengths.
        float weightedWristReducePercent = (1 * 0.5f) * 2;
        float weightedElbowReducePercent = (2 * 0.5f) * 2;
        float weightedShoulderReducePercent = (1 * 0.5f) * 2;
        float weightedScapulaReducePercent = (.5f * 0.5f) * 2;

        handStrength.currentPercent -= reducePercent * weightedWristReducePercent;
        wristStrength.currentPercent -= reducePercent * weightedElbowReducePercent;
        elbowStrength.currentPercent -= reducePercent * weightedShoulderReducePercent;
        shoulderStrength.currentPercent -= reducePercent * weightedScapulaReducePercent;

        handStrength.updateStrengthPercent = true;
        wristStrength.updateStrengthPercent = true;
        elbowStrength.updateStrengthPercent = true;
        shoulderStrength.updateStrengthPercent = true;

        // Example: reducePercent 20 on a mass of 2 gives 20 / 25 / 2 = 0.4 seconds. The wait is
        // capped at 1.
        float waitTime = Mathf.Min(reducePercent / 25 / otherRB.mass, 1f);

        StartCoroutine(RestoreLimbsAfterImpact(handStrength, wristStrength, elbowStrength, shoulderStrength, waitTime, reducePercent));
    }

    /// <summary>
    /// Parameters are positional: the hand, wrist, elbow and shoulder strengths arrive as wrist,
    /// elbow, shoulder and scapula. Over the three steps they regain 1, 2, 1 and 0.5 times
    /// increasePercent, matching what ApplyStaggerToHand removed.
    /// </summary>
    public IEnumerator RestoreLimbsAfterImpact(JointStrength wrist, JointStrength elbow, JointStrength shoulder, JointStrength scapula, float waitTime, float increasePercent)
    {

        yield return new WaitForSeconds(waitTime * 0.15f);

        wrist.currentPercent += increasePercent * (0.5f * 1);
        elbow.currentPercent += increasePercent * (1 * 1);
        shoulder.currentPercent += increasePercent * (0.5f * 1);
        scapula.currentPercent += increasePercent * (.25f * 1);

        wrist.updateStrengthPercent = true;
        elbow.updateStrengthPercent = true;
        shoulder.updateStrengthPercent = true;
        scapula.updateStrengthPercent = true;
        yield return new WaitForSeconds(waitTime * 0.35f);

        wrist.currentPercent += increasePercent * (0.5f * 0.5f);
        elbow.currentPercent += increasePercent * (1 * 0.5f);
        shoulder.currentPercent += increasePercent * (0.5f * 0.5f);
        scapula.currentPercent += increasePercent * (.25f * 0.5f);

        wrist.updateStrengthPercent = true;
        elbow.updateStrengthPercent = true;
        shoulder.updateStrengthPercent = true;
        scapula.updateStrengthPercent = true;

        yield return new WaitForSeconds(waitTime * 0.5f);

        wrist.currentPercent += increasePercent * (0.5f * 0.5f);
        elbow.currentPercent += increasePercent * (1 * 0.5f);
        shoulder.currentPercent += increasePercent * (0.5f * 0.5f);
        scapula.currentPercent += increasePercent * (.25f * 0.5f);

        wrist.updateStrengthPercent = true;
        elbow.updateStrengthPercent = true;
        shoulder.updateStrengthPercent = true;
        scapula.updateStrengthPercent = true;
    }



}
