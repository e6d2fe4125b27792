// Stand-in for the game's content: the fighters, weapons, armour and floor of a gameplay scene,
// built as the game's own are, for the example and the tests alike.
using System.Linq;
using POpts;
using UnityEngine;

public class Fighter
{
    public PlayerHealth health;
    public Rigidbody hip;
    public Rigidbody[] knees;
    public Hand[] hands;
    public Equipment weapon;
}

public class GameplayScene
{
    public Fighter[] fighters;
    public Rigidbody armour;
    public Collider floor;
}

public static class GameContent
{
    /// <summary>
    /// Two fighters facing each other with their weapons, a loose cuirass and the floor.
    /// </summary>
    public static GameplayScene LayGameplayScene(string floorMaterialName)
    {
        return new GameplayScene
        {
            floor = SpawnFloor(floorMaterialName),
            armour = SpawnArmour("Cuirass(Clone)", 5f, new Vector3(0, 0.3f, 2)),
            fighters = new[]
            {
                SpawnFighter<Weapon>("Fighter A", new Vector3(-1, 0, 0)),
                SpawnFighter<Equipment>("Fighter B", new Vector3(1, 0, 0))
            }
        };
    }

    /// <summary>
    /// The rig: hip / Spine1 / spine2 / scapula / shoulder / elbow / wrist / hand on each side, so
    /// a hand's seventh ancestor is the hip, and the knees below the hip, each with a FootBallMesh.
    /// The hip holds four joints with their strengths: [0] HIP, [1] the spine, [2] and [3] the
    /// legs. The weapon, held in the right hand, is a body of its own under the fighter.
    /// </summary>
    public static Fighter SpawnFighter<T>(string name, Vector3 position) where T : Equipment
    {
        GameObject root = Child(name, null, position);
        var health = root.AddComponent<PlayerHealth>();
        GameObject rig = Child("Animator", root.transform, Vector3.zero);
        health.playerAnimator = rig.AddComponent<PlayerAnimator>();

        var limb = new Vector3(0.1f, 0.1f, 0.1f);
        Rigidbody hip = Body("hip", rig.transform, new Vector3(0, 1, 0), 5f, new Vector3(0.3f, 0.2f, 0.2f));
        hip.gameObject.AddComponent<WeaponDamageableBodyPart>();
        Rigidbody spine1 = Body("Spine1", hip.transform, new Vector3(0, 0.15f, 0), 5f, limb);
        Rigidbody spine2 = Body("spine2", spine1.transform, new Vector3(0, 0.15f, 0), 5f, limb);
        Rigidbody[] knees = { Knee("KNEE_L", hip, -0.1f), Knee("KNEE_R", hip, 0.1f) };
        Connect(hip, "HIP", Body("hip_joint", hip.transform, new Vector3(0, -0.1f, 0), 5f, limb));
        Connect(hip, "SPINE", spine1);
        Connect(hip, "LEFT_LEG", knees[0]);
        Connect(hip, "RIGHT_LEG", knees[1]);
        Hand[] hands = { Arm("R", spine2, 1), Arm("L", spine2, -1) };
        health.playerAnimator.FighterJoints = rig.GetComponentsInChildren<JointStrength>()
            .Select(j => new FighterJoint { jointStrength = j }).ToList();

        Rigidbody weaponBody = Body("Sword", root.transform, new Vector3(0.5f, 1.5f, 0), 1f, new Vector3(0.05f, 0.8f, 0.05f));
        weaponBody.gameObject.layer = LayerMask.NameToLayer("Weapons");
        var weapon = weaponBody.gameObject.AddComponent<T>();
        weapon.bluntDamageDealer = weaponBody.gameObject.AddComponent<BluntDamageDealer>();
        weapon.grabbingHands.Add(hands[0]);
        var blade = weaponBody.gameObject.AddComponent<Blade>();
        blade.weaponRigidbody = weaponBody;
        var trigger = Child("BladeTrigger", weaponBody.transform, new Vector3(0, 0.2f, 0)).AddComponent<BoxCollider>();
        trigger.size = new Vector3(0.02f, 0.6f, 0.05f);
        trigger.isTrigger = true;
        blade.bladeTriggerCollider = trigger;
        blade.dragPoint = Child("DragPoint", weaponBody.transform, new Vector3(0, 0.3f, 0)).transform;

        return new Fighter { health = health, hip = hip, knees = knees, hands = hands, weapon = weapon };
    }

    public static Rigidbody SpawnArmour(string name, float mass, Vector3 position)
    {
        Rigidbody armour = Body(name, null, position, mass, new Vector3(0.4f, 0.5f, 0.3f));
        armour.gameObject.AddComponent<Armour>();
        return armour;
    }

    public static Collider SpawnFloor(string materialName)
    {
        var floor = Child("Floor", null, new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>();
        floor.size = new Vector3(20, 1, 20);
        floor.sharedMaterial = new PhysicsMaterial(materialName);
        return floor;
    }

    /// <summary>
    /// A rigidbody with one box collider centred on it.
    /// </summary>
    public static Rigidbody Body(string name, Transform parent, Vector3 localPosition, float mass, Vector3 size)
    {
        GameObject obj = Child(name, parent, localPosition);
        obj.AddComponent<BoxCollider>().size = size;
        var body = obj.AddComponent<Rigidbody>();
        body.mass = mass;
        return body;
    }

    public static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        var obj = new GameObject(name);
        obj.transform.parent = parent;
        obj.transform.localPosition = localPosition;
        return obj;
    }

    private static Rigidbody Knee(string name, Rigidbody hip, float side)
    {
        Rigidbody knee = Body(name, hip.transform, new Vector3(side, -0.5f, 0), 5f, new Vector3(0.1f, 0.4f, 0.1f));
        knee.gameObject.AddComponent<JointStrength>().jointName = name;
        Child("FootBallMesh", knee.transform, new Vector3(0, -0.4f, 0)).AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
        return knee;
    }

    private static void Connect(Rigidbody hip, string jointName, Rigidbody body)
    {
        var joint = hip.gameObject.AddComponent<ConfigurableJoint>();
        joint.connectedBody = body;
        joint.angularXDrive = joint.angularYZDrive = new JointDrive { positionSpring = 3000f, positionDamper = 150f, maximumForce = float.MaxValue };
        var strength = hip.gameObject.AddComponent<JointStrength>();
        strength.jointName = jointName;
        strength.joint = joint;
    }

    private static Hand Arm(string side, Rigidbody spine2, float x)
    {
        Rigidbody scapula = Segment("scapula_" + side, spine2, new Vector3(0.1f * x, 0.1f, 0));
        Rigidbody shoulder = Segment("shoulder_" + side, scapula, new Vector3(0.1f * x, 0, 0));
        Rigidbody elbow = Segment("elbow_" + side, shoulder, new Vector3(0.15f * x, 0, 0));
        Rigidbody wrist = Segment("wrist_" + side, elbow, new Vector3(0.15f * x, 0.1f, 0));
        return Child("hand_" + side, wrist.transform, Vector3.zero).AddComponent<Hand>();
    }

    private static Rigidbody Segment(string name, Rigidbody parent, Vector3 localPosition)
    {
        Rigidbody segment = Body(name, parent.transform, localPosition, 2f, new Vector3(0.1f, 0.1f, 0.1f));
        segment.gameObject.AddComponent<JointStrength>().jointName = name;
        return segment;
    }
}
