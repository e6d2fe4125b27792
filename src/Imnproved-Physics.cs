/*
 * Retunes the physics of the loaded game objects: it sets masses by body-part and armour name,
 * adds a foot body under each knee, gives every rigidbody drag and spin limits sized from its
 * colliders, sets joint projection, changes floor and weapon bounce, and can put a clash component
 * on weapons. Awake binds the two config switches, applies them, and starts timed scans that wait
 * for the objects to exist. Each gameplay scene load runs the scans again and, when the hip-unlock
 * plugin is loaded, rebuilds the per-player hip list. The HipUnlocks coroutine then polls that
 * list, and per-player ground checkers tell it whether each fighter is airborne. The F8 menu edits
 * the two switches, which take effect only when saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using BepInEx.Configuration;

[BepInPlugin("com.yourname.ImprovedPhysics2", "Imnproved Physics 2", "1.1.7")]
[DisallowMultipleComponent]
public class ImprovedPhysics : BaseUnityPlugin
{
    /// <summary>
    /// Assigned only at the end of Awake, so it stays null while Awake is still running.
    /// </summary>
    public static ImprovedPhysics Instance { get; private set; }
    private bool showMenu = false;
    /// <summary>
    /// Set once in Awake; true only when a plugin with the hip-unlock GUID was loaded by the
    /// chainloader.
    /// </summary>
    private bool isHipUnlock;
    /// <summary>
    /// Filled by DelayedSetup and read by HipUnlocks, which also drops entries whose hip object has
    /// been destroyed.
    /// </summary>
    private List<HipData> AnimatorHips = new List<HipData>();

    //Configuration Settings
    private ConfigEntry<bool> configUseRealisticHipUnlocker;
    private ConfigEntry<bool> configUseWeaponClash;

    //actual variables
    public bool UseRealisticHipUnlocker;
    public bool UseWeaponClashScript;

    private InputAction toggleMenuAction;

    /// <summary>
    /// Config must be bound before LoadConfig reads it, and the scans are started here so objects
    /// present at startup are covered before any scene event fires.
    /// </summary>
    private void Awake()
    {
        Chainloader.ManagerObject.hideFlags = HideFlags.HideAndDontSave;
        Harmony harmony = new Harmony("com.example.ImprovedPhysics2");
        harmony.PatchAll();
        Logger.LogInfo("AWAKE: Hooking into SceneManager.sceneLoaded");
        isHipUnlock = Chainloader.PluginInfos.ContainsKey("com.example.hipunlocker");
        Logger.LogInfo($"hipUnlock:{isHipUnlock}");

        configUseRealisticHipUnlocker = Config.Bind(
            "General",
            "UseRealisticHipUnlocker",
            true,
            new ConfigDescription("If true, the realistic hip unlocker behaviour will be applied when hipunlock plugin is present.")
        );

        configUseWeaponClash = Config.Bind(
            "General",
            "UseWeaponClash",
            true,
            new ConfigDescription("If true, the stagger occars when weapon and weapon collided.")
        );
        // Runs before sceneLoaded is hooked, so with the hip plugin present HipUnlocks may start
        // with an empty list until DelayedSetup fills it.
        LoadConfig();

        SceneManager.sceneLoaded += OnSceneLoaded;
        // Both scans start on timers, so they search the objects that exist about two seconds and
        // one second after startup.
        StartCoroutine(SetPrefabPhysics());
        StartCoroutine(FloorColliderSetting());

        toggleMenuAction = new InputAction(
           name: "ToggleMenu",
           type: InputActionType.Button,
           binding: "<Keyboard>/f8");

        // Each F8 press flips the menu flag that OnGUI checks every frame.
        toggleMenuAction.performed += ctx => showMenu = !showMenu;
        toggleMenuAction.Enable();
        Instance = this;
    }

    private void OnDestroy()
    {
        if (toggleMenuAction != null)
        {
            toggleMenuAction.Disable();
            toggleMenuAction.performed -= ctx => showMenu = !showMenu;

            toggleMenuAction.Dispose();
            toggleMenuAction = null;
        }
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if (hipUnlockCoroutine != null)
        {
            StopCoroutine(hipUnlockCoroutine);
            hipUnlockCoroutine = null;
        }
    }
    private void OnEnable()
    {
    }
    private void OnDisable()
    {
    }
    /// <summary>
    /// Copies the stored values into the public fields and applies them at once, so startup behaves
    /// the same as pressing Apply in the menu.
    /// </summary>
    private void LoadConfig()
    {
        UseRealisticHipUnlocker = configUseRealisticHipUnlocker.Value;
        UseWeaponClashScript = configUseWeaponClash.Value;

        ApplyHipUnlockSetting();
        EnableOrDisableWeaponClashScript(UseWeaponClashScript);
    }

    /// <summary>
    /// Writes the menu values back to the config file and then applies them again; this is the only
    /// path by which menu changes take effect.
    /// </summary>
    private void SaveConfig()
    {
        configUseRealisticHipUnlocker.Value = UseRealisticHipUnlocker;
        configUseWeaponClash.Value = UseWeaponClashScript;
        Config.Save();


        Logger.LogInfo($"Config saved: UseRealisticHipUnlocker = {UseRealisticHipUnlocker}");

        ApplyHipUnlockSetting();
        EnableOrDisableWeaponClashScript(UseWeaponClashScript);
    }

    /// <summary>
    /// Keeps at most one HipUnlocks coroutine: it starts one only when none is stored and stops the
    /// stored one when the feature is off or the dependency is absent.
    /// </summary>
    private void ApplyHipUnlockSetting()
    {
        if (!isHipUnlock)
        {
            // dependency missing, ensure coroutine is not running
            if (hipUnlockCoroutine != null)
            {
                StopCoroutine(hipUnlockCoroutine);
                hipUnlockCoroutine = null;
            }
            return;
        }

        if (UseRealisticHipUnlocker)
        {
            if (hipUnlockCoroutine == null)
                hipUnlockCoroutine = StartCoroutine(HipUnlocks());
        }
        else
        {
            if (hipUnlockCoroutine != null)
            {
                StopCoroutine(hipUnlockCoroutine);
                hipUnlockCoroutine = null;
                // The stopped poller can no longer restore a softened hip, so its saved drives are
                // put back here.
                foreach (var hipData in AnimatorHips.Where(h => h.wasTilted && h.hip != null && h.hip.GetComponentInParent<PlayerHealth>() != null))
                {
                    var joint = hipData.hip.GetComponentInParent<PlayerHealth>().playerAnimator.FighterJoints.First(f => f != null && f.jointStrength != null && f.jointStrength.jointName == "HIP").jointStrength.joint;
                    var drive = joint.angularXDrive;
                    drive.positionDamper = hipData.defaultDamper;
                    drive.positionSpring = hipData.defaultSpring;
                    joint.angularXDrive = drive;
                    joint.angularYZDrive = drive;
                    hipData.wasTilted = false;
                }
            }
        }

    }

    /// <summary>
    /// Turning the feature off destroys every WeaponClashScript that Resources can find. Turning it
    /// on adds one to each rigidbody on the Weapons layer that carries Equipment or Weapon.
    /// </summary>
    private void EnableOrDisableWeaponClashScript(bool enableWeaponClashScript)
    {
        if (!enableWeaponClashScript)
        {
            var allWeaponClashScripts = Resources.FindObjectsOfTypeAll<WeaponClashScript>();
            Debug.Log($"clashScripts{allWeaponClashScripts}");

            foreach (var clashScript in allWeaponClashScripts)
            {
                Debug.Log($"WeaponClashScript from {clashScript.gameObject.name}");
                Debug.Log($"Setting {enableWeaponClashScript} WeaponClashScript from {clashScript.gameObject.name}");
                Destroy(clashScript);
            }
        }
        else
        {
            
            Rigidbody[] rigidbodies = Resources.FindObjectsOfTypeAll<Rigidbody>();

            foreach (var rb in rigidbodies)
            {
                if (rb.gameObject.layer == LayerMask.NameToLayer("Weapons"))
                {
                    if ((rb.GetComponent<Equipment>() != null || rb.GetComponent<Weapon>() != null) && rb.GetComponent<WeaponClashScript>() == null)
                    {
                        rb.gameObject.AddComponent<WeaponClashScript>();
                    }
                }
            }

        }
    }

    /// <summary>
    /// Chooses per scene what setup runs again, since scene objects are replaced on load.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Logger.LogInfo("SCENE LOADED: " + scene.name);
        Logger.LogInfo($"[FeelThePunch] OnSceneLoaded: {scene.name}, mode={mode}, time={Time.realtimeSinceStartup}");
        // A case-sensitive substring match: a scene named for example "MainMenu" contains "Menu"
        // and skips all setup.
        string[] scenesToSkip = { "Menu", "Setting", "Preview", "Lobby", "List", "Select", "Option" };
        if (scenesToSkip.Any(scene.name.Contains))
        {
             Debug.Log($"dont apply sceneLoaded functions; {scene.name}");
        }
        else
        {
            // Prefab physics runs again only for scene names containing "Editor"; the floor and
            // hip setup run for every non-filtered scene.
            if (scene.name.Contains("Editor"))
            {
                StartCoroutine(SetPrefabPhysics());
            }
            if (isHipUnlock)
            {
                StartCoroutine(DelayedSetup());
            }
            StartCoroutine(FloorColliderSetting());
        }

    }

    /// <summary>
    /// Polls every 0.05 s. For each tracked hip, it softens the HIP joint drives while the body is
    /// tilted and airborne and restores them once it is upright or grounded.
    /// </summary>
    public IEnumerator HipUnlocks()
    {
        while (true)
        {
            // Walks the list backwards so RemoveAt does not skip the next entry.
            for (int i = AnimatorHips.Count - 1; i >= 0; i--)
            {
                var hipData = AnimatorHips[i];

                if (hipData.hip == null)
                {
                    AnimatorHips.RemoveAt(i);
                    continue;
                }

                // Hips no longer under a PlayerHealth are kept in the list but skipped.
                if (hipData.hip.GetComponentInParent<PlayerHealth>() == null) continue;

                // Tilt is the angle between the hip's up axis and world up: 0 when upright and 90
                // when lying flat.
                float angle = Vector3.Angle(hipData.hip.transform.up, Vector3.up);

                var fighterJoints = hipData.hip.GetComponentInParent<PlayerHealth>().playerAnimator.FighterJoints;
                foreach (var fighterJoint in fighterJoints)
                {
                    if (fighterJoint == null || fighterJoint.jointStrength == null)
                    {
                        continue;
                    }
                    if (fighterJoint.jointStrength.jointName != "HIP") //just search for the hip
                    {
                        continue;
                    }
                    if (fighterJoint.jointStrength.joint == null)
                    {
                        continue;
                    }

                    var drive = fighterJoint.jointStrength.joint.angularXDrive;

                    // Both conditions are needed. A hip tilted 30 degrees while standing keeps its
                    // drives, and only the same tilt with no grounded foot (after coyote time)
                    // loosens it.
                    if (angle > 20 && !hipData.Grounder.IsGrounded)
                    {
                        // wasTilted makes each change happen once per transition rather than on
                        // every poll. The new drive is written to both the X and the YZ drives.
                        if (!hipData.wasTilted)
                        {
                            drive.positionDamper = 1;
                            drive.positionSpring = 1;
                            fighterJoint.jointStrength.joint.angularXDrive = drive;
                            fighterJoint.jointStrength.joint.angularYZDrive = drive;
                            hipData.wasTilted = true;
                        }
                    }
                    else
                    {
                        // The defaults were read from angularXDrive alone in DelayedSetup, and
                        // they are also restored to the YZ drive.
                        if (hipData.wasTilted)
                        {
                            drive.positionDamper = hipData.defaultDamper;
                            drive.positionSpring = hipData.defaultSpring;
                            fighterJoint.jointStrength.joint.angularXDrive = drive;
                            fighterJoint.jointStrength.joint.angularYZDrive = drive;
                            hipData.wasTilted = false;
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Waits two seconds so the game can create its objects. It then scans every loaded rigidbody,
    /// including prefab assets that are not in a scene.
    /// </summary>
    private IEnumerator SetPrefabPhysics()
    {
        yield return new WaitForSeconds(2f);
        Logger.LogInfo("setting physics of HideAndDontSave");
        var rigidbodies = Resources.FindObjectsOfTypeAll<Rigidbody>();


        // --- Weapon PhysicMaterial ---
        PhysicsMaterial mat = new PhysicsMaterial("WeaponBouncy");
        // With Minimum combine the lower bounciness of the two contacts wins: a weapon hitting the
        // 0.1 floor set below bounces at 0.1, not 0.8.
        mat.bounciness = 0.8f; //how high an object will bounce after hitting a surface
        mat.bounceCombine = PhysicsMaterialCombine.Minimum;
        mat.staticFriction = 0.9f; //slipperness while standing still
        mat.dynamicFriction = 0.9f; //slipperness while moving
        // With Average combine, weapon friction 0.9 against a surface of 0.5 gives 0.7.
        mat.frictionCombine = PhysicsMaterialCombine.Average;

        foreach (var rb in rigidbodies)
        {
            // Mass is set before the armour step below, because ArmourMass adds to the mass
            // instead of replacing it.
            ApplyRealWeights(rb);

            //this attaches a monobehaviour to all the rigidbodies in the scene, youre welcome modders
            var colliders = rb.GetComponentsInChildren<Collider>();
            // Drag and angular limits are computed later, in that component's Start, from whatever
            // mass the body has by then.
            if (rb.GetComponent<RigidbodyAutoConfig>() == null)
                rb.gameObject.AddComponent<RigidbodyAutoConfig>();

            if (rb.gameObject.layer == LayerMask.NameToLayer("Weapons"))
            {
                foreach (var col in colliders)
                {
                    col.material = mat;
                }
            }
            // A case-sensitive check, unlike the lowercase match in ApplyRealWeights: "KNEE_L"
            // gets a foot here, but "knee_l" is only reweighted.
            if (rb != null && rb.name.Contains("KNEE"))
            {
                AddFootMass(rb);
            }
        }
        // Runs again after the scan, so the clash setting also applies to weapons found at this
        // point.
        EnableOrDisableWeaponClashScript(UseWeaponClashScript);

        var armours = Resources.FindObjectsOfTypeAll<Armour>();
        foreach(var armour in armours)
        {
            // Added only to root armour objects that have a collider somewhere below them, and
            // never twice to the same object.
            if (armour.GetComponent<ArmourMass>() == null && !(armour.transform.parent) && armour.GetComponentInChildren<Collider>() != null)
                armour.gameObject.AddComponent<ArmourMass>();
        }

        // --- Change Joint Properties to make them not break when colliding a weapon or body to each other ---
        var Joints = Resources.FindObjectsOfTypeAll<ConfigurableJoint>();
        // Projection pulls a joint back into place once it drifts more than 5 degrees or 0.02
        // units, so bodies hit hard do not stay stretched apart.
        foreach (var joint in Joints)
        {
            joint.projectionMode = JointProjectionMode.PositionAndRotation;
            joint.projectionAngle = 5.0f;
            joint.projectionDistance = 0.02f;
        }
        Debug.Log("Improved Physics!");
    }
    /// <summary>
    /// The checks are not exclusive and run in order, so the last match wins: a name containing
    /// both "shoulder" and "elbow" ends at 1.4, and "hip" and "spine" must match exactly.
    /// </summary>
    private void ApplyRealWeights(Rigidbody rb)
    {
        if (rb.gameObject.name.ToLower() == "hip")
        {
            rb.mass = 11f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        if (rb.gameObject.name.ToLower() == "spine1")
        {
            rb.mass = 12f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        if (rb.gameObject.name.ToLower() == "spine2")
        {
            rb.mass = 13f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        if (rb.gameObject.name.ToLower().Contains("scapula"))
        {
            rb.mass = 0.7f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        if (rb.gameObject.name.ToLower().Contains("shoulder"))
        {
            rb.mass = 1.8f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        if (rb.gameObject.name.ToLower().Contains("elbow"))
        {
            rb.mass = 1.4f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        if (rb.gameObject.name.ToLower().Contains("wrist"))
        {
            rb.mass = 0.5f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        // "hip_joint" fails the exact "hip" test above, so it gets only this 8.
        if (rb.gameObject.name.ToLower().Contains("hip_joint"))
        {
            rb.mass = 8f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        if (rb.gameObject.name.ToLower().Contains("knee"))
        {
            rb.mass = 3.6f;
            Debug.Log($"{rb.gameObject.name} detected, new weight assigned");
        }
        
    }
    /// <summary>
    /// Makes the FootBallMesh child under a knee a 1 kg rigidbody and joins it to the knee with a
    /// FixedJoint, so the extra mass moves with the leg. It returns early with a warning when there
    /// is no such child.
    /// </summary>
    private void AddFootMass(Rigidbody kneeRb)
    {
        Transform footMesh = kneeRb.transform.Find("FootBallMesh");
        if (footMesh == null)
        {
            Debug.LogWarning("FootBallMesh not found as child of " + kneeRb.name);
            return;
        }

        GameObject footObj = footMesh.gameObject;

        Rigidbody footRb = footObj.GetComponent<Rigidbody>();
        if (footRb == null)
        {
            footRb = footObj.AddComponent<Rigidbody>();
        }
        footRb.mass = 1f;
        footRb.interpolation = RigidbodyInterpolation.Interpolate;
        // Interpolation and continuous dynamic detection stop the small, fast foot from jittering
        // or passing through the floor.
        footRb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        if (footRb.GetComponent<RigidbodyAutoConfig>() == null)
            footRb.gameObject.AddComponent<RigidbodyAutoConfig>();

        // The joint is added to the knee once and connected to the foot, so the knee owns the link.
        FixedJoint fj = kneeRb.GetComponent<FixedJoint>();
        if (fj == null)
            fj = kneeRb.gameObject.AddComponent<FixedJoint>();
        fj.connectedBody = footRb;

        Debug.Log("FootBallMesh attached to " + kneeRb.name + " with FixedJoint.");
    }

    /// <summary>
    /// Waits one second, then edits the shared floor material in place, so every collider that uses
    /// it is affected at once.
    /// </summary>
    private IEnumerator FloorColliderSetting()
    {
        yield return new WaitForSeconds(1f);
        PhysicsMaterial[] mats = Resources.FindObjectsOfTypeAll<PhysicsMaterial>();
        Debug.Log($"Found {mats.Length} PhysicMaterials:");

        foreach (PhysicsMaterial mat in mats)
        {
            // The name must match exactly; copies with other names are left as they are.
            if (mat.name == "Floor_GladioMori")
            {
                mat.bounciness = 0.1f;
                mat.bounceCombine = PhysicsMaterialCombine.Minimum;
                mat.frictionCombine = PhysicsMaterialCombine.Average;
                Debug.Log($"- {mat.name} | StaticFriction={mat.staticFriction} | DynamicFriction={mat.dynamicFriction} | Bounciness={mat.bounciness}");
            }
        }
    }

    /// <summary>
    /// On Start, sets linear and angular damping and the spin-speed cap from the body's colliders.
    /// Large, spread-out, light bodies get more drag and a lower cap than small, dense ones.
    /// </summary>
    public class RigidbodyAutoConfig : MonoBehaviour
    {
        // Tweak these to match your world scale
        [Header("Normalization / tuning (tweak these)")]
        [SerializeField] private float sizeScale = 10.0f; // divide mass-normalized bbox size by this
        [SerializeField] private float distScale = 2.0f; // divide max corner distance by this
        [SerializeField] private float dragMultiplier = 0.5f; // combined penalty -> drag
        [SerializeField] private float baseDrag = 0.05f;
        [SerializeField] private float minDrag = 0f;
        [SerializeField] private float maxDrag = 1f;

        [Header("Angular velocity limits")]
        [SerializeField] private float minAngularVelocity = 6.0f;
        [SerializeField] private float maxAngularVelocity = 20.0f;

        /// <summary>
        /// Runs once per object when it first becomes active, so later changes to mass or colliders
        /// do not retune it.
        /// </summary>
        private void Start()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb == null) return;

            // gather colliders on this GameObject and children (triggers are skipped below)
            Collider[] cols = GetComponentsInChildren<Collider>();
            if (cols == null || cols.Length == 0)
            {
                // With no colliders the body gets the base drag 0.05 and the full 20 cap.
                ApplyDefaults(rb, 0f);
                return;
            }

            // totals
            float totalAvgSize = 0f;         // sum of (xy + yz + xz) / 3 for each collider
            Vector3 com = rb.worldCenterOfMass;
            float maxCornerDistFromCOM = 0f; // largest distance from COM to any corner
            // The 0.01 floor keeps a zero or negative mass from dividing by zero or flipping the
            // sign.
            float safeMass = Mathf.Max(rb.mass, 0.01f);

            foreach (var c in cols)
            {
                if (c == null) continue;
                if (c.isTrigger) continue;
                // only count colliders that belong to this rigidbody (allow children)
                if (c.attachedRigidbody != rb) continue;

                // World-space bounds, so rotation and scale change the result.
                Bounds b = c.bounds;
                // The mean of the three face areas of the bounding box; for 0.2 x 0.4 x 0.2 it is
                // (0.08 + 0.08 + 0.04) / 3 ≈ 0.067.
                float avgSize = (b.size.x * b.size.y + b.size.y * b.size.z + b.size.x * b.size.z) / 3f;
                totalAvgSize += avgSize;

                // build the 8 corners of the bounds
                Vector3[] corners = new Vector3[8];
                corners[0] = b.min;
                corners[1] = new Vector3(b.min.x, b.min.y, b.max.z);
                corners[2] = new Vector3(b.min.x, b.max.y, b.min.z);
                corners[3] = new Vector3(b.max.x, b.min.y, b.min.z);
                corners[4] = new Vector3(b.max.x, b.max.y, b.min.z);
                corners[5] = new Vector3(b.min.x, b.max.y, b.max.z);
                corners[6] = new Vector3(b.max.x, b.min.y, b.max.z);
                corners[7] = b.max;

                // Keeps the farthest bounding-box corner from the centre of mass across all
                // counted colliders.
                for (int i = 0; i < corners.Length; i++)
                {
                    float d = Vector3.Distance(com, corners[i]);
                    if (d > maxCornerDistFromCOM) maxCornerDistFromCOM = d;
                }
            }

            // size relative to mass
            float avgSizeAcrossColliders = totalAvgSize / safeMass;

            // normalize to 0..1 (capped)
            float normalizedSize = Mathf.Clamp01(avgSizeAcrossColliders / Mathf.Max(sizeScale, 0.0001f));
            // Worked through for that 0.2 x 0.4 x 0.2 box at 2 kg, centred on its centre of mass:
            // size 0.067/2/10 ≈ 0.003, distance 0.245/2 ≈ 0.12, combined ≈ 0.083, drag ≈ 0.091,
            // spin cap = Lerp(20, 6, 0.124) ≈ 18.3.
            float normalizedDist = Mathf.Clamp01(maxCornerDistFromCOM / Mathf.Max(distScale, 0.0001f));

            // combine (weight distance a bit more than size)
            float combined = (normalizedSize + normalizedDist + normalizedDist) / 3f; // distance counted 2x

            // derive drag
            float drag = baseDrag + combined * dragMultiplier;
            // Drag is clamped to 0..1. Because combined is at most 1, the raw drag never exceeds
            // 0.55.
            rb.linearDamping = Mathf.Clamp(drag, minDrag, maxDrag);
            rb.angularDamping = Mathf.Clamp(drag, minDrag, maxDrag);

            // adjust maxAngularVelocity depending on combined value
            rb.maxAngularVelocity = Mathf.Lerp(maxAngularVelocity, minAngularVelocity, combined * 1.5f);
        }

        /// <summary>
        /// Uses only the base values; the penalty argument is not read.
        /// </summary>
        private void ApplyDefaults(Rigidbody rb, float combinedPenalty)
        {
            rb.linearDamping = baseDrag;
            rb.angularDamping = baseDrag;
            rb.maxAngularVelocity = maxAngularVelocity;
        }
    }



    /// <summary>
    /// Adds a fixed weight, chosen by the object's name, to the nearest Rigidbody on this object or
    /// its ancestors. Names not in the table add nothing.
    /// </summary>
    private class ArmourMass : MonoBehaviour
    {
        //dictionary to add weight by armours
        Dictionary<string, float> armourWeights = new Dictionary<string, float>
        {
            { "NasalSpangenhelm", 1.5f },
            { "KettleHelmet", 1.7f },
            { "RomanHelmet", 1.9f },
            { "GreatHelmet", 2.5f },
            { "Cuirass", 2.2f },
            { "Plackart", 1.5f },
            { "Faulds", 1.2f },
            { "Rerebrace", 0.9f },
            { "Vambrace", 0.8f },
            { "Cuisses", 1.0f },
            { "Greaves", 1.1f },
        };

        [Header("armourMass")]
        public float armourMass;
        /// <summary>
        /// The addition happens each time this component wakes, including on instantiated copies,
        /// and each time adds to whatever mass the body has at that moment.
        /// </summary>
        private void Awake()
        {
            Rigidbody parentRb = GetComponentInParent<Rigidbody>();
            if (parentRb != null)
            {
                Debug.Log(name + "---");
                // Strips the "(Clone)" suffix, so "Cuirass(Clone)" looks up "Cuirass" and adds
                // 2.2.
                string cleanName = name.Replace("(Clone)", "").Trim();
                if (armourWeights.ContainsKey(cleanName))
                {
                    armourMass = armourWeights[cleanName];
                }
                else
                {
                    Debug.Log($"{cleanName}は辞書に登録されてません");
                    return;
                }
                parentRb.mass += armourMass;

                Debug.Log($"{cleanName}の親{parentRb.name}に{armourMass}を追加し、{parentRb.mass}になりました");
                
            }
            else
            {
                string parentName = transform.parent != null ? transform.parent.name : "null";
                Debug.LogWarning(name + "の親" + parentName + "にRigidbodyがありません。");
            }
        }
    }

    /// <summary>
    /// One tracked fighter: its hip object, the HIP drive values to restore, whether the softened
    /// drive is currently applied, and its ground checker.
    /// </summary>
    private class HipData
    {
        public GameObject hip;
        public float defaultDamper;
        public float defaultSpring;
        public bool wasTilted = false;
        public CharacterGroundChecker Grounder;

        public HipData(GameObject hip, float defaultDamper, float defaultSpring, CharacterGroundChecker grounder)
        {
            this.hip = hip;
            this.defaultDamper = defaultDamper;
            this.defaultSpring = defaultSpring;
            this.Grounder = grounder;
        }


    }

    /// <summary>
    /// Runs on each gameplay scene load when the hip plugin is present. It rebuilds the hip list
    /// from the PlayerHealth objects in the scene and starts the poller if none is running.
    /// </summary>
    public IEnumerator DelayedSetup()
    {
        // Uses real-time seconds, so a paused or slowed time scale does not delay it.
        yield return new WaitForSecondsRealtime(2f);

        PlayerHealth[] players = FindObjectsByType<PlayerHealth>(FindObjectsSortMode.None);

        // The list is rebuilt from scratch, so fighters from the previous scene are not kept.
        AnimatorHips.Clear();
        foreach (PlayerHealth player in players)
        {
            if (player.playerAnimator != null && player.playerAnimator.transform.childCount > 0)
            {
                // The first child of the animator's transform is taken as the hip; a rig ordered
                // differently would track some other bone.
                GameObject hipGO = player.playerAnimator.transform.GetChild(0).gameObject;

                // The first non-null fighter joint named HIP supplies the drive values that
                // HipUnlocks restores later.
                var fj = player.playerAnimator.FighterJoints.FirstOrDefault(f => f != null && f.jointStrength.jointName == "HIP");
                if(fj != null)
                {
                    float damper = fj.jointStrength.joint.angularXDrive.positionDamper;
                    float spring = fj.jointStrength.joint.angularXDrive.positionSpring;

                    // Hips are tracked even while the feature is off, so turning it on later
                    // through Apply finds them.
                    if(isHipUnlock)
                    {
                        CharacterGroundChecker Grounder = player.gameObject.AddComponent<CharacterGroundChecker>();

                        AnimatorHips.Add(new HipData(hipGO, damper, spring, Grounder));
                    }
                }

            }
        }
        if (isHipUnlock && UseRealisticHipUnlocker)
        {
            if (hipUnlockCoroutine == null)
                hipUnlockCoroutine = StartCoroutine(HipUnlocks());
        }
    }
    private Coroutine hipUnlockCoroutine;

    /// <summary>
    /// The toggles only change the fields; nothing is saved or applied until one of the buttons is
    /// pressed.
    /// </summary>
    private void OnGUI()
    {
        
        if (!showMenu) return;

        int x = 400, y = 400;
        GUI.Box(new Rect(x - 10, y, 360, 160), "Reimagined Physics Config");
        y += 30;
        GUI.Label(new Rect(x, y, 320, 20), $"Use Realistic Hip Unlocker: {UseRealisticHipUnlocker}");
        UseRealisticHipUnlocker = GUI.Toggle(new Rect(x, y + 20, 320, 20), UseRealisticHipUnlocker, "Enable realistic hip unlock behaviour");
        y += 40;
        GUI.Label(new Rect(x, y, 320, 20), $"Use Weapon Clash Stagger : {UseWeaponClashScript}");
        UseWeaponClashScript = GUI.Toggle(new Rect(x, y + 20, 320, 20), UseWeaponClashScript, "Enable weapon clash stagger behaviour");
        y += 60;

        if (GUI.Button(new Rect(x, y, 160, 30), "Apply Settings"))
        {
            
            SaveConfig();
        }

        // Resets both options to on, then saves and applies them just as Apply does.
        if (GUI.Button(new Rect(x + 180, y, 160, 30), "Reset to Default"))
        {
            UseRealisticHipUnlocker = true;
            UseWeaponClashScript = true;
            SaveConfig();
        }
    }
}

/// <summary>
/// Reports a body as grounded while any knee sensor touches a floor material, and keeps reporting
/// it for coyoteTime seconds after the last contact.
/// </summary>
public class CharacterGroundChecker : MonoBehaviour
{
    public bool IsGrounded { get; private set; }
    [Tooltip("Grace time (seconds) to keep the character considered grounded after losing contact.")]
    [SerializeField]
    private float coyoteTime = 0.08f;
    private List<FootGroundSensor> sensors = new List<FootGroundSensor>();
    /// <summary>
    /// Negative infinity makes the grace test fail until the first real contact.
    /// </summary>
    private float lastGroundedTime = Mathf.NegativeInfinity;

    /// <summary>
    /// Adds a sensor to every child rigidbody whose name contains "knee" in any case, including
    /// bodies that are not feet.
    /// </summary>
    void Start()
    {
        // find feet bones by name (adjust to your rig's names if needed)
        Rigidbody[] rigidBodies = GetComponentsInChildren<Rigidbody>();

        foreach (var rb in rigidBodies)
        {
            if (rb == null) continue;
            if (rb.gameObject.name.IndexOf("knee", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var sensor = rb.gameObject.AddComponent<FootGroundSensor>();
                sensor.Owner = this;
                sensors.Add(sensor);
            }
        }
    }

    /// <summary>
    /// Evaluated each physics step and read by HipUnlocks, which polls less often.
    /// </summary>
    void FixedUpdate()
    {
        bool currentlyFooted = false;
        for (int i = 0; i < sensors.Count; i++)
        {
            var s = sensors[i];
            if (s == null) continue;
            if (s.IsFootGrounded)
            {
                currentlyFooted = true;
                break;
            }
        }

        // With 0.08 s coyote time, a foot leaving the floor at t = 1.00 still counts as grounded
        // at t = 1.08 and not at t = 1.10.
        if (currentlyFooted)
        {
            IsGrounded = true;
            lastGroundedTime = Time.fixedTime;
        }
        else
        {
            // coyote time: remain grounded briefly after losing contact
            if (Time.fixedTime - lastGroundedTime <= coyoteTime)
            {
                IsGrounded = true;
            }
            else
            {
                IsGrounded = false;
            }
        }
    }

    // optional: allow changing coyote time at runtime
    public void SetCoyoteTime(float seconds)
    {
        // Negative values are clamped to zero, which removes the grace period.
        coyoteTime = Mathf.Max(0f, seconds);
    }
}

/// <summary>
/// Marks its own rigidbody's object as on the floor for stayGrace seconds after the last
/// collision-stay contact with a floor material.
/// </summary>
public class FootGroundSensor : MonoBehaviour
{
    public CharacterGroundChecker Owner;
    [SerializeField]
    private float stayGrace = 0.04f;
    private float lastStayTime;
    /// <summary>
    /// lastStayTime starts at 0, so during the first 0.04 s of fixed time this reads grounded with
    /// no contact.
    /// </summary>
    public bool IsFootGrounded => Time.fixedTime - lastStayTime <= stayGrace;

    private void OnCollisionStay(Collision collision)
    {
        if (IsFloor(collision)) lastStayTime = Time.fixedTime;
    }

    bool IsFloor(Collision collision)
    {
        var mat = collision.collider?.sharedMaterial;
        // A floor is any collider whose shared material name contains "floor" in any case;
        // "Floor_GladioMori" matches, and colliders with no material never do.
        return mat != null && mat.name.IndexOf("floor", StringComparison.OrdinalIgnoreCase) >= 0;
    }

}
