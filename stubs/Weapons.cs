// Small working replacement of outside code: the grenade, bullet-mark and muzzle-particle scripts
// of the weapon kit the Welnerix scripts were written against.
using System.Collections.Generic;
using UnityEngine;

public class Grenade : MonoBehaviour
{
    public Camera soldierCamera;
    public MonoBehaviour owner;
    public float throwSpeed = 20f, fuseTime = 3f, explosionRadius = 5f, explosionForce = 1000f;

    /// <summary>Throws the grenade along soldierCamera's forward; it explodes after fuseTime.</summary>
    public void SetActive()
    {
        Rigidbody rb = GetComponentInChildren<Rigidbody>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = false;
        rb.velocity = (soldierCamera != null ? soldierCamera.transform : transform).forward * throwSpeed;
        Invoke("Explode", fuseTime);
    }

    void Explode()
    {
        Vector3 at = transform.position;
        HashSet<Rigidbody> pushed = new HashSet<Rigidbody>();
        foreach (Collider c in Physics.OverlapSphere(at, explosionRadius))
        {
            Rigidbody rb = c.GetComponentInParent<Rigidbody>();
            if (rb != null && !rb.transform.IsChildOf(transform) && pushed.Add(rb)) rb.AddExplosionForce(explosionForce, at, explosionRadius);
        }
        Destroy(gameObject);
    }
}

public class BulletMarks : MonoBehaviour
{
    public enum HitType { CONCRETE, WOOD, METAL }
    public HitType hitType;
    public float lifetime = 10f;

    /// <summary>Leaves this mark where it was placed, stuck to the hit object, and removes it after lifetime seconds.</summary>
    public void GenerateDecal(HitType type, GameObject go)
    {
        hitType = type;
        if (go != null) transform.SetParent(go.transform, true);
        Destroy(gameObject, lifetime);
    }
}

/// <summary>Muzzle effects: switches emission of every ParticleEmitter under it on or off.</summary>
public class GunParticles : MonoBehaviour
{
    [System.NonSerialized] bool state = true;

    void Start() { ChangeState(false); }

    public void ChangeState(bool on)
    {
        if (state == on) return;
        state = on;
        foreach (ParticleEmitter e in GetComponentsInChildren<ParticleEmitter>(true)) e.emit = on;
    }
}
