/*
 * Runs a gargoyle AI's melee attack on the server: it picks a target, chases it, swings at it and
 * may use one of its skills. SetSpot takes a target seen while patrolling, skips it if it is
 * unfit, switches to Attack, starts a repeating CheckFlee and may try a skill. SetAttack starts a
 * repeating CheckLock and fires the attack trigger. Update stops or resumes navigation from the
 * lock flag and the animator state, and drops back to Patrol once the target becomes invalid.
 * GargoyleHit deals cone damage. The state they share is playerSpot, its cached components and
 * isTargetLocked.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIGargoyleAttack : NetworkBehaviour
{
    public AudioClip gargoyleAttackSound;
    public int attackDamage;
    public float attackRadius;
    public float attackAngle;
    /// <summary>
    /// Seconds between repeated CheckLock and CheckFlee calls, and also the delay before a
    /// cancelled check can next run.
    /// </summary>
    public float lockCheckInterval;
    /// <summary>
    /// Compared against Random.Range(0, 10), which returns 0 to 9. A value of n engages a
    /// Monster-tagged target n times in 10, so 0 never engages it and 10 or more always does,
    /// unless the ignore check rejects it.
    /// </summary>
    public int monsterSpotProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private NavMeshAgent navMeshAgent;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIGargoyleCure aiGargoyleCure;
    private AIGargoyleDiveAttack aiGargoyleDiveAttack;
    private AIGargoyleEvolve aiGargoyleEvolve;

    /// <summary>
    /// Set by CheckLock while the target is inside attackRadius and read by Update, which then
    /// halts the NavMeshAgent so the gargoyle stands still and swings.
    /// </summary>
    private bool isTargetLocked;

    /// <summary>
    /// Current target. The four fields below are its components, cached in SetSpot when the target
    /// changes; any of them may be null, depending on whether the target is a player, a bot or a
    /// summon.
    /// </summary>
    private GameObject playerSpot;
    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;
    private AssassinCloak assassinCloak;
    private AIAssassinCloak aiAssassinCloak;

    /// <summary>
    /// Caches sibling components that every later method uses without a null check.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiGargoyleCure = GetComponent<AIGargoyleCure>();
        aiGargoyleDiveAttack = GetComponent<AIGargoyleDiveAttack>();
        aiGargoyleEvolve = GetComponent<AIGargoyleEvolve>();

        isTargetLocked = false;
    }

    [ServerCallback]
    void Update()
    {
        // Mirrors each frame whether the animator is in the Attack state, so the motion component
        // knows an attack is playing.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // Movement is frozen while locked on, casting, or in any cure, flight or dive animation,
        // so the body does not slide during these. Otherwise the agent resumes.
        if (isTargetLocked ||
            aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            CheckCurrentAnimatorState("Cure") ||
            CheckCurrentAnimatorState("PreFly") ||
            CheckCurrentAnimatorState("Fly") ||
            CheckCurrentAnimatorState("Land") ||
			CheckCurrentAnimatorState("DiveAttack"))
        {
            aiMotion.StopNavMeshAgent();
        }
        else
        {
            aiMotion.ResumeNavMeshAgent();
        }

        // Only Attack and Flee hold a target that needs checking; Patrol and Cast stop here.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee)
        {
            return;
        }

        // Checks run in order: own death, target death, missing target or ignored summon, then a
        // cloaked target. The first that matches returns the AI to Patrol.
        if (aiEffect.CheckDead())
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (playerSpotEffect != null && playerSpotEffect.CheckDead())
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (playerSpot == null ||
                 (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
                 (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
        {
            navMeshAgent.SetDestination(playerSpot.transform.position);
        }
    }

    void OnTriggerStay(Collider other)
    {
    }

    /// <summary>
    /// Acts only from Patrol, so a new sighting cannot switch targets in the middle of an attack.
    /// </summary>
    public void SetSpot(GameObject spotGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
        {
            return;
        }

        // Components are fetched again only when the target object changes.
        if (playerSpot != spotGO)
        {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
        {
            return;
        }

        if (aiSpotEffect != null && aiSpotEffect.CheckDead())
        {
            return;
        }

        if (playerSpot != null && playerSpot.CompareTag("Monster"))
        {
            // With monsterSpotProbability 3, rolls 0 to 2 engage and rolls 3 to 9 return. The roll
            // is made again on every call, so a monster spotted repeatedly is engaged sooner or
            // later.
            if (Random.Range(0, 10) >= monsterSpotProbability ||
                CheckSummonsIgnore())
            {
                return;
            }
        }

        if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
            (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
        {
            return;
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // The guard keeps repeated sightings from stacking several CheckFlee timers.
        if (!IsInvoking("CheckFlee"))
        {
            InvokeRepeating("CheckFlee", 0.0f, lockCheckInterval);
        }

        // Skills are tried only against Player-tagged targets. The equipped slot decides whether
        // cure, dive attack or evolve gets a chance, and each component's own check decides
        // whether it casts.
        if (playerSpot.CompareTag("Player"))
        {
            int skillSlot = aiSkill.GetSkillSlot();

            if (skillSlot == Constants.SKILL_SLOT_ZERO)
            {
                aiGargoyleCure.CheckCastCure();
            }
            else if (skillSlot == Constants.SKILL_SLOT_ONE)
            {
                aiGargoyleDiveAttack.CheckCastDiveAttack(playerSpot);
            }
            else if (skillSlot == Constants.SKILL_SLOT_TWO)
            {
                aiGargoyleEvolve.CheckCastEvolve(playerSpot);
            }
        }
    }

    /// <summary>
    /// Works only in Attack and only for the current target; other objects in reach are ignored.
    /// </summary>
    public void SetAttack(GameObject attackGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (attackGO == playerSpot)
        {
            // CheckLock cancels itself when the target leaves range, so each call here can restart
            // it.
            if (!IsInvoking("CheckLock"))
            {
                InvokeRepeating("CheckLock", 0.0f, lockCheckInterval);
            }

            // Starting only from Idle or Move keeps a swing that is already playing from being
            // triggered again.
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
            {
                // A stunned gargoyle does not attack. A cramped one still attacks but cannot turn
                // to face the target.
                if (!aiEffect.CheckStun())
                {
                    Vector3 dir = playerSpot.transform.position - transform.position;

                    if (!aiEffect.CheckCramp())
                    {
                        transform.rotation = Quaternion.LookRotation(dir);
                    }

                    Animating();
                    aiMotion.SetMotionAttack(true);
                }
            }
        }
    }

    /// <summary>
    /// Reads only animator layer 0.
    /// </summary>
    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    /// <summary>
    /// Resets the trigger first, so a trigger set while this swing was already playing does not
    /// start a second swing. The sound plays on every instance that runs this method; the damage
    /// code below runs only on the server.
    /// </summary>
    void GargoyleHit()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if (aiEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = gargoyleAttackSound;
        audioSource.Play();

        if (!isServer) //server only
        {
            return;
        }

        // Hits colliders within attackRadius whose direction lies less than attackAngle / 2 from
        // forward. For example, an attackAngle of 90 hits anything within 45 degrees on either
        // side. Players take damage and Monster-tagged objects are passed to CheckSummons.
        Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);

        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject != gameObject) //self check
            {
                Vector3 dir = colliders[i].transform.position - transform.position;

                if (Vector3.Angle(transform.forward, dir) < attackAngle / 2.0f) //attack angle check
                {
                    if (colliders[i].CompareTag("Player"))
                    {
                        GargoyleHitDamage(colliders[i].gameObject);
                    }
                    else if (colliders[i].CompareTag("Monster"))
                    {
                        CheckSummons(colliders[i].gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the first matching summon component is expired; guard summons also receive the CHANGE
    /// value.
    /// </summary>
    void CheckSummons(GameObject checkObj)
    {
        if (checkObj == null)
        {
            return;
        }

        if (checkObj.GetComponent<QuakeTotem>() != null)
        {
            checkObj.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<FireTotem>() != null)
        {
            checkObj.GetComponent<FireTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<ShockTotem>() != null)
        {
            checkObj.GetComponent<ShockTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<JokerDuplication>() != null)
        {
            checkObj.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (checkObj.GetComponent<PlantGuard>() != null)
        {
            checkObj.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (checkObj.GetComponent<WolfGuard>() != null)
        {
            checkObj.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (checkObj.GetComponent<BearGuard>() != null)
        {
            checkObj.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }

    /// <summary>
    /// A target that is curing takes no damage and plays no hit sound. Otherwise the damage goes
    /// through the target's evolve component if it has one, and a TakeDamage that returns true
    /// credits a kill to this AI.
    /// </summary>
    void GargoyleHitDamage(GameObject takeDamagePlayer)
    {
        GargoyleCure playerCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure aiCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();

        if ((playerCure != null && playerCure.CheckCure()) ||
            (aiCure != null && aiCure.CheckCure()))
        {
            return;
        }

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
		int newDamage = attackDamage;

        GargoyleEvolve evolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();

        if (evolve != null)
        {
            newDamage = evolve.CheckGetEvolveDamage(true, attackDamage);
        }
        else if (aiEvolve != null)
        {
            newDamage = aiEvolve.CheckGetEvolveDamage(true, attackDamage);
        }

        if (playerHealth != null && playerHealth.TakeDamage(newDamage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (aiHealth != null && aiHealth.TakeDamage(newDamage))
        {
            GetComponent<AIScore>().AddKill();
        }

        // Sent whenever the cure check passes, whether or not TakeDamage reported a kill.
        RpcGargoyleHit(takeDamagePlayer.name);
    }

    /// <summary>
    /// Each client finds the target by its object name and plays its hit sound; if no object has
    /// that name, nothing plays.
    /// </summary>
    [ClientRpc]
    void RpcGargoyleHit(string name)
    {
        GameObject player = GameObject.Find(name);

        if (player == null)
        {
            return;
        }

        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
        AIHealth aiHealth = player.GetComponent<AIHealth>();

        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    /// <summary>
    /// Cancels itself when the AI leaves Attack or the target leaves range, clearing the lock so
    /// Update resumes movement.
    /// </summary>
    void CheckLock()
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            isTargetLocked = false;

            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }

            return;
        }

        //if target inside of attack radius
        Vector3 offset = playerSpot.transform.position - transform.position;

        // Compares squared lengths to avoid a square root. For example, with attackRadius 2 the
        // target is locked while sqrMagnitude is below 4.
        if (offset.sqrMagnitude < attackRadius * attackRadius)
        {
            isTargetLocked = true;
        }
        else
        {
            isTargetLocked = false;

            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }
        }
    }

    /// <summary>
    /// Fleeing only applies with evolve in slot two. Without it the timer cancels itself and any
    /// Flee reverts to Attack.
    /// </summary>
    void CheckFlee() //gargoyle
    {
        if (aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO) //isn't equip evolve
        {
            if (IsInvoking("CheckFlee"))
            {
                CancelInvoke("CheckFlee");
            }

            if (aiMotion.GetAIBehavior() == AIBehavior.Flee) //change behavior
            {
                aiMotion.SetAIBehavior(AIBehavior.Attack);
            }

            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckFlee"))
            {
                CancelInvoke("CheckFlee");
            }

            return;
        }

        // Casting skips this tick but keeps the timer running.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast)
        {
            return;
        }

        // The evolve component's flee check switches Attack into flee motion; once it fails, Flee
        // returns to Attack.
        if (aiGargoyleEvolve.CheckEvolveFlee())
        {
            if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
            {
                aiMotion.SetMotionFlee();
            }
        }
        else
        {
            if (aiMotion.GetAIBehavior() == AIBehavior.Flee) //change behavior
            {
                aiMotion.SetAIBehavior(AIBehavior.Attack);
            }
        }
    }

    /// <summary>
    /// Returns true when the target is a summon that has expired or whose owner name equals this
    /// gargoyle's object name. Only the first matching summon type is examined, and a non-summon
    /// returns false. playerSpot must be non-null when this is called.
    /// </summary>
    bool CheckSummonsIgnore()
    {
        bool expired = false;
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        if (quakeTotem != null)
        {
            expired = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        }
        else if (fireTotem != null)
        {
            expired = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        }
        else if (shockTotem != null)
        {
            expired = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        }
        else if (jokerDuplication != null)
        {
            expired = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;;
        }
        else if (plantGuard != null)
        {
            expired = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        }
        else if (wolfGuard != null)
        {
            expired = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        }
        else if (bearGuard != null)
        {
            expired = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;
        }

        return expired;
    }
}
