/*
 * Runs a thrown bomb that detonates either on its lifetime timer or early on hitting an
 * unprotected player. Every instance launches itself with spin and forward velocity, but damage
 * logic runs only on the server. The explosion damages and pushes players and AI within
 * explosionRadius, and the owner takes half damage. It also expires nearby projectiles, totems and
 * summons, including other bombs, which chain-detonate. RpcOnBombed then hides the bomb on all
 * clients, shows the effect and destroys the object after destroyDelay. isExpired makes sure each
 * bomb explodes at most once.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Bomb : NetworkBehaviour
{
    public ParticleSystem explosionEffect;
    public float lifeTime;
    public float bombForce;
    public float explosionForce;
    public float explosionRadius;
    public float destroyDelay;
    public int explosionDamage;

    AudioSource audioSource;
    string owner;
    /// <summary>
    /// Set at the start of an explosion; later collisions and SetExpired calls are ignored once it
    /// is true.
    /// </summary>
    bool isExpired;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        isExpired = false;
        // The timer runs on clients too, but OnBombed returns at once anywhere but the server.
        Invoke("OnBombed", lifeTime);
        GetComponent<Rigidbody>().AddTorque(transform.right);
        GetComponent<Rigidbody>().velocity = bombForce * transform.forward;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!isServer) return;
        if (isExpired) return;

        WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
        GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
        // Only a Player contact detonates early, and only if no WarriorBlock is blocking from the
        // bomb's position and no cure is active. Otherwise the bomb keeps flying until its timer
        // expires.
        if (collision.collider.CompareTag("Player") && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position)) &&
            (gargoyleCure == null || !gargoyleCure.CheckCure()) && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
        {
            // Cancelling the timed call prevents a second OnBombed.
            if (IsInvoking("OnBombed"))
                CancelInvoke("OnBombed");
            OnBombed();
        }
    }

    void OnBombed()
    {
        if (!isServer) return;
        // This is set before the overlap scan because the bomb finds its own collider. Its own
        // SetExpired then returns immediately instead of recursing.
        isExpired = true;
        Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius);
        foreach (Collider nearby in colliders)
        {
            PlayerHealth playerHealth = nearby.GetComponent<PlayerHealth>();
            AIHealth aiHealth = nearby.GetComponent<AIHealth>();
            WarriorBlock warriorBlock = nearby.GetComponent<WarriorBlock>();
            if (playerHealth != null)
            {
                // Push is sent before the block check, so blocking players are still knocked back.
                RpcAddExplosionForce(nearby.name, transform.position);
                if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                {
                    // The owner takes half damage through integer division, so 25 becomes 12. A
                    // kill is credited only when TakeDamage returns true and the victim is not the
                    // owner.
                    if (playerHealth.TakeDamage(nearby.name != owner ? explosionDamage : explosionDamage / 2) && nearby.name != owner)
                        CheckAddKill();
                }
            }
            else if (aiHealth != null)
            {
                RpcAddExplosionForce(nearby.name, transform.position);
                if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                {
                    // AI targets always take full damage.
                    if (aiHealth.TakeDamage(explosionDamage) && nearby.name != owner)
                        CheckAddKill();
                }
            }
            else if (nearby.GetComponent<Arrow>() != null)
            {
                // The else-if chain handles each collider by its first matching component only.
                nearby.GetComponent<Arrow>().SetExpired();
            }
            else if (nearby.GetComponent<VenomousArrow>() != null)
            {
                nearby.GetComponent<VenomousArrow>().SetExpired();
            }
            else if (nearby.GetComponent<Dart>() != null)
            {
                nearby.GetComponent<Dart>().SetExpired();
            }
            else if (nearby.GetComponent<Sling>() != null)
            {
                nearby.GetComponent<Sling>().SetExpired();
            }
            else if (nearby.GetComponent<QuakeTotem>() != null)
            {
                nearby.GetComponent<QuakeTotem>().SetExpired();
            }
            else if (nearby.GetComponent<FireTotem>() != null)
            {
                nearby.GetComponent<FireTotem>().SetExpired();
            }
            else if (nearby.GetComponent<ShockTotem>() != null)
            {
                nearby.GetComponent<ShockTotem>().SetExpired();
            }
            else if (nearby.GetComponent<Bomb>() != null)
            {
                nearby.GetComponent<Bomb>().SetExpired();
            }
            else if (nearby.GetComponent<JokerDuplication>() != null)
            {
                nearby.GetComponent<JokerDuplication>().SetExpired();
            }
            else if (nearby.GetComponent<PlantGuard>() != null)
            {
                // Summons are expired with the CHANGE value.
                nearby.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (nearby.GetComponent<WolfGuard>() != null)
            {
                nearby.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (nearby.GetComponent<BearGuard>() != null)
            {
                nearby.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (nearby.GetComponent<IceSpike>() != null)
            {
                nearby.GetComponent<IceSpike>().SetExpired();
            }
        }
        // Broadcast only after all damage and expiry are applied.
        RpcOnBombed(transform.position);
    }

    [ClientRpc]
    void RpcAddExplosionForce(string name, Vector3 point)
    {
        // Targets are found by object name, so the first object with that name receives the force;
        // if none is found, nothing happens.
        GameObject target = GameObject.Find(name);
        if (target == null)
            return;

        Rigidbody rigidbody = target.GetComponent<Rigidbody>();
        if (rigidbody != null)
            rigidbody.AddExplosionForce(target.GetComponent<NavMeshAgent>() == null ? explosionForce : explosionForce / 2f, point, explosionRadius);
    }

    [ClientRpc]
    void RpcOnBombed(Vector3 point)
    {
        audioSource.Play();
        // Rendering, collision and physics stop but the object remains for destroyDelay seconds,
        // so its audio and effect keep playing.
        GetComponent<MeshRenderer>().enabled = false;
        GetComponent<SphereCollider>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;
        // The effect is placed at the explosion's x and z at a fixed height of 0.7.
        explosionEffect.transform.position = new Vector3(point.x, 0.7f, point.z);
        if (!explosionEffect.gameObject.activeSelf)
            explosionEffect.gameObject.SetActive(true);
        Destroy(gameObject, destroyDelay);
    }

    public void SetOwner(string name)
    {
        // This name is compared against collider object names to scale self-damage and deny
        // self-kill credit.
        owner = name;
    }

    void CheckAddKill()
    {
        // An empty owner earns no credit. Otherwise PlayerScore is preferred, then AIScore.
        if (owner != string.Empty)
        {
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject != null)
            {
                PlayerScore playerScore = ownerObject.GetComponent<PlayerScore>();
                AIScore aiScore = ownerObject.GetComponent<AIScore>();
                if (playerScore != null)
                    playerScore.AddKill();
                else if (aiScore != null)
                    aiScore.AddKill();
            }
        }
    }

    public void SetExpired()
    {
        // Calling this on an exploded bomb does nothing; otherwise it detonates now instead of on
        // the timer.
        if (isExpired) return;
        if (IsInvoking("OnBombed"))
            CancelInvoke("OnBombed");
        OnBombed();
    }
}
