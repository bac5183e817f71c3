/*
 * Runs the Winter character's basic melee swing across the network. SetAttack starts the swing by
 * setting the networked IsAttacking trigger. WinterHit then resets that trigger and plays the hit
 * sound on every instance of the player. On the owning client it also scans a sphere of
 * attackRadius for colliders inside a forward cone of attackAngle. Each hit is sent by object name
 * to a server Command, which repeats the cone check with AttackRange.InCone before dealing damage
 * or ending a summon. CheckTargetAttack runs the same scan without side effects, so the controller
 * can decide whether a release counts as an attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WinterAttack : NetworkBehaviour, IPlayerAttack
{
    public AudioClip winterAttackSound;
    public int attackDamage;
    public float attackRadius;
    public float attackAngle;

    /// <summary>
    /// These references are set in PreStartClient and used afterwards without null checks.
    /// </summary>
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

    void WinterHit()
    {
        // Clears the trigger set by Animating so a trigger left set does not start another swing,
        // then stops if the attacker is dead.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if (playerEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = winterAttackSound;
        audioSource.Play();

        // The sound plays on every client, but only the owner looks for targets, so each hit is
        // reported once.
        if (!isLocalPlayer)
        {
            return;
        }

        // A collider counts when the angle between forward and the direction to its transform is
        // under half of attackAngle. With attackAngle 90, that is anything within 45 degrees
        // either side. The direction here keeps its height component.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, attackRadius);
        int i = 0;
        while (i < hitColliders.Length)
        {
            if (hitColliders[i].gameObject != gameObject)
            {
                Vector3 distance = hitColliders[i].transform.position - transform.position;
                if (Vector3.Angle(transform.forward, distance) < attackAngle / 2)
                {
                    // Player-tagged objects go to damage and Monster-tagged objects to the summon
                    // check, and other tags in the cone are ignored. Targets are passed by name,
                    // so the server finds them again with GameObject.Find.
                    if (hitColliders[i].CompareTag("Player"))
                    {
                        CmdWinterHit(hitColliders[i].name);
                    }
                    else if (hitColliders[i].CompareTag("Monster"))
                    {
                        CmdCheckSummons(hitColliders[i].name);
                    }
                }
            }
            i++;
        }
    }

    [Command]
    void CmdCheckSummons(string name)
    {
        GameObject targetGO = GameObject.Find(name);
        if (!AttackRange.InCone(transform, targetGO, attackRadius, attackAngle))
        {
            return;
        }
        
        if (targetGO.GetComponent<QuakeTotem>() != null)
        {
            targetGO.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (targetGO.GetComponent<FireTotem>() != null)
        {
            targetGO.GetComponent<FireTotem>().SetExpired();
        }
        else if (targetGO.GetComponent<ShockTotem>() != null)
        {
            targetGO.GetComponent<ShockTotem>().SetExpired();
        }
        else if (targetGO.GetComponent<JokerDuplication>() != null)
        {
            targetGO.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (targetGO.GetComponent<PlantGuard>() != null)
        {
            targetGO.GetComponent<PlantGuard>().SetExpired((int)PlayerType.WINTER);
        }
        else if (targetGO.GetComponent<WolfGuard>() != null)
        {
            targetGO.GetComponent<WolfGuard>().SetExpired((int)PlayerType.WINTER);
        }
        else if (targetGO.GetComponent<BearGuard>() != null)
        {
            targetGO.GetComponent<BearGuard>().SetExpired((int)PlayerType.WINTER);
        }
    }

    /// <summary>
    /// Only a true value does anything; false leaves a swing already under way alone.
    /// </summary>
    public void SetAttack(bool isAttacking)
    {
        if (isAttacking)
        {
            Animating();
        }
    }

    [Command]
    void CmdWinterHit(string name)
    {
        GameObject targetGO = GameObject.Find(name);
        if (!AttackRange.InCone(transform, targetGO, attackRadius, attackAngle))
        {
            return;
        }

        GargoyleCure targetGargoyleCure = targetGO.GetComponent<GargoyleCure>();
        AIGargoyleCure targetAIGargoyleCure = targetGO.GetComponent<AIGargoyleCure>();
        if ((targetGargoyleCure != null && targetGargoyleCure.CheckCure()) || (targetAIGargoyleCure != null && targetAIGargoyleCure.CheckCure()))
        {
            return;
        }

        PlayerHealth targetHealth = targetGO.GetComponent<PlayerHealth>();
        AIHealth targetAIHealth = targetGO.GetComponent<AIHealth>();

        int finalDamage = attackDamage;
        GargoyleEvolve targetGargoyleEvolve = targetGO.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve targetAIGargoyleEvolve = targetGO.GetComponent<AIGargoyleEvolve>();
        if (targetGargoyleEvolve != null)
        {
            finalDamage = targetGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }
        else if (targetAIGargoyleEvolve != null)
        {
            finalDamage = targetAIGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }

        // A TakeDamage result of true credits a kill to this player's score. PlayerHealth is
        // checked before AIHealth.
        if (targetHealth != null && targetHealth.TakeDamage(finalDamage))
        {
            GetComponent<PlayerScore>().AddKill();
        }
        else if (targetAIHealth != null && targetAIHealth.TakeDamage(finalDamage))
        {
            GetComponent<PlayerScore>().AddKill();
        }

        // Sent for any target that passes the cone and cure checks, whether or not it had a health
        // component.
        RpcWinterHit(name);
    }

    [ClientRpc]
    void RpcWinterHit(string name)
    {
        GameObject targetGO = GameObject.Find(name);
        if (targetGO == null)
        {
            return;
        }

        PlayerHealth targetHealth = targetGO.GetComponent<PlayerHealth>();
        AIHealth targetAIHealth = targetGO.GetComponent<AIHealth>();
        if (targetHealth != null)
        {
            targetHealth.PlayHitSound();
        }
        else if (targetAIHealth != null)
        {
            targetAIHealth.PlayHitSound();
        }
    }

    public float GetAttackRadius()
    {
        return attackRadius;
    }

    /// <summary>
    /// Same sphere and cone test as WinterHit, returning true at the first Player or Monster found
    /// and false if none is found. It sends nothing.
    /// </summary>
    public bool CheckTargetAttack()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, attackRadius);
        int i = 0;
        while (i < hitColliders.Length)
        {
            if (hitColliders[i].gameObject != gameObject)
            {
                Vector3 distance = hitColliders[i].transform.position - transform.position;
                if (Vector3.Angle(transform.forward, distance) < attackAngle / 2)
                {
                    if (hitColliders[i].CompareTag("Player") || hitColliders[i].CompareTag("Monster"))
                    {
                        return true;
                    }
                }
            }
            i++;
        }
        return false;
    }
}
