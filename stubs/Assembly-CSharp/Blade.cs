// Stand-in for the game: blades and what they cut. A blade's trigger meeting a collider starts the
// cut (HandleBladeCutStart), which the plugin replaces, as it does the bone-break test. The private
// members are those the plugin reaches by reflection.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface IBlade
{
}

public interface IWeaponDamageable
{
    List<GameObject> bladePaintables { get; }
    bool IsOrgan();
    bool IsBone();
    void Destory(IBlade iBlade, bool fromCut);
    List<GameObject> GetCuttableGameObjects();
}

public class CuttableObject : MonoBehaviour
{
}

/// <summary>
/// An object the blade is in, with what the blade may paint and cut there.
/// </summary>
public record PenetratingObject(GameObject gameObject, List<GameObject> paintables, List<GameObject> cuttables);

public class Blade : MonoBehaviour, IBlade
{
    public Collider bladeTriggerCollider;
    public Rigidbody weaponRigidbody;
    public Transform dragPoint;
    public ConfigurableJoint joint;
    public bool disableLocalLogic;
    public bool bladePenetrating;
    public string colliderTagName;
    public float slashMultiplier = 1f;
    public float stabMultiplier = 1f;
    public float slashBoneMultiplier = 0.8f;
    public float stabBoneMultiplier = 1.5f;
    public List<PenetratingObject> penetratingObjects = new List<PenetratingObject>();

    private bool forceNotAsleepThisFrame;
    private float cutResistanceIncreaseVariable = 200f;
    private Vector3 collisionEnterPos;

    private void OnTriggerEnter(Collider other)
    {
        HandleBladeCutStart(other, this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleBladeCutStart(Collider collision, IBlade iBlade)
    {
        forceNotAsleepThisFrame = true;
        var damageable = collision.GetComponentInParent<IWeaponDamageable>();
        if (damageable == null || damageable.IsOrgan())
            return;
        bladePenetrating = true;
        collisionEnterPos = transform.position;
        AddPenetratingGameObject(collision.gameObject, collision, iBlade, damageable.bladePaintables, damageable.GetCuttableGameObjects());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckBoneBreak(IWeaponDamageable damageable, Collider collision, float collisionMagnitude = -1f)
    {
        Vector3 relative = collision.attachedRigidbody.linearVelocity - weaponRigidbody.linearVelocity;
        return relative.magnitude * (IsStabbing(collision) ? stabBoneMultiplier : slashBoneMultiplier) > 20f;
    }

    /// <summary>
    /// A stab is a blade moving mostly along its own forward axis, toward its tip.
    /// </summary>
    public bool IsStabbing(Collider collision)
    {
        Vector3 velocity = weaponRigidbody.linearVelocity;
        return Vector3.Dot(velocity, transform.forward) > 0.7f * velocity.magnitude;
    }

    private void AddPenetratingGameObject(GameObject penetrated, Collider collider, IBlade iBlade, List<GameObject> paintables, List<GameObject> cuttables)
    {
        penetratingObjects.Add(new PenetratingObject(penetrated, paintables, cuttables));
    }
}

namespace POpts
{
    /// <summary>
    /// A body part that weapons damage; destroying it removes it from the fighter.
    /// </summary>
    public class WeaponDamageableBodyPart : MonoBehaviour, IWeaponDamageable
    {
        public bool isOrgan;
        public bool isBone;
        public List<GameObject> cuttableGameObjects = new List<GameObject>();

        public List<GameObject> bladePaintables { get; } = new List<GameObject>();

        public bool IsOrgan() => isOrgan;

        public bool IsBone() => isBone;

        public void Destory(IBlade iBlade, bool fromCut) => Destroy(gameObject);

        public List<GameObject> GetCuttableGameObjects() => cuttableGameObjects;
    }
}
