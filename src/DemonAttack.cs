/*
 * Handles a demon's melee swing as a player-owned object. SetAttack(true) fires the "IsAttacking"
 * animator trigger; DemonHit plays the swing sound on every instance, and on the local player
 * sweeps a sphere and cone for targets, sending their names to the server as commands. On the
 * server, CmdDemonHit and CmdCheckSummons look the target up again by name and repeat the range
 * and cone test in CheckHitTarget before damaging a player or AI or expiring a summon. RpcDemonHit
 * then plays the victim's hit sound on clients. CheckTargetAttack runs the same cone test with no
 * side effects.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DemonAttack : NetworkBehaviour
{
    public AudioClip demonAttackSound;
    public int attackDamage;
    public float attackRadius;
    public float attackAngle;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private PlayerEffect playerEffect;
    

    public override void PreStartClient()
    {

        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        playerEffect = GetComponent<PlayerEffect>();
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    void DemonHit()
    {
        // Clears the trigger so a leftover trigger does not start another swing.
        networkAnimator.animator.ResetTrigger("IsAttacking");
        if (playerEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = demonAttackSound;
        audioSource.Play();

        // Only the owning client picks targets; other instances just play the sound.
        if (!isLocalPlayer)
        {
            return;
        }

        Collider[] hitColliders = Physics.OverlapSphere(transform.position, attackRadius);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].gameObject == gameObject)
            {
                continue;
            }

            Vector3 directionVec = hitColliders[i].transform.position - transform.position;
            // The cone is half of attackAngle on each side of forward: with 90, targets strictly
            // within 45° count. The direction uses transform positions, height included.
            if (Vector3.Angle(transform.forward, directionVec) < attackAngle / 2)
            {
                if (hitColliders[i].CompareTag("Player"))
                {                    
                    CmdDemonHit(hitColliders[i].name);
                }
                else if (hitColliders[i].CompareTag("Monster"))
                {
                    CmdCheckSummons(hitColliders[i].name);
                }
            }
        }
    }

    [Command]
    void CmdCheckSummons(string name)
    {
        GameObject enemy = GameObject.Find(name);
        // The server repeats the range and cone test with its own positions before acting on a
        // name from a client.
        if (enemy == null || !enemy.CompareTag("Monster") || !CheckHitTarget(enemy))
        {
            return;
        }
               
        // Only the first matching summon type is expired; the three guard types are given the
        // CHANGE value.
        if (enemy.GetComponent<QuakeTotem>() != null)
        {
            enemy.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (enemy.GetComponent<FireTotem>() != null)
        {
            enemy.GetComponent<FireTotem>().SetExpired();
        }
        else if (enemy.GetComponent<ShockTotem>() != null)
        {
            enemy.GetComponent<ShockTotem>().SetExpired();
        }
        else if (enemy.GetComponent<JokerDuplication>() != null)
        {
            enemy.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (enemy.GetComponent<PlantGuard>() != null)
        {
            enemy.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (enemy.GetComponent<WolfGuard>() != null)
        {
            enemy.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (enemy.GetComponent<BearGuard>() != null)
        {
            enemy.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }

    public void SetAttack(bool isAttacking) {
        
        if (isAttacking)
        {
            Animating();
        }
    }
    
    [Command]
    void CmdDemonHit(string name)
    {
        GameObject enemy = GameObject.Find(name);
        if (enemy == null || !enemy.CompareTag("Player") || !CheckHitTarget(enemy))
        {
            return;
        }
                        
        GargoyleCure gargoyleCure = enemy.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = enemy.GetComponent<AIGargoyleCure>();
        // && binds tighter than ||, so an active cure on either the player or the AI component
        // blocks all damage, and the hit sound too.
        if (gargoyleCure != null && gargoyleCure.CheckCure() || aiGargoyleCure != null && aiGargoyleCure.CheckCure())
        {
            return;
        }

        PlayerHealth playerHealth = enemy.GetComponent<PlayerHealth>();
        AIHealth aiHealth = enemy.GetComponent<AIHealth>();

        int damage = attackDamage;

        // An evolve component may change the damage; the player one is checked before the AI one.
        GargoyleEvolve gargoyleEvolve = enemy.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = enemy.GetComponent<AIGargoyleEvolve>();
        if (gargoyleEvolve != null)
        {
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }

        // A kill is credited to this object's PlayerScore only when TakeDamage returns true.
        if (playerHealth != null && playerHealth.TakeDamage(damage))
        {
            GetComponent<PlayerScore>().AddKill();
        }
        else if (aiHealth != null && aiHealth.TakeDamage(damage))
        {
            GetComponent<PlayerScore>().AddKill();
        }
        // The hit sound plays for every hit that got past the cure check, whether or not it
        // killed.
        RpcDemonHit(name);                
    }

    [ClientRpc]
    void RpcDemonHit(string name)
    {
        GameObject enemy = GameObject.Find(name);
        if (enemy == null)
        {
            return;
        }
              
        PlayerHealth playerHealth = enemy.GetComponent<PlayerHealth>();
        AIHealth aiHealth = enemy.GetComponent<AIHealth>();

        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }
        
    private bool CheckHitTarget(GameObject enemy)
    {
        // A dead attacker never hits.
        PlayerEffect effect = GetComponent<PlayerEffect>();
        if (effect != null && effect.CheckDead())
        {
            return false;
        }

        Collider[] hitColliders = Physics.OverlapSphere(transform.position, attackRadius);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            // Skips every collider that is not the named target, and rejects the attacker itself
            // as a target.
            if (hitColliders[i].gameObject != enemy || enemy == gameObject)
            {
                continue;
            }

            Vector3 directionVec = hitColliders[i].transform.position - transform.position;
            if (Vector3.Angle(transform.forward, directionVec) < attackAngle / 2)
            {
                return true;
            }
        }
        // False when the target is outside the sphere or outside the cone.
        return false;
    }

    public float GetAttackRadius()
    {
        return attackRadius;
    }

    public bool CheckTargetAttack()
    {
        // Counts only "Player" or "Monster" tagged colliders in the cone; nothing is sent or
        // changed.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, attackRadius);
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].gameObject == gameObject)
            {
                continue;
            }

            Vector3 directionVec = hitColliders[i].transform.position - transform.position;
            if (Vector3.Angle(transform.forward, directionVec) < attackAngle / 2)
            {
                if (hitColliders[i].CompareTag("Player") || hitColliders[i].CompareTag("Monster"))
                {
                    return true;
                }
            }
        }
        return false;
    }
}
