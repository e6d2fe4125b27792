/*
 * Adds physics tweaks to a Unity game as a BepInEx plugin, run at startup and again on each
 * gameplay scene load. Weapon-layer colliders get a bouncy, high-friction material. Every
 * rigidbody gets RigidbodyAutoConfig, which sets mass by bone name and derives damping and spin
 * limits from collider extent. A floor material's bounce is lowered, and WeaponClashScript is
 * added to or stripped from weapons. When the hip unlocker plugin is loaded, DelayedSetup records
 * each player's hip drive and adds a CharacterGroundChecker. HipUnlocks then softens that drive
 * while the hip is tilted and airborne. An F8 menu edits both settings, and SaveConfig persists
 * and reapplies them.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using MoveClasses;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using System.Collections;
using BepInEx.Bootstrap;

[BepInPlugin("com.yourname.ImprovedPhysics2", "Imnproved Physics 2", "1.0.3")]
[DisallowMultipleComponent]
public class ImprovedPhysics : BaseUnityPlugin
{
    /// <summary>
    /// Flipped by the F8 input action; OnGUI draws nothing while this is false.
    /// </summary>
    bool showMenu = false;
    /// <summary>
    /// One entry per player hip, rebuilt by DelayedSetup on each gameplay scene and pruned by
    /// HipUnlocks when a hip object is destroyed; ApplyHipUnlockSetting also reads it to restore
    /// softened hips.
    /// </summary>
    List<HipData> AnimatorHips = new List<HipData>();
    /// <summary>
    /// Set once in Awake from the loaded plugin list; every hip-related path checks it first, so
    /// with the other plugin absent no hip data is ever collected.
    /// </summary>
    private bool isHipUnlock = false;

    /// <summary>
    /// The ConfigEntry values are only read in LoadConfig and written in SaveConfig; between those,
    /// the public fields below are the working copies that the menu edits.
    /// </summary>
    private ConfigEntry<bool> configUseRealisticHipUnlocker;
    private ConfigEntry<bool> configUseWeaponClash;

    public bool UseRealisticHipUnlocker;
    public bool UseWeaponClashScript;

    /// <summary>
    /// Assigned at the end of Awake, so it is null while Awake's earlier steps run.
    /// </summary>
    public static ImprovedPhysics Instance { get; private set; }

    private InputAction toggleMenuAction;
    /// <summary>
    /// Null means the hip poller is not running; every start site checks for null first, so at most
    /// one poller runs at a time.
    /// </summary>
    private Coroutine hipUnlockCoroutine;

    void Awake()
    {
        Chainloader.ManagerObject.hideFlags = HideFlags.HideAndDontSave;
        var harmony = new Harmony("com.example.ImprovedPhysics2");
        // Applies every Harmony patch class declared in this assembly.
        harmony.PatchAll();
        Logger.LogInfo("AWAKE: Hooking into SceneManager.sceneLoaded");
        // Detects the hip unlocker by its plugin GUID; this must run before LoadConfig, which uses
        // the result.
        isHipUnlock = Chainloader.PluginInfos.ContainsKey("com.examplemodder.hipunlocker");
        Logger.LogInfo($"hipUnlock:{isHipUnlock}");

        // BepInEx config bindings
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

        // load values into public fields on start
        LoadConfig();

        SceneManager.sceneLoaded += OnSceneLoaded;
        // These run once at startup as well as from OnSceneLoaded, so objects already in memory
        // are adjusted before any scene event fires.
        StartCoroutine(SetPrefabPhysics());
        StartCoroutine(FloorColliderSetting());

        // Create input action programmatically (binding via script)
        toggleMenuAction = new InputAction("ToggleMenu", type: InputActionType.Button, binding: "<Keyboard>/f8");
        // Each F8 press toggles the menu; the action stays enabled until OnDestroy disables and
        // disposes it.
        toggleMenuAction.performed += ctx => showMenu = !showMenu;
        toggleMenuAction.Enable();

        Instance = this;
    }

    void OnDestroy()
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

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    // ------------ CONFIG METHODS -------------

    private void LoadConfig()
    {
        // Copies the stored settings into the working fields and applies them. In Awake this may
        // start the hip poller on a still-empty AnimatorHips list, which simply idles until
        // DelayedSetup fills it.
        UseRealisticHipUnlocker = configUseRealisticHipUnlocker.Value;
       
        UseWeaponClashScript = configUseWeaponClash.Value;
        ApplyHipUnlockSetting();
        // At startup this only reaches weapons already loaded; SetPrefabPhysics calls it again
        // after its two-second delay.
        EnableOrDisableWeaponClashScript(UseWeaponClashScript);
    }

    private void SaveConfig()
    {
        // Writes the menu's working values back to the config file, then reapplies both settings
        // so the change takes effect without a restart.
        configUseRealisticHipUnlocker.Value = UseRealisticHipUnlocker;
      
        configUseWeaponClash.Value = UseWeaponClashScript;

        Config.Save();
        Logger.LogInfo($"Config saved: UseRealisticHipUnlocker = {UseRealisticHipUnlocker}");

        // Apply to running instance:
        ApplyHipUnlockSetting();
        EnableOrDisableWeaponClashScript(UseWeaponClashScript);
    }

    /// <summary>
    /// Three cases: no hip unlocker plugin stops any poller; the setting on starts the poller if
    /// idle; the setting off stops it and restores every hip it had softened.
    /// </summary>
    private void ApplyHipUnlockSetting()
    {
        // Rule: when is hip unlocker active?
        if (!isHipUnlock)
        {
            // nothing applied if the mod isn't loaded
            if (hipUnlockCoroutine != null)
            {
                StopCoroutine(hipUnlockCoroutine);
                hipUnlockCoroutine = null;
            }
            return;
        }

        // If hip unlocker is enabled -> start HipUnlocks
        if (UseRealisticHipUnlocker)
        {
            // The null check keeps repeated Apply presses from starting a second poller.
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
                    // Finds the hip joint the same way HipUnlocks does, by a jointName of "HIP".
                    var joint = hipData.hip.GetComponentInParent<PlayerHealth>().playerAnimator.FighterJoints.First(f => f != null && f.jointStrength != null && f.jointStrength.jointName == "HIP").jointStrength.joint;
                    var drive = joint.angularXDrive;
                    drive.positionDamper = hipData.defaultDamper;
                    drive.positionSpring = hipData.defaultSpring;
                    joint.angularXDrive = drive;
                    // Both drives get the same values, mirroring how HipUnlocks softened them.
                    joint.angularYZDrive = drive;
                    hipData.wasTilted = false;
                }
            }
        }
    }
    /// <summary>
    /// When false, destroys every WeaponClashScript that Resources.FindObjectsOfTypeAll finds,
    /// which includes inactive objects and loaded prefabs. When true, adds one to each rigidbody on
    /// the "Weapons" layer.
    /// </summary>
    private void EnableOrDisableWeaponClashScript(bool enableWeaponClashScript)
    {
        if(!enableWeaponClashScript)
        {
            WeaponClashScript[] clashScripts = Resources.FindObjectsOfTypeAll<WeaponClashScript>();
            Debug.Log($"clashScripts{clashScripts}");
            foreach (var script in clashScripts)
            {
                Debug.Log("WeaponClashScript from " + script.gameObject.name);
                Debug.Log($"Setting {enableWeaponClashScript} WeaponClashScript from {script.gameObject.name}");
                // Destroy removes the component at the end of the current frame, not immediately.
                Destroy(script);
            }
        }
        else
        {
            Rigidbody[] rbs = Resources.FindObjectsOfTypeAll<Rigidbody>();
            foreach (var rb in rbs)
            {
                // The existing-component check stops duplicates, because this runs from Awake,
                // SetPrefabPhysics and every Apply.
                if (rb.gameObject.layer == LayerMask.NameToLayer("Weapons") && rb.GetComponent<WeaponClashScript>() == null)
                {
                    rb.gameObject.AddComponent<WeaponClashScript>();
                }
            }
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Logger.LogInfo("SCENE LOADED: " + scene.name);
        Logger.LogInfo($"[FeelThePunch] OnSceneLoaded: {scene.name}, mode={mode}, time={Time.realtimeSinceStartup}");

        // Matching is a case-sensitive substring test, so a scene named "MainMenu" is skipped
        // while one named "Arena" gets the full setup.
        string[] scenesToSkip = { "Menu", "Setting", "Preview", "Lobby", "List", "Select", "Option" };

        if (scenesToSkip.Any(scene.name.Contains))
        {
            Debug.Log("dont apply sceneLoaded functions; " + scene.name);
        }
        else
        {
            // Editor scenes rerun the prefab pass so rigidbodies loaded with them get the material
            // and RigidbodyAutoConfig.
            if (scene.name.Contains("Editor"))
            {
                StartCoroutine(SetPrefabPhysics());
            }

            if (isHipUnlock)
            {
                // Rebuilds the hip list for the new scene's players; the running poller, if any,
                // keeps going and picks up the new entries.
                StartCoroutine(DelayedSetup());
            }

            StartCoroutine(FloorColliderSetting());
        }
    }

    /// <summary>
    /// Polls forever until stopped. The list is walked backwards so that RemoveAt on a destroyed
    /// hip does not skip the next entry.
    /// </summary>
    public IEnumerator HipUnlocks()
    {
        while (true)
        {
            for (int i = AnimatorHips.Count - 1; i >= 0; i--)
            {
                HipData hipData = AnimatorHips[i];

                if (hipData.hip == null)
                {
                    AnimatorHips.RemoveAt(i);
                    continue;
                }

                // A hip detached from any player is skipped but kept in the list; only destroyed
                // hips are removed.
                if (hipData.hip.GetComponentInParent<PlayerHealth>() == null)
                    continue;

                // Gives 0 degrees for an upright hip and 90 for one lying flat.
                float angle = Vector3.Angle(hipData.hip.transform.up, Vector3.up);

                var fjs = hipData.hip.GetComponentInParent<PlayerHealth>().playerAnimator.FighterJoints;
                foreach (var fj in fjs)
                {
                    if (fj == null || fj.jointStrength == null)
                        continue;

                    if (fj.jointStrength.jointName != "HIP")
                    {
                        continue;
                    }
                    if (fj.jointStrength.joint == null)
                    {
                        continue;
                    }

                    var drive = fj.jointStrength.joint.angularXDrive;
                    // Example: a hip tilted 35 degrees while no knee touches the floor drops to
                    // spring 1 and damper 1; once it is within 20 degrees or grounded, the saved
                    // values return. wasTilted means drives are written only on these transitions,
                    // not on every tick.
                    if(angle > 20 && !hipData.Grounder.GetIsGrounded())
                    {
                        if (!hipData.wasTilted)
                        {
                            drive.positionDamper = 1f;
                            drive.positionSpring = 1f;

                            fj.jointStrength.joint.angularXDrive = drive;
                            fj.jointStrength.joint.angularYZDrive = drive;

                            hipData.wasTilted = true;
                        }
                    }
                    else
                    {
                        if (hipData.wasTilted)
                        {
                            drive.positionDamper = hipData.defaultDamper;
                            drive.positionSpring = hipData.defaultSpring;

                            fj.jointStrength.joint.angularXDrive = drive;
                            fj.jointStrength.joint.angularYZDrive = drive;

                            hipData.wasTilted = false;
                        }
                    }
                }
            }

            // Checks 20 times per second of scaled time, so the poller pauses when timeScale is 0.
            yield return new WaitForSeconds(0.05f);
        }
    }

    private IEnumerator SetPrefabPhysics()
    {
        // Waits two seconds of scaled game time before scanning.
        yield return new WaitForSeconds(2);
        Logger.LogInfo("setting physics of HideAndDontSave");
        List<GameObject> weapons = new List<GameObject>();

        // FindObjectsOfTypeAll also returns inactive objects and loaded prefabs, so prefabs in
        // memory are changed along with scene instances.
        Rigidbody[] rigidbodies = Resources.FindObjectsOfTypeAll<Rigidbody>();

        // A new material is made on each run. With Minimum bounce combine the lower bounciness of
        // the two surfaces applies, so 0.8 against the floor's 0.1 gives 0.1; friction is averaged
        // with the other surface's.
        PhysicsMaterial mat = new PhysicsMaterial("WeaponBouncy");
        mat.bounciness = 0.8f;
        mat.bounceCombine = PhysicsMaterialCombine.Minimum;
        mat.staticFriction = 0.9f;
        mat.dynamicFriction = 0.9f;
        mat.frictionCombine = PhysicsMaterialCombine.Average;

        foreach (Rigidbody rb in rigidbodies)
        {
            // GetComponentsInChildren also returns colliders of nested child rigidbodies, so a
            // weapon's whole hierarchy gets the material.
            Collider[] colliders = rb.GetComponentsInChildren<Collider>();

            // Add my custom script to debug it
            if (rb.GetComponent<RigidbodyAutoConfig>() == null)
                rb.gameObject.AddComponent<RigidbodyAutoConfig>();

            // **************Weapon physics************
            if (rb.gameObject.layer == LayerMask.NameToLayer("Weapons"))
            {
                weapons.Add(rb.gameObject);

                foreach (Collider col in colliders)
                {
                    col.material = mat;
                }
            }
        }
        // Reapplies the clash setting now that the delayed scan has run.
        EnableOrDisableWeaponClashScript(UseWeaponClashScript);
        Debug.Log("Improved Physics!");
        Debug.Log("Improved Physics!");
        Debug.Log("Improved Physics!");
        Debug.Log("Improved Physics!");
    }

    private IEnumerator FloorColliderSetting()
    {
        // Edits the shared material asset itself, so every collider using it changes. Minimum
        // bounce combine caps the bounce of anything hitting the floor at 0.1.
        yield return new WaitForSeconds(0.1f);
        // Get all physic materials in memory
        PhysicsMaterial[] mats = Resources.FindObjectsOfTypeAll<PhysicsMaterial>();

        Debug.Log($"Found {mats.Length} PhysicMaterials:");

        foreach (var mat in mats)
        {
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
    /// Uses real time, so the two-second wait also passes while the game is paused.
    /// </summary>
    public IEnumerator DelayedSetup()
    {
        yield return new WaitForSecondsRealtime(2f);

        PlayerHealth[] players = FindObjectsByType<PlayerHealth>(FindObjectsSortMode.None);
        // Entries from the previous scene are dropped before the current players are collected.
        AnimatorHips.Clear();

        foreach (PlayerHealth player in players)
        {
            if (player.playerAnimator != null && player.playerAnimator.transform.childCount > 0)
            {
                // Takes the animator's first child as the hip; its up vector drives the tilt test
                // in HipUnlocks.
                GameObject hipGO = player.playerAnimator.transform.GetChild(0).gameObject;
                var fj = player.playerAnimator.FighterJoints.FirstOrDefault(f => f != null && f.jointStrength.jointName == "HIP");

                if (fj != null)
                {
                    // These are the drive values at setup time, which later restores put back.
                    float damper = fj.jointStrength.joint.angularXDrive.positionDamper;
                    float spring = fj.jointStrength.joint.angularXDrive.positionSpring;

                    if (isHipUnlock)
                    {
                        // Each call adds a new ground checker to the player object, which places
                        // sensors on its knee bodies.
                        CharacterGroundChecker Grounder = player.gameObject.AddComponent<CharacterGroundChecker>();
                        AnimatorHips.Add(new HipData(hipGO, damper, spring, Grounder));
                    }
                }
            }

        }

        // Start coroutine only when hip unlock is enabled via config
        if (isHipUnlock && UseRealisticHipUnlocker)
        {
            if (hipUnlockCoroutine == null)
                hipUnlockCoroutine = StartCoroutine(HipUnlocks());
        }
    }

    /// <summary>
    /// Per-player state shared by HipUnlocks and ApplyHipUnlockSetting; wasTilted starts false,
    /// meaning the drive is at its recorded defaults.
    /// </summary>
    private class HipData
    {
        public GameObject hip;
        public float defaultDamper;
        public float defaultSpring;
        public bool wasTilted;
        public CharacterGroundChecker Grounder;
        public HipData(GameObject hip, float defaultDamper, float defaultSpring, CharacterGroundChecker grounder)
        {
            this.hip = hip;
            this.defaultDamper = defaultDamper;
            this.defaultSpring = defaultSpring;
            Grounder = grounder;
           
        }
    }

    /// <summary>
    /// The toggles only change the working fields; nothing is applied or saved until a button calls
    /// SaveConfig. Reset uses true for both, the same defaults given to Config.Bind.
    /// </summary>
    private void OnGUI()
    {
        if (!showMenu)
            return;

        // With these origins the box spans x 390 to 750 and y 400 to 560, and the buttons sit at y
        // 530.
        int posY = 400;
        int posX = 400;

        GUI.Box(new Rect(posX - 10, posY, 360, 160), "Reimagined Physics Config");
        posY += 30;

        GUI.Label(new Rect(posX, posY , 320, 20), $"Use Realistic Hip Unlocker: {UseRealisticHipUnlocker}");
        UseRealisticHipUnlocker = GUI.Toggle(new Rect(posX, posY + 20, 320, 20), UseRealisticHipUnlocker, "Enable realistic hip unlock behaviour");
        posY += 40;

        GUI.Label(new Rect(posX, posY , 320, 20), $"Use Weapon Clash Stagger : {UseWeaponClashScript}");
        UseWeaponClashScript = GUI.Toggle(new Rect(posX, posY + 20, 320, 20), UseWeaponClashScript, "Enable weapon clash stagger behaviour");
        posY += 60;

        if (GUI.Button(new Rect(posX, posY, 160, 30), "Apply Settings"))
        {
            SaveConfig();
        }

        if (GUI.Button(new Rect(posX + 180, posY, 160, 30), "Reset to Default"))
        {
            UseRealisticHipUnlocker = true;
            UseWeaponClashScript = true;
            SaveConfig();
        }
    }

    /// <summary>
    /// Adjusts a Rigidbody's drag and angular velocity limits according to its collider size and offset.
    /// This simulates that larger or more offset colliders feel heavier and less rotationally responsive.
    /// </summary>
    public class RigidbodyAutoConfig : MonoBehaviour
    {
        [Header("Normalization / tuning (tweak these)")]
        [SerializeField] float sizeScale = 10f;    // smaller -> more sensitive to size
        [SerializeField] float distScale = 2f;     // smaller -> more sensitive to offset
        [SerializeField] float dragMultiplier = 0.5f;

        [SerializeField] float baseDrag = 0.05f;
        [SerializeField] float minDrag = 0f;
        [SerializeField] float maxDrag = 1f;

        [Header("Angular velocity limits")]
        [SerializeField] float minAngularVelocity = 6f;
        [SerializeField] float maxAngularVelocity = 20f;

        /// <summary>
        /// Runs once after the component is added. ApplyRealWeights must come first, because the
        /// density below divides by the overwritten mass.
        /// </summary>
        void Start()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb == null)
                return;

            ApplyRealWeights(rb);

            // Collect collider bounds in world space
            
            Collider[] cols = GetComponentsInChildren<Collider>();
            if (cols == null || cols.Length == 0)
            {
                // Fallback: no colliders -> set defaults
                ApplyDefaults(rb, 0f);
                return;
            }

            // Calculate a roughly aggregated bounds (use the union of all child colliders)
            float totalVolume = 0f;
            Vector3 worldCenterOfMass = rb.worldCenterOfMass;
            float maxDistanceToCenter = 0f;

            // Clamped to at least 0.01 so that the division below cannot blow up for massless
            // bodies.
            float mass = Mathf.Max(rb.mass, 0.01f); // avoid divide by zero

            foreach (var col in cols)
            {
                if (col == null) continue;
                if (col.isTrigger) continue;                         // IGNORE TRIGGERS
                // Colliders owned by a child rigidbody are left to that body's own
                // RigidbodyAutoConfig.
                if (col.attachedRigidbody != rb) continue;           // SKIP OTHER RIGIDBODY CHILDS

                Bounds b = col.bounds; // world-space

                // approximate the volume from world AABB
                float volume = (b.size.x * b.size.y + b.size.y * b.size.z + b.size.x * b.size.z) / 3;
                totalVolume += volume;

                // To simulate the inertia of a real human model,
                // we take all corners of the bounding box and measure how far they are
                // from the Rigidbody's world center of mass.
                // This gives an approximation of how "spread out" the mass is
                Vector3[] corners = new Vector3[8]
                {
                    b.min,
                    new Vector3(b.min.x, b.min.y, b.max.z),
                    new Vector3(b.min.x, b.max.y, b.min.z),
                    new Vector3(b.max.x, b.min.y, b.min.z),
                    new Vector3(b.max.x, b.max.y, b.min.z),
                    new Vector3(b.min.x, b.max.y, b.max.z),
                    new Vector3(b.max.x, b.min.y, b.max.z),
                    b.max
                };

                // Keeps the largest corner distance across all counted colliders, a rough radius
                // of the body about its center of mass.
                foreach (Vector3 corner in corners)
                {
                    float dist = Vector3.Distance(worldCenterOfMass, corner);
                    if (dist > maxDistanceToCenter) maxDistanceToCenter = dist;
                }
            }

            // Volume density = volume divided by the rigidbody’s mass
            // (how compact the object is relative to its weight)
            float densityFactor = totalVolume / mass;
            float sizeScaled = Mathf.Clamp01(densityFactor / Mathf.Max(sizeScale, 0.0001f));

            // OffSet = distance from global center of mass to furthest collider corner
            // (negative/zero means object less influenced by offset)
            float centerScaled = Mathf.Clamp01(maxDistanceToCenter / Mathf.Max(distScale, 0.0001f));

            // Weighted average combine both scaled examples 
            float combinedPenalty = (sizeScaled + centerScaled + centerScaled) / 3f;

            // Compute the final drag penalty to apply to the Rigidbody
            float addedDrag = baseDrag + combinedPenalty * dragMultiplier;

            // The clamp to [0, 1] keeps drag bounded however large the penalty is.
            rb.linearDamping = Mathf.Clamp(addedDrag, minDrag, maxDrag);
            rb.angularDamping = Mathf.Clamp(addedDrag, minDrag, maxDrag);

            // Angular velocity max: lerp between max and min by penalty
            rb.maxAngularVelocity = Mathf.Lerp(maxAngularVelocity, minAngularVelocity, combinedPenalty*1.5f);
        }

        /// <summary>
        /// The checks are not exclusive: a later match overwrites an earlier one, so a name
        /// containing both "shoulder" and "elbow" ends at 1.4. "hip", "spine1" and "spine2" need an
        /// exact name, while the others match substrings.
        /// </summary>
        private void ApplyRealWeights(Rigidbody rb)
        {
            if(rb.gameObject.name.ToLower() == "hip")
            {
                rb.mass = 11f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower() == "spine1")
            {
                rb.mass = 12f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower() == "spine2")
            {
                rb.mass = 13f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower().Contains("scapula"))
            {
                rb.mass = 0.7f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower().Contains("shoulder"))
            {
                rb.mass = 1.8f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower().Contains("elbow"))
            {
                rb.mass = 1.4f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower().Contains("wrist"))
            {
                rb.mass = 0.5f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower().Contains("hip_joint"))
            {
                rb.mass = 8f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
            if (rb.gameObject.name.ToLower().Contains("knee"))
            {
                rb.mass = 3.6f;
                Debug.Log(rb.gameObject.name + " detected, new weight assigned");
            }
        }
        /// <summary>
        /// Falls back to the base drag of 0.05 and the full 20 spin limit when the body has no
        /// colliders.
        /// </summary>
        private void ApplyDefaults(Rigidbody rb, float combinedPenalty)
        {
            // Provide a reasonable default when no colliders exist (so object still behaves)
           
            rb.linearDamping = baseDrag;
            rb.angularDamping = baseDrag;
            rb.maxAngularVelocity = maxAngularVelocity;
        }
    }
}

/// <summary>
/// Reports grounded while any knee sensor touches a floor, with a short grace period after contact
/// ends.
/// </summary>
public class CharacterGroundChecker : MonoBehaviour
{
    public bool IsGrounded { get; private set; }

    [Tooltip("Grace time (seconds) to keep the character considered grounded after losing contact.")]
    [SerializeField] private float coyoteTime = 0.08f;

    /// <summary>
    /// Filled once in Start; knee bodies added afterward get no sensor.
    /// </summary>
    List<FootGroundSensor> sensors = new List<FootGroundSensor>();

    /// <summary>
    /// Starting at negative infinity makes the grace window fail until the first real contact.
    /// </summary>
    private float lastGroundedTime = float.NegativeInfinity;

    void Start()
    {
        Rigidbody[] bodyParts = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody part in bodyParts)
        {
            if (part == null)
            {
                continue;
            }
            
            // Case-insensitive substring match, so any body named like "L_Knee" gets a sensor;
            // collision callbacks reach it because the sensor shares that rigidbody's object.
            if (part.gameObject.name.IndexOf("knee", StringComparison.OrdinalIgnoreCase) < 0)
                continue;

            FootGroundSensor sensor = part.gameObject.AddComponent<FootGroundSensor>();
            sensor.Owner = this;
            sensors.Add(sensor);
        }
    }

    /// <summary>
    /// Computed only when called, so IsGrounded holds the result of the last call. Example: contact
    /// seen by a call at fixedTime 10.00; a call at 10.06 is within 0.08 and returns true, but a
    /// call at 10.10 returns false.
    /// </summary>
    public bool GetIsGrounded()
    {
        
        bool raw = false;
        for (int i = 0; i < sensors.Count; i++)
        {
            FootGroundSensor s = sensors[i];
            if (s == null) continue;
            if (s.IsFootGrounded) { raw = true; break; }
        }

       
        if (raw)
        {
            IsGrounded = true;
            // The grace window is measured from the last call that saw contact, not from the
            // physical contact itself.
            lastGroundedTime = Time.fixedTime;
            return IsGrounded;
        }

        // Otherwise use coyote time window to stick a little
        if (Time.fixedTime - lastGroundedTime <= coyoteTime)
        {
            IsGrounded = true;
            return IsGrounded;
        }

        IsGrounded = false;
        return IsGrounded;
    }

    // Public setter for tuning if needed
    public void SetCoyoteTime(float seconds) => coyoteTime = Mathf.Max(0f, seconds);
}

public class FootGroundSensor : MonoBehaviour
{
    public CharacterGroundChecker Owner;

    [SerializeField] float stayGrace = 0.04f;
    private float lastStayTime = 0f;

    /// <summary>
    /// OnCollisionStay fires every physics step during contact, so steady floor contact keeps this
    /// true, and it lapses 0.04 s after contact ends.
    /// </summary>
    public bool IsFootGrounded => Time.fixedTime - lastStayTime <= stayGrace;

          private void OnCollisionStay(Collision collision)
    {
        if (IsFloor(collision))
            lastStayTime = Time.fixedTime;
    }

    private bool IsFloor(Collision collision)
    {
        // A surface counts as floor only if its shared physics material name contains "floor" in
        // any case; colliders with no material never count.
        PhysicsMaterial mat = collision.collider?.sharedMaterial;
        return mat != null &&
               mat.name.IndexOf("floor", StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
