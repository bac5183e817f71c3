using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Cultist melee attack. It damages or curses players and monsters in a cone and expires enemy
/// totems and summons it hits.
/// </summary>
public class CultistAttack : NetworkBehaviour
{
    public AudioClip cultistAttackSound; //cultist attack sound

    public int attackDamage; //attack damage
    public float attackRadius; //attack radius
    public float attackAngle; //attack angle
    public float curseDuration; //duration of curse

    private AudioSource audioSource; //audio component
    private NetworkAnimator networkAnimator; //network animator component

    private PlayerEffect playerEffect; //player effect component

    public override void PreStartClient()
    {
        //get audio source component
        audioSource = GetComponent<AudioSource>();

        //get network animator component
        networkAnimator = GetComponent<NetworkAnimator>();

        //get player effect component
        playerEffect = GetComponent<PlayerEffect>();
    }

    void Animating()
    {
        //set trigger of cultist attack animation
        networkAnimator.SetTrigger("IsAttacking");
    }

    void CultHit()
    {
        // The trigger is reset before the dead check, so it does not linger while dead.
        networkAnimator.animator.ResetTrigger("IsAttacking"); //reset animator trigger of cultist attack animation

        //if player is dead
        if (playerEffect.CheckDead())
        {
            return; //do not run this method
        }

        //set sound of cultist attack
        audioSource.clip = cultistAttackSound;
        audioSource.Play();

        //if this script instance does not belong to client
        if (!isLocalPlayer)
        {
            return; //do not run this method
        }

        // Only the owning client picks targets. The server rechecks each name with
        // AttackRange.InCone before acting. The sound above still plays on every instance.
        Collider[] other = Physics.OverlapSphere(transform.position, attackRadius); //make other units as array in attack range

        //until array is empty
        for (int i = 0; i < other.Length; i++)
        {
            //if other game object is not itself
            if (other[i].gameObject != gameObject)
            {
                Vector3 targetDirection = other[i].transform.position - transform.position; //get target direction

                //if other unit is angle in attack
                if (Vector3.Angle(transform.forward, targetDirection) < attackAngle / 2)
                {
                    //if target is player
                    if (other[i].CompareTag("Player"))
                    {
                        // Targets travel by name and the server resolves them with
                        // GameObject.Find. If two objects share a name, whichever Find returns
                        // first is the one hit.
                        CmdCultistHit(other[i].name);
                    }
                    //if target is monster
                    else if (other[i].CompareTag("Monster"))
                    {
                        CmdCheckSummons(other[i].name);
                    }
                }
            }
        }
    }

    [Command]
    void CmdCheckSummons(string name)
    {
        //find game object by name
        GameObject summons = GameObject.Find(name);

        //if game object is not found or not in attack range and angle
        if (!AttackRange.InCone(transform, summons, attackRadius, attackAngle))
        {
            return; //do not run this method
        }

        //get quake totem component
        QuakeTotem quakeTotem = summons.GetComponent<QuakeTotem>();

        //get fire totem component
        FireTotem fireTotem = summons.GetComponent<FireTotem>();

        //get shock totem component
        ShockTotem shockTotem = summons.GetComponent<ShockTotem>();

        //if game object is quake totem and not my quake totem
        if (quakeTotem != null && gameObject.name != quakeTotem.GetOwner())
        {
            // Totems whose owner equals this object's name are left alone. That is the name passed
            // to SetOwner when this cultist spawned them.
            quakeTotem.SetExpired(); //set expired quake totem
        }
        //if game object is fire totem and not my fire totem
        else if (fireTotem != null && gameObject.name != fireTotem.GetOwner())
        {
            fireTotem.SetExpired(); //set expired fire totem
        }
        //if game object is shock totem and not my shock totem
        else if (shockTotem != null && gameObject.name != shockTotem.GetOwner())
        {
            shockTotem.SetExpired(); //set expired shock totem
        }

        //if game object is joker clone
        if (summons.GetComponent<JokerDuplication>() != null)
        {
            // This chain is separate from the totem chain, so an object carrying both a totem and
            // a summon component has both expired.
            summons.GetComponent<JokerDuplication>().SetExpired(); //set expired joker clone
        }
        //if game object is plant guard
        else if (summons.GetComponent<PlantGuard>() != null)
        {
            summons.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE); //set expired plant guard
        }
        //if game object is wolf guard
        else if (summons.GetComponent<WolfGuard>() != null)
        {
            summons.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE); //set expired wolf guard
        }
        //if game object is bear guard
        else if (summons.GetComponent<BearGuard>() != null)
        {
            summons.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE); //set expired bear guard
        }
    }

    public void SetAttack(bool isAttacking)
    {
        //if attacking
        if (isAttacking)
        {
            Animating(); //run animating method
        }
    }

    [Command]
    void CmdCultistHit(string name)
    {
        //find game object by name
        GameObject other = GameObject.Find(name);

        //if game object is not found or not in attack range and angle
        if (!AttackRange.InCone(transform, other, attackRadius, attackAngle))
        {
            return; //do not run this method
        }

        //cure check for player
        GargoyleCure gargoyleCure = other.GetComponent<GargoyleCure>();

        AIGargoyleCure aiGargoyleCure = other.GetComponent<AIGargoyleCure>(); //cure check for enemy

        //if cure
        if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
        {
            // A cured target takes no damage and no curse. RpcCultistHit is skipped as well, so no
            // hit sound plays.
            return; //get out
        }

        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>(); //get player health component
        AIHealth aiHealth = other.GetComponent<AIHealth>(); //get ai health component
        PlayerEffect playerEffect = other.GetComponent<PlayerEffect>(); //get player effect component
        AIEffect aiEffect = other.GetComponent<AIEffect>(); //get ai effect component
        int damageValue = attackDamage;

        GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>(); //get player evolve component
        AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>(); //get ai evolve component

        //if game object has player evolve component
        if (gargoyleEvolve != null)
        {
            // An evolve component may replace the base damage. If both are present, the player one
            // wins.
            damageValue = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage); //check evolve with attack damage
        }
        //if game object has ai evolve component
        else if (aiGargoyleEvolve != null)
        {
            damageValue = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage); //check evolve with attack damage
        }

        //if player health component is not null
        if (playerHealth != null && playerHealth.TakeDamage(damageValue))
        {
            GetComponent<PlayerScore>().AddKill(); //add kill count
        }
        //if ai health component is not null
        else if (aiHealth != null && aiHealth.TakeDamage(damageValue))
        {
            GetComponent<PlayerScore>().AddKill(); //add kill count
        }
        //if player effect component is not null
        else if (playerEffect != null)
        {
            // The else-if chain curses only when TakeDamage reported no kill, so a killing hit
            // gives kill credit and no curse.
            playerEffect.SetCurse(curseDuration); //call set curse in player effect
        }
        //if ai effect component is not null
        else
        {
            // Reached only when the target has no PlayerEffect, so here it must carry AIEffect.
            aiEffect.SetCurse(curseDuration); //call set curse in ai effect
        }

        // Runs only after damage or curse has been applied, so clients hear the hit only for
        // accepted hits.
        RpcCultistHit(name); //sync call action in rpc
    }

    [ClientRpc]
    void RpcCultistHit(string name)
    {
        //find game object by name
        GameObject target = GameObject.Find(name);

        //if game object is not found
        if (target == null)
        {
            return; //do not run this method
        }

        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>(); //get player health component
        AIHealth aiHealth = target.GetComponent<AIHealth>(); //get ai health component

        //if player health component is not null
        if (playerHealth != null)
        {
            playerHealth.PlayHitSound(); //play hit sound
        }
        //if ai health component is not null
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound(); //play hit sound
        }
    }

    public float GetAttackRadius()
    {
        return attackRadius;
    }

    /// <summary>
    /// Uses the same cone scan as CultHit, counting only Player or Monster tags. The controller
    /// uses it to decide whether a release becomes an attack.
    /// </summary>
    public bool CheckTargetAttack()
    {
        Collider[] other = Physics.OverlapSphere(transform.position, attackRadius); //make other units as array in attack range

        //until array is empty
        for (int i = 0; i < other.Length; i++)
        {
            //if other game object is not itself
            if (other[i].gameObject != gameObject)
            {
                Vector3 targetDirection = other[i].transform.position - transform.position; //get target direction

                //if other unit is angle in attack
                if (Vector3.Angle(transform.forward, targetDirection) < attackAngle / 2)
                {
                    //if target is player or monster
                    if (other[i].CompareTag("Player") || other[i].CompareTag("Monster"))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
