/*
 * Drives a networked projectile whose first server-side collision damages and freezes characters
 * or expires summons and totems. PreStartClient enables the mesh after 0.03 seconds and schedules
 * destruction after lifeTime on every instance. OnCollisionEnter runs once, guarded by isExpired.
 * It adjusts damage for evolve components, skips blocked or cured targets, credits kills to the
 * owner by name and freezes targets that survive. Clients are told the outcome by
 * RpcCollisionEnter, which plays the hit sound and destroys the spike, or by RpcUseGravity, which
 * makes the spike fall. SetExpired lets other code disarm the spike in the same way.
 */
using UnityEngine;
using UnityEngine.Networking;

public class IceSpike : NetworkBehaviour
{
    public int hitDamage;
    public float lifeTime;
    public float frozenDuration;
    public float frozenBasicMoveRate;
    private Rigidbody rigbody;
    private string owner;
    private bool isExpired;

    public override void PreStartClient()
    {
        rigbody = GetComponent<Rigidbody>();
        isExpired = false;

        Invoke("EnableRenderer", 0.03f);
        Destroy(gameObject, lifeTime);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!isServer)
            return;

        if (isExpired)
            return;

        // The flag is set before any check, so later contacts never apply damage twice, even when
        // this hit does nothing.
        isExpired = true;
        PlayerHealth playerHealth = collision.collider.GetComponent<PlayerHealth>();
        AIHealth aiHealth = collision.collider.GetComponent<AIHealth>();
        WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
        GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
        int damage = hitDamage;
        GargoyleEvolve gargoyleEvolve = collision.collider.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = collision.collider.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);
        else if (aiGargoyleEvolve != null)
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);

        // The block test uses the spike's position. A blocked or cured player skips this branch,
        // falls through the later checks and usually ends in RpcUseGravity, so the spike drops
        // instead of hitting.
        if (playerHealth != null
            && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
            && (gargoyleCure == null || !gargoyleCure.CheckCure()))
        {
            if (playerHealth.TakeDamage(damage))
            {
                // A kill is credited only when the target is not the owner.
                if (collision.collider.name != owner)
                    CheckAddKill();
            }
            else
                collision.collider.GetComponent<PlayerEffect>().SetFrozen(frozenDuration, frozenBasicMoveRate);

            // Passing the target's name lets each client find it, play its hit sound and remove
            // the spike.
            RpcCollisionEnter(collision.collider.name);
        }
        else if (aiHealth != null
            && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
            && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
        {
            if (aiHealth.TakeDamage(damage))
            {
                if (collision.collider.name != owner)
                    CheckAddKill();
            }
            else
                collision.collider.GetComponent<AIEffect>().SetFrozen(frozenDuration, frozenBasicMoveRate);

            RpcCollisionEnter(collision.collider.name);
        }
        else if (collision.collider.GetComponent<QuakeTotem>() != null)
        {
            // A totem is expired and the spike only starts falling. The lifetime timer still
            // removes it later.
            collision.collider.GetComponent<QuakeTotem>().SetExpired();
            RpcUseGravity();
        }
        else if (collision.collider.GetComponent<FireTotem>() != null)
        {
            collision.collider.GetComponent<FireTotem>().SetExpired();
            RpcUseGravity();
        }
        else if (collision.collider.GetComponent<ShockTotem>() != null)
        {
            collision.collider.GetComponent<ShockTotem>().SetExpired();
            RpcUseGravity();
        }
        else if (collision.collider.GetComponent<JokerDuplication>() != null)
        {
            collision.collider.GetComponent<JokerDuplication>().SetExpired();
            // A duplicate or guard summon is expired, and the spike is destroyed at once on the
            // server instead of falling.
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<PlantGuard>() != null)
        {
            collision.collider.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<WolfGuard>() != null)
        {
            collision.collider.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<BearGuard>() != null)
        {
            collision.collider.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            Destroy(gameObject);
        }
        else
        {
            // Any other surface just turns on gravity, and the spike stays until its lifetime runs
            // out.
            RpcUseGravity();
        }
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    void CheckAddKill()
    {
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

    [ClientRpc]
    void RpcCollisionEnter(string name)
    {
        GameObject playerObj = GameObject.Find(name);
        // If the named object is not found on a client, that client keeps the spike until the
        // lifeTime timer removes it.
        if (playerObj == null)
            return;

        PlayerHealth playerHealth = playerObj.GetComponent<PlayerHealth>();
        AIHealth aiHealth = playerObj.GetComponent<AIHealth>();
        if (playerHealth != null)
            playerHealth.PlayHitSound();
        else if (aiHealth != null)
            aiHealth.PlayHitSound();

        Destroy(gameObject);
    }

    [ClientRpc]
    void RpcUseGravity()
    {
        rigbody.useGravity = true;
    }

    public void SetExpired()
    {
        // Once set, this makes OnCollisionEnter ignore every later collision, and the spike falls
        // harmlessly.
        isExpired = true;
        RpcUseGravity();
    }

    void EnableRenderer()
    {
        transform.GetComponentInChildren<MeshRenderer>().enabled = true;
    }

    public string GetOwner()
    {
        return owner;
    }
}
