/*
 * Tests that the loaded plugin changes game behaviour in three areas: the joint tuning tables,
 * what happens when a blade starts a cut, and how blunt hits scale damage and knockback. Each test
 * calls Load first and then builds its own bodies. The helpers deliver Unity's OnTriggerEnter and
 * OnCollisionEnter messages with SendMessage, so the handlers run at once without waiting for a
 * physics step. Destroyed body parts are detected through Unity's overloaded == null on destroyed
 * objects.
 */
using System.Linq;
using HarmonyLib;
using MoveClasses;
using PlayerHelpers;
using POpts;
using UnityEngine;
using Xunit;

public class PatchTests : HostTest
{
    /// <summary>
    /// Cube edge length shared by every body the helpers create.
    /// </summary>
    private static readonly Vector3 size = new Vector3(0.2f, 0.2f, 0.2f);

    /// <summary>
    /// Sends the trigger message straight to the weapon's GameObject, so every component on it that
    /// handles OnTriggerEnter receives the target collider, as in a real blade contact.
    /// </summary>
    private static void Cut(Fighter fighter, Collider target)
    {
        fighter.weapon.gameObject.SendMessage("OnTriggerEnter", target);
    }

    /// <summary>
    /// Builds a one-kilogram rigidbody at a fixed spot near the fighters, moving at the given
    /// velocity, and marks it as organ and/or bone for the cut rules.
    /// </summary>
    private static WeaponDamageableBodyPart Part(string name, bool organ, bool bone, Vector3 velocity)
    {
        Rigidbody body = GameContent.Body(name, null, new Vector3(-0.5f, 1.6f, 0.1f), 1f, size);
        body.linearVelocity = velocity;
        var part = body.gameObject.AddComponent<WeaponDamageableBodyPart>();
        part.isOrgan = organ;
        part.isBone = bone;
        return part;
    }

    [Fact]
    public void JointTablesHoldThePluginsValues()
    {
        // The rows are the non-legacy values. Force and spring are compared to two decimals and
        // damper to four, so tiny float differences still pass.
        Load();
        var rows = new (JointType type, float force, float spring, float damper)[]
        {
            (JointType.Center, 2500f, 10000f, 0.27f), (JointType.HipJoint, 150f, 1000f, 0.17f),
            (JointType.LeftElbow, 750f, 14000f, 0.13f), (JointType.RightElbow, 750f, 14000f, 0.13f),
            (JointType.LeftWrist, 750f, 14000f, 0.12f), (JointType.RightWrist, 750f, 14000f, 0.12f),
            (JointType.LeftShoulder, 560f, 9800f, 0.17f), (JointType.RightShoulder, 560f, 9800f, 0.17f),
            (JointType.LeftScapula, 320f, 5600f, 0.11f), (JointType.RightScapula, 320f, 5600f, 0.11f),
            (JointType.UpperLeftLeg, 258.4f, 2380f, 0.1f), (JointType.UpperRightLeg, 258.4f, 2380f, 0.1f),
            (JointType.LowerLeftLeg, 190.4f, 2380f, 0.09f), (JointType.LowerRightLeg, 190.4f, 2380f, 0.09f),
            (JointType.LeftAnkle, 120f, 1400f, 0.04f), (JointType.RightAnkle, 120f, 1400f, 0.04f)
        };
        foreach (var (type, force, spring, damper) in rows)
        {
            Assert.Equal(force, PlayerJointHelpers.GetMaxForceForJointType(type, false), 2);
            Assert.Equal(spring, PlayerJointHelpers.GetMaxJointSpringForJointType(type, false), 2);
            Assert.Equal(damper, PlayerJointHelpers.GetDamperMultiplierForJointType(type, false), 4);

            // In legacy mode force is unbounded and spring falls back to the legacy table. The
            // damper has only three legacy values: 0.27 for Center, 0.05 for the ankles and 0.09
            // for every other joint.
            Assert.Equal(float.MaxValue, PlayerJointHelpers.GetMaxForceForJointType(type, true));
            Assert.Equal(PlayerJointHelpers.GetMaxJointSpringForJointTypeLegacy(type), PlayerJointHelpers.GetMaxJointSpringForJointType(type, true));
            float legacyDamper = type == JointType.Center ? 0.27f : type == JointType.LeftAnkle || type == JointType.RightAnkle ? 0.05f : 0.09f;
            Assert.Equal(legacyDamper, PlayerJointHelpers.GetDamperMultiplierForJointType(type, true));
        }
    }

    [Fact]
    public void CutBoneBreaksOnlyWhenFastEnoughAlongTheBlade()
    {
        Load();
        // All three parts are organ and bone. Only their motion differs: 3 on y, (2, 0, 1) with no
        // y part, or at rest.
        WeaponDamageableBodyPart along = Part("along", true, true, new Vector3(0, 3, 0));
        WeaponDamageableBodyPart across = Part("across", true, true, new Vector3(2, 0, 1));
        WeaponDamageableBodyPart stabbed = Part("stabbed", true, true, Vector3.zero);
        // This part has no rigidbody, so it tests a bone whose body has no velocity to measure.
        GameObject unbodied = GameContent.Child("unbodied", null, Vector3.zero);
        var loose = unbodied.AddComponent<WeaponDamageableBodyPart>();
        loose.isOrgan = loose.isBone = true;

        Cut(A, along.GetComponent<Collider>());
        Cut(A, across.GetComponent<Collider>());
        // The part moving on y breaks while the faster sideways one survives, so direction matters
        // and not only speed.
        Assert.True(along == null);
        Assert.False(across == null);

        // Moving the weapon instead of the part at 2.5 on z still breaks the resting part, so the
        // weapon's own motion also counts.
        A.weapon.GetComponent<Rigidbody>().linearVelocity = new Vector3(0, 0, 2.5f);
        Cut(A, stabbed.GetComponent<Collider>());
        Assert.True(stabbed == null);

        A.weapon.GetComponent<Rigidbody>().linearVelocity = new Vector3(0, 10, 0);
        Cut(A, unbodied.AddComponent<BoxCollider>());
        // Even with the weapon at 10 on y, the part without a rigidbody is not destroyed.
        Assert.False(loose == null);
    }

    [Fact]
    public void CutStartJoinsTheBladeToTheStruckBody()
    {
        Load();
        Blade blade = A.weapon.GetComponent<Blade>();
        WeaponDamageableBodyPart flesh = Part("thigh", false, false, Vector3.zero);
        flesh.gameObject.tag = "Flesh";
        // The same object is registered as both paintable and cuttable, so the expected
        // PenetratingObject can be built from these exact lists.
        flesh.bladePaintables.Add(flesh.gameObject);
        flesh.cuttableGameObjects.Add(flesh.gameObject);
        Cut(A, flesh.GetComponent<Collider>());

        Assert.True(blade.bladePenetrating);
        Assert.Equal("Flesh", blade.colliderTagName);
        PenetratingObject entry = Assert.Single(blade.penetratingObjects);
        Assert.Equal(new PenetratingObject(flesh.gameObject, flesh.bladePaintables, flesh.cuttableGameObjects), entry);
        // The private collisionEnterPos field must hold the blade's position at the moment the cut
        // starts.
        Assert.Equal(blade.transform.position, (Vector3)AccessTools.Field(typeof(Blade), "collisionEnterPos").GetValue(blade));

        ConfigurableJoint joint = Assert.Single(A.weapon.GetComponents<ConfigurableJoint>());
        Assert.Same(joint, blade.joint);
        Assert.Same(flesh.GetComponent<Rigidbody>(), joint.connectedBody);
        Assert.Equal(blade.dragPoint.localPosition, joint.anchor);
        Assert.True(joint.enableCollision);
        // Only rotation about x and linear motion on y and z are free. The other three motions are
        // locked.
        Assert.Equal(new[] { ConfigurableJointMotion.Free, ConfigurableJointMotion.Locked, ConfigurableJointMotion.Locked, ConfigurableJointMotion.Locked, ConfigurableJointMotion.Free, ConfigurableJointMotion.Free },
            new[] { joint.angularXMotion, joint.angularYMotion, joint.angularZMotion, joint.xMotion, joint.yMotion, joint.zMotion });
        // Angular and z drives damp at 1400 and the x and y drives at 1000. Every drive has zero
        // spring and unlimited force, so the joint drags without pulling back.
        Assert.Equal(new[] { 1400f, 1400f, 1400f, 1000f, 1000f },
            new[] { joint.angularXDrive, joint.angularYZDrive, joint.zDrive, joint.xDrive, joint.yDrive }.Select(d => d.positionDamper));
        Assert.All(new[] { joint.angularXDrive, joint.angularYZDrive, joint.zDrive, joint.xDrive, joint.yDrive }, d =>
        {
            Assert.Equal(0f, d.positionSpring);
            Assert.Equal(float.MaxValue, d.maximumForce);
        });

        WeaponDamageableBodyPart forearm = Part("forearm", false, false, Vector3.zero);
        Cut(A, forearm.GetComponent<Collider>());
        // A second cut reuses the existing joint and reconnects it to the new body instead of
        // adding another joint.
        Assert.Same(joint, Assert.Single(A.weapon.GetComponents<ConfigurableJoint>()));
        Assert.Same(forearm.GetComponent<Rigidbody>(), joint.connectedBody);

        // Once the connected body is destroyed, the next cut must still end with exactly one joint
        // attached to the new target.
        Object.Destroy(forearm.gameObject);
        WeaponDamageableBodyPart shin = Part("shin", false, false, Vector3.zero);
        Cut(A, shin.GetComponent<Collider>());
        Assert.Same(shin.GetComponent<Rigidbody>(), Assert.Single(A.weapon.GetComponents<ConfigurableJoint>()).connectedBody);
    }

    [Fact]
    public void CutStartHandlesParentsOrgansLocalLogicAndCuttables()
    {
        Load();
        WeaponDamageableBodyPart arm = Part("arm", false, false, Vector3.zero);
        var skin = GameContent.Child("skin", arm.transform, Vector3.zero).AddComponent<BoxCollider>();
        // Striking a child collider resolves to the body part on its parent, and the joint goes to
        // the parent's rigidbody.
        Cut(A, skin);
        Assert.Same(arm.gameObject, Assert.Single(A.weapon.GetComponent<Blade>().penetratingObjects).gameObject);
        Assert.Same(arm.GetComponent<Rigidbody>(), A.weapon.GetComponent<Blade>().joint.connectedBody);

        WeaponDamageableBodyPart liver = Part("liver", true, false, Vector3.zero);
        Cut(A, liver.GetComponent<Collider>());
        // An organ that is not a bone is destroyed even when the part has no velocity.
        Assert.True(liver == null);

        Blade local = B.weapon.GetComponent<Blade>();
        // With disableLocalLogic set on B's blade, neither the organ nor the fast-moving bone is
        // destroyed.
        local.disableLocalLogic = true;
        WeaponDamageableBodyPart heart = Part("heart", true, false, Vector3.zero);
        WeaponDamageableBodyPart rib = Part("rib", true, true, new Vector3(0, 5, 0));
        Cut(B, heart.GetComponent<Collider>());
        Cut(B, rib.GetComponent<Collider>());
        Assert.False(heart == null);
        Assert.False(rib == null);

        local.disableLocalLogic = false;
        GameObject rope = GameContent.Child("rope", null, Vector3.zero);
        // A CuttableObject without a body part is recorded with null paintable and cuttable lists,
        // and no joint is made for it.
        rope.AddComponent<CuttableObject>();
        Cut(B, rope.AddComponent<BoxCollider>());
        Assert.Equal(new PenetratingObject(rope, null, null), Assert.Single(local.penetratingObjects));
        Assert.Empty(B.weapon.GetComponents<ConfigurableJoint>());
    }

    private static Rigidbody Target()
    {
        return GameContent.Body("target", null, new Vector3(0, 1, 0.2f), 1f, size);
    }

    private static BluntDamageDealer Dealer(BluntDamageType type, Vector3 velocity)
    {
        // A two-kilogram fist placed just below the target, so hits have a known mass and speed.
        Rigidbody fist = GameContent.Body("fist", null, new Vector3(0, 1, 0), 2f, size);
        fist.linearVelocity = velocity;
        var dealer = fist.gameObject.AddComponent<BluntDamageDealer>();
        dealer.bluntDamageType = type;
        return dealer;
    }

    private static void Hit(BluntDamageDealer dealer, Rigidbody target)
    {
        // Delivers a collision against the target's collider directly to the dealer, again without
        // a physics step.
        dealer.gameObject.SendMessage("OnCollisionEnter", new Collision(target.GetComponent<Collider>(), Vector3.zero, new Vector3(0, 1, 0.1f)));
    }

    [Fact]
    public void BodyPartHitDealsMoreAndKnocksBackLess()
    {
        Load();
        BluntDamageDealer dealer = Dealer(BluntDamageType.BodyPart, new Vector3(0, 0, 3));
        Rigidbody target = Target();
        Hit(dealer, target);

        // The pass-through test gives 9 as the size of this 2 kg, 3 m/s dealer's result. 11.88 is
        // 9 × 1.32, and the target ends at 1.2 on z.
        Assert.Equal(11.88f, dealer.lastHitStrength, 3);
        Assert.Equal(1.2f, target.linearVelocity.z, 4);
    }

    [Fact]
    public void LegAndOtherHitsScaleByTheirFactorsAndKnockbackIsCapped()
    {
        Load();
        // By the same arithmetic, legs give 9 × 0.99 = 8.91 and maces 9 × 0.33 = 2.97.
        foreach (var (type, strength) in new[] { (BluntDamageType.BodyPartLeg, 8.91f), (BluntDamageType.Mace, 2.97f) })
        {
            BluntDamageDealer dealer = Dealer(type, new Vector3(0, 0, 3));
            Hit(dealer, Target());
            Assert.Equal(strength, dealer.lastHitStrength, 3);
        }

        Rigidbody target = Target();
        // At ten times the speed, the target's velocity stops at 10 on z.
        Hit(Dealer(BluntDamageType.Mace, new Vector3(0, 0, 30)), target);
        Assert.Equal(10f, target.linearVelocity.z, 4);
    }

    [Fact]
    public void NoDealerAndNanZeroOrNegativeResultsPassThrough()
    {
        Load();
        // Harmony's "Type:Method" string form finds the helper by name, and the test calls it by
        // reflection.
        var calculate = AccessTools.Method("BluntDamageHelpers:CalculateKineticEnergyMultiplier");
        BluntDamageDealer nan = Dealer(BluntDamageType.BodyPart, new Vector3(0, 0, 3));
        nan.GetComponent<Rigidbody>().mass = float.NaN;
        var cases = new (BluntDamageDealer dealer, float result)[]
        {
            (null, 1f), (Dealer(BluntDamageType.BodyPart, Vector3.zero), 0f),
            (Dealer(BluntDamageType.BodyPart, new Vector3(0, 0, -3)), -9f), (nan, float.NaN)
        };
        foreach (var (dealer, result) in cases)
        {
            object[] args = { dealer, Vector3.zero, new Vector3(0, 0, 5) };
            Assert.Equal(result, (float)calculate.Invoke(null, args));
            // The call must leave the third argument at (0, 0, 5).
            Assert.Equal(new Vector3(0, 0, 5), args[2]);
        }
    }
}
