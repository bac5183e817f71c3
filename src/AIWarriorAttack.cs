/*
 * Drives a networked warrior monster's melee behaviour on the server, moving it between Patrol and
 * Attack through AIMotion. SetSpot proposes a target while patrolling, caches that target's effect
 * and cloak components, and may start the charge or roar skill. Each frame, Update stops or
 * resumes the NavMeshAgent and, in Attack, either chases the target or drops back to Patrol once
 * the target is dead, cloaked or an ignorable summon. SetAttack turns the warrior to face the
 * target and fires the attack animation, then starts CheckLock polling. Hit applies damage inside
 * a cone, and RpcHit plays the victim's hit sound on clients.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorAttack : NetworkBehaviour
{
    public AudioClip warriorAttackSound;                // Warrior Monster Attack Sound

    public int attackDamage;                            // Damage To Enemy
    public float attackRadius;                          // Attack Range
    public float attackAngle;                           // Attack Angle
    public float lockCheckInterval;                     // Target Lock Interval (Sec)

    /// <summary>
    /// Chance out of ten that a monster-tagged target is accepted in SetSpot. For example, 3 lets
    /// rolls 0 to 2 of Random.Range(0, 10) through, which is 30%.
    /// </summary>
    public int monsterSpotProbability;
    
    private AudioSource audioSource;                    // Attack AudioSource

    private NetworkAnimator networkAnimator;            // Monster NetworkAnimator (Set On Client)
    private NavMeshAgent navMeshAgent;                  // Monster NavMeshAgent
    private AIMotion aiMotion;                          // Monster Motion
    private AIEffect aiEffect;                          // Monster Effect
    private AISkill aiSkill;
    private AIWarriorCharge aiWarriorCharge;    
    private AIWarriorRoar aiWarriorRoar;
    
    /// <summary>
    /// Set by CheckLock while the target is within attackRadius; while true, Update keeps the
    /// NavMeshAgent stopped so the warrior holds position to swing.
    /// </summary>
    private bool isTargetLocked;                        // Check Is Target Locked (Hit)
    /// <summary>
    /// Current target, set only in SetSpot; the four fields below are its cached components, and
    /// any of them may be null.
    /// </summary>
    private GameObject playerSpot;
    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;

    private AssassinCloak assassinCloak;
    private AIAssassinCloak aiAssassinCloak;

    public override void PreStartClient ()
    {
        audioSource = GetComponent <AudioSource> ();
        networkAnimator = GetComponent <NetworkAnimator> ();
        navMeshAgent = GetComponent <NavMeshAgent> ();
        aiMotion = GetComponent <AIMotion> ();
        aiEffect = GetComponent <AIEffect> ();
        aiSkill = GetComponent <AISkill> ();
        aiWarriorCharge = GetComponent<AIWarriorCharge>();
        aiWarriorRoar = GetComponent<AIWarriorRoar>();

        isTargetLocked = false;
    }

    [ServerCallback]
    void Update ()
    {
        if(!NetworkServer.active)
            return;

        // Attack motion follows the animator state every frame, so the true set in SetAttack lasts
        // only until the Attack state ends.
        aiMotion.SetMotionAttack (CheckCurrentAnimatorState ("Attack"));

		// Movement is halted while locked on, while a Cast is running with no charge active, and
		// during the Roar or Counter states; otherwise the agent is resumed.
		if (isTargetLocked || (aiMotion.GetAIBehavior () == AIBehavior.Cast && aiWarriorCharge.GetChargeExpired()) || CheckCurrentAnimatorState("Roar") || CheckCurrentAnimatorState("Counter"))
            aiMotion.StopNavMeshAgent ();
        else
            aiMotion.ResumeNavMeshAgent ();

        if (aiMotion.GetAIBehavior () != AIBehavior.Attack)
            return;

        if (aiEffect.CheckDead () == true) {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
            return;
        }
        
        if (playerSpotEffect != null) {
            if (playerSpotEffect.CheckDead()) {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }
        }

        if (aiSpotEffect != null)
        {
            if (aiSpotEffect.CheckDead())
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }    
        }

        // Short-circuit order keeps CheckSummonsIgnore from running on a null target. It drops
        // monster targets that are expired summons or summons owned by this warrior.
        if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore())) {
            aiMotion.SetAIBehavior (AIBehavior.Patrol);
            return;   
        }

        if (assassinCloak != null)
        {
            if (assassinCloak.CheckCloaking())
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }
        }

        if (aiAssassinCloak != null)
        {
            if (aiAssassinCloak.CheckCloaking())
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }
        }

        // Every exit condition passed, so the chase target is refreshed each frame to follow a
        // moving target.
        navMeshAgent.SetDestination (playerSpot.transform.position);
    }

    private void OnTriggerStay (Collider other)
    {
    }

    public void SetSpot (GameObject spotGO)
    {
        // New targets are only taken while patrolling, so a target already being fought is not
        // replaced.
        if (aiMotion.GetAIBehavior () != AIBehavior.Patrol)
            return;

        // Components are looked up only when the target changes, which avoids repeated
        // GetComponent calls for the same object.
        if (playerSpot != spotGO) {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        if (playerSpotEffect != null)
        {
            if (playerSpotEffect.CheckDead())
                return;   
        }

        if (aiSpotEffect != null)
        {
            if (aiSpotEffect.CheckDead())
                return;
        }

        if (playerSpot != null && playerSpot.CompareTag("Monster"))
        {
            // A monster target must pass the monsterSpotProbability roll and must not be an
            // ignorable summon.
            if (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())
                return;
        }

        if (assassinCloak != null)
        {
            if (assassinCloak.CheckCloaking())
                return;
        }

        if (aiAssassinCloak != null)
        {
            if (aiAssassinCloak.CheckCloaking())
                return;
        }

        aiMotion.SetAIBehavior (AIBehavior.Attack);

        // Skills are only attempted against Player-tagged targets; the active skill slot picks
        // charge (slot zero) or roar (slot one).
        if (playerSpot.CompareTag("Player"))
        {
            int activeSkillSlot = aiSkill.GetSkillSlot();

            if (activeSkillSlot == Constants.SKILL_SLOT_ZERO)
            {
                aiWarriorCharge.CheckCastCharge(playerSpot);
            }
            else if (activeSkillSlot == Constants.SKILL_SLOT_ONE)
            {
                aiWarriorRoar.CheckCastRoar(playerSpot);
            }
        }
    }

    public void SetAttack (GameObject attackGO)
    {
        // Swings are only started against the current target and only in Attack behaviour.
        if (aiMotion.GetAIBehavior () != AIBehavior.Attack)
            return;

        if (attackGO == playerSpot) {
            // The repeating lock check is started once; CheckLock cancels itself when the target
            // leaves range or Attack ends, and the next SetAttack starts it again.
            if(!IsInvoking("CheckLock"))
                InvokeRepeating ("CheckLock", 0f, lockCheckInterval);

            // A new swing starts only from Idle or Move, so an attack in progress is not
            // restarted. Stun blocks the swing, while cramp blocks only the turn toward the
            // target.
            if (CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move")) {
                if (!aiEffect.CheckStun ()) {
                    Vector3 rotateVector = playerSpot.transform.position - transform.position;

                    if (!aiEffect.CheckCramp ())
                        transform.rotation = Quaternion.LookRotation (rotateVector);

                    Animating ();
                    aiMotion.SetMotionAttack (true);
                }
            }
        }
    }

    // Check Animator State
    private bool CheckCurrentAnimatorState (string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
    }
	
    // Trigger Animation
    private void Animating ()
    {
        networkAnimator.SetTrigger ("IsAttacking");
    }

    private void Hit ()
    {
        // The trigger is cleared on impact so a trigger set again during the swing does not chain
        // a second attack.
        networkAnimator.animator.ResetTrigger ("IsAttacking");

        if (aiEffect.CheckDead ())
            return;

        // The sound plays wherever Hit runs; damage and summon handling below happen on the server
        // only.
        audioSource.clip = warriorAttackSound;
        audioSource.Play ();

        if (!isServer)
            return;

        Collider [] attackZone = Physics.OverlapSphere (transform.position, attackRadius);

        for (int i = 0; i < attackZone.Length; i++)
        {
            if (attackZone[i].gameObject != gameObject) {
                Vector3 attackUnitVector = attackZone [i].transform.position - transform.position;

                // Only targets inside a cone centred on the facing direction are hit. For example,
                // attackAngle 90 accepts targets up to 45 degrees either side of forward.
                if (Vector3.Angle (transform.forward, attackUnitVector) < attackAngle / 2) {
                    // Player-tagged objects may carry either PlayerHealth or AIHealth, and both
                    // are handled. An active GargoyleCure of either kind makes the target immune
                    // to the hit.
                    if (attackZone[i].CompareTag("Player"))
                    {
                        GargoyleCure playerGargoyleCure = attackZone[i].GetComponent<GargoyleCure>();
                        AIGargoyleCure aiGargoyleCure = attackZone[i].GetComponent<AIGargoyleCure>();

                        if ((playerGargoyleCure != null && playerGargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
                            continue;

                        // Base damage is replaced by the evolve component's result when the target
                        // has one.
                        int getDamage = attackDamage;

                        GargoyleEvolve gargoyleEvolve = attackZone[i].GetComponent<GargoyleEvolve>();
                        AIGargoyleEvolve aiGargoyleEvolve = attackZone[i].GetComponent<AIGargoyleEvolve>();

                        if (gargoyleEvolve != null) {
                            getDamage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
                        } else if (aiGargoyleEvolve != null)  {
                            getDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
                        }

                       PlayerHealth playerHealth = attackZone [i].GetComponent <PlayerHealth> ();
                       AIHealth aiHealth = attackZone[i].GetComponent<AIHealth>();

						// A true result from TakeDamage is credited as a kill to this warrior's
						// AIScore.
						if (playerHealth != null && playerHealth.TakeDamage (getDamage))
                            GetComponent <AIScore> ().AddKill ();
                        else if (aiHealth != null && aiHealth.TakeDamage (getDamage))
                            GetComponent <AIScore> ().AddKill ();

                        // Clients are told the victim's object name, which RpcHit resolves with a
                        // name lookup.
                        RpcHit(attackZone[i].name);
                    }
                    else if (attackZone[i].CompareTag("Monster"))
                    {
                        if(attackZone[i].GetComponent<QuakeTotem>() != null)
                            attackZone[i].GetComponent<QuakeTotem>().SetExpired();
                        else if(attackZone[i].GetComponent<FireTotem>() != null)
                            attackZone[i].GetComponent<FireTotem>().SetExpired();
                        else if(attackZone[i].GetComponent<ShockTotem>() != null)
                            attackZone[i].GetComponent<ShockTotem>().SetExpired();
                        else if(attackZone[i].GetComponent<JokerDuplication>() != null)
                            attackZone[i].GetComponent<JokerDuplication>().SetExpired();
                        else if (attackZone[i].GetComponent<PlantGuard>() != null)
                            attackZone[i].GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                        else if (attackZone[i].GetComponent<WolfGuard>() != null)
                            attackZone[i].GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                        else if (attackZone[i].GetComponent<BearGuard>() != null)
                            attackZone[i].GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                    }
                }
            }           
        }
    }

    [ClientRpc]
    void RpcHit(string name)
    {
        // On each client, a victim with no object of that name is skipped; PlayerHealth takes
        // priority over AIHealth for the sound.
        GameObject player = GameObject.Find(name);

        if (player == null)
            return;

        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
        AIHealth aiHealth = player.GetComponent<AIHealth>();

        if (playerHealth != null)
            playerHealth.PlayHitSound();
        else if (aiHealth != null)
            aiHealth.PlayHitSound();
    }

    void CheckLock ()
    {
        // Leaving Attack unlocks the warrior and stops the polling.
        if (aiMotion.GetAIBehavior () != AIBehavior.Attack) {
            isTargetLocked = false;

            if (IsInvoking ("CheckLock"))
                CancelInvoke ("CheckLock");

            return;
        }

        // Squared distances avoid a square root. For example, attackRadius 2 locks when
        // sqrMagnitude is below 4.
        if ((playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius) {
            isTargetLocked = true;
        } else {
            isTargetLocked = false; 

            if (IsInvoking ("CheckLock"))
                CancelInvoke ("CheckLock");
        }
    }

    /// <summary>
    /// Checks only the first summon component found, in a fixed order. It returns true when that
    /// summon is expired or its owner name equals this warrior's name. A target with none of these
    /// components returns false, so it stays a valid target.
    /// </summary>
    private bool CheckSummonsIgnore()
    {
        bool isIgnore = false;
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        if (quakeTotem != null)
        {
            isIgnore = quakeTotem.GetExpired() || (quakeTotem.GetOwner() == gameObject.name);
        }
        else if (fireTotem != null)
        {
            isIgnore = fireTotem.GetExpired() || (fireTotem.GetOwner() == gameObject.name);
        }
        else if (shockTotem != null)
        {
            isIgnore = shockTotem.GetExpired() || (shockTotem.GetOwner() == gameObject.name);
        }
        else if (jokerDuplication != null)
        {
            isIgnore = jokerDuplication.GetExpired() || (jokerDuplication.GetOwner() == gameObject.name);
        }
        else if (plantGuard != null)
        {
            isIgnore = plantGuard.GetExpired() || (plantGuard.GetOwner() == gameObject.name);
        }
        else if (wolfGuard != null)
        {
            isIgnore = wolfGuard.GetExpired() || (wolfGuard.GetOwner() == gameObject.name);
        }
        else if (bearGuard != null)
        {
            isIgnore = bearGuard.GetExpired() || (bearGuard.GetOwner() == gameObject.name);
        }

        return isIgnore;
    }
}
