/*
 * Controls a networked barrier that damages whatever collides with it once a start delay has
 * passed, and credits kills to its owner by name. PreStartClient schedules destruction on every
 * instance, and on the server it arms damage after damageBeginDelay. Collisions are resolved only
 * on the server. SetRotation is passed to clients through an RPC.
 */
using UnityEngine;
using UnityEngine.Networking;

public class IceBarrier : NetworkBehaviour
{
    public int collisionDamage;
    public float destroyDelay;
    public float damageBeginDelay;
    private string owner;
    private bool isDamageBegin;

    public override void PreStartClient()
    {
        isDamageBegin = false;
        // The lifetime is the particle start lifetime plus destroyDelay. For example, 2 + 1
        // destroys the barrier after 3 seconds.
        Destroy(gameObject, GetComponent<ParticleSystem>().startLifetime + destroyDelay);
        if (isServer)
            Invoke("BeginBarrierDamage", damageBeginDelay);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!isServer)
            return;

        if (!isDamageBegin)
            return;

        // The owner is compared by name, so the caster's own collider is never damaged by its
        // barrier.
        if (collision.collider.name == owner)
            return;

        PlayerHealth playerHealth = collision.collider.GetComponent<PlayerHealth>();
        AIHealth aiHealth = collision.collider.GetComponent<AIHealth>();
        GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();

        int damage = collisionDamage;
        GargoyleEvolve gargoyleEvolve = collision.collider.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = collision.collider.GetComponent<AIGargoyleEvolve>();
        // An evolve component may change the base damage, and the player variant is checked before
        // the AI variant.
        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, collisionDamage);
        else if (aiGargoyleEvolve != null)
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, collisionDamage);

        // Player health takes precedence over AI health. An active cure skips the damage
        // completely, and a TakeDamage result of true credits a kill to the owner.
        if (playerHealth != null && (gargoyleCure == null || !gargoyleCure.CheckCure()))
        {
            if (playerHealth.TakeDamage(damage))
                CheckAddKill();
        }
        else if (aiHealth != null && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
        {
            if (aiHealth.TakeDamage(damage))
                CheckAddKill();
        }
    }

    void BeginBarrierDamage()
    {
        isDamageBegin = true;
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            // The owner is looked up by name, so the kill goes to whichever active object with
            // that name is found.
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

    public void SetRotation(Quaternion rotate)
    {
        // This method sets no rotation itself and only sends the RPC, which applies it on clients.
        RpcSetRotation(rotate);
    }

    [ClientRpc]
    void RpcSetRotation(Quaternion rotate)
    {
        transform.rotation = rotate;
    }
}
