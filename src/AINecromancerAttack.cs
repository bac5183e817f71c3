/*
 * Drives the necromancer's target handling on the server: a spot offered through SetSpot moves it
 * from Patrol to Attack, Update chases that spot and falls back to Patrol when the spot dies,
 * cloaks, disappears or is an ignored summon, and SetAttack faces the target and fires the attack
 * trigger once CheckAim reports a clear line to it. CheckAim runs on a repeating timer and writes
 * isTargetLocked, which Update uses to halt the nav agent and which AINecromancerDeathBall reads
 * through GetTargetLocked. For Player spots, SetSpot also starts the skill checker of the
 * component that matches the current skill slot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AINecromancerAttack : NetworkBehaviour
{
    public AudioClip necromancerAttackSound;
    public GameObject darkBall;
    public Transform shootPoint;
    /// <summary>
    /// Maximum ray length in CheckAim; a spot farther than this is never locked even with nothing
    /// in the way.
    /// </summary>
    public float aimCheckRange;
    /// <summary>
    /// Seconds between CheckAim runs; the repeat starts on the first SetAttack for the current spot
    /// and cancels itself once the spot is gone or behavior leaves Attack.
    /// </summary>
    public float aimCheckInterval;
    /// <summary>
    /// Distance the aim ray's origin is moved from this object toward the target before its height
    /// is set to shootPoint's height.
    /// </summary>
    public float aimOffset;
    /// <summary>
    /// Chance out of 10 of engaging a Monster spot: Random.Range(0, 10) gives 0 to 9 and the spot
    /// is dropped when the roll is &gt;= this value, so 3 engages on rolls 0, 1 and 2.
    /// </summary>
    public int monsterSpotProbability;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    NavMeshAgent navMeshAgent;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    AINecromancerDispatch aiNecromancerDispatch;
    AINecromancerDarkTrap aiNecromancerDarkTrap;
    AINecromancerDeathBall aiNecromancerDeathBall;
    /// <summary>
    /// True only while the latest CheckAim ray hit the spot itself; while true the nav agent is
    /// halted so the necromancer stands and shoots.
    /// </summary>
    bool isTargetLocked;

    /// <summary>
    /// The spot and the four components below are cached together in SetSpot and are replaced only
    /// when a different object is offered.
    /// </summary>
    GameObject playerSpot;
    PlayerEffect playerSpotEffect;
    AIEffect aiSpotEffect;
    AssassinCloak assassinCloak;
    AIAssassinCloak aiAssassinCloak;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiNecromancerDispatch = GetComponent<AINecromancerDispatch>();
        aiNecromancerDarkTrap = GetComponent<AINecromancerDarkTrap>();
        aiNecromancerDeathBall = GetComponent<AINecromancerDeathBall>();
        isTargetLocked = false;
    }

    [ServerCallback]
    void Update()
    {
        // Keeps AIMotion's attack flag matching the animator, so it clears by itself once the
        // Attack state ends.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // Movement is halted while aimed or while any of the three skill animations or the Cast
        // behavior is active, and resumes as soon as none of these hold.
        if (isTargetLocked ||
            aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            CheckCurrentAnimatorState("Dispatch") ||
            CheckCurrentAnimatorState("DarkTrap") ||
            CheckCurrentAnimatorState("DeathBall"))
        {
            aiMotion.StopNavMeshAgent();
        }
        else
        {
            aiMotion.ResumeNavMeshAgent();
        }

        // In Patrol and Cast the spot is not re-evaluated; a cast returns to Attack through its
        // own spawn method.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee)
            return;

        // Each branch below that sets Patrol drops the current target, and a later SetSpot can
        // then pick a new one.
        if (aiEffect.CheckDead())
        {
            // Reset for down shortly before death by already spot's dispatch. 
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
        else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
        {
            // A destroyed spot compares equal to null here, and a Monster spot that is an expired
            // summon or one owned by this necromancer is dropped as well.
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
        {
            // Only Attack chases; in Flee no destination is set here.
            navMeshAgent.SetDestination(playerSpot.transform.position);
        }
    }

    void OnTriggerStay(Collider other)
    {
    }

    /// <summary>
    /// Accepts a new target only while patrolling, so a necromancer already attacking or casting
    /// keeps its current spot.
    /// </summary>
    public void SetSpot(GameObject spotGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
            return;

        // A different spot also replaces all cached components; any of them may be null when the
        // object lacks that component.
        if (playerSpot != spotGO)
        {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
            return;

        if (aiSpotEffect != null && aiSpotEffect.CheckDead())
            return;

        // Example: with monsterSpotProbability 3, a roll of 5 ignores the monster this call, while
        // a roll of 1 engages it unless it is an ignored summon.
        if (playerSpot != null && playerSpot.CompareTag("Monster") && (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore()))
            return;

        if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            return;

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // Only Player spots start a skill checker; Monster spots are fought with the basic attack
        // alone.
        if (playerSpot.CompareTag("Player"))
        {
            int skillSlot = aiSkill.GetSkillSlot();

            if (skillSlot == Constants.SKILL_SLOT_ZERO)
                aiNecromancerDispatch.CheckCastDispatch(playerSpot);
            else if (skillSlot == Constants.SKILL_SLOT_ONE)
                aiNecromancerDarkTrap.CheckCastDarkTrap(playerSpot);
            else if (skillSlot == Constants.SKILL_SLOT_TWO)
                aiNecromancerDeathBall.CheckCastDeathBall(playerSpot);
        }
    }

    public void SetAttack(GameObject attackGO)
    {
        // Called repeatedly by the detection trigger; it acts only in Attack and only for the
        // current spot, not for other objects inside the trigger.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
            return;

        if (attackGO == playerSpot)
        {
            // Starts at once with no delay, so the lock can be set from the next check onward.
            if (!IsInvoking("CheckAim"))
                InvokeRepeating("CheckAim", 0.0f, aimCheckInterval);

            if (isTargetLocked)
            {
                // Triggering only from Idle or Move keeps the trigger from being set again while
                // an attack or skill animation is still playing.
                if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
                {
                    // Pending for casting skill.
                    if (!aiEffect.CheckStun())
                    {
                        Vector3 attackDirection = playerSpot.transform.position - transform.position;

                        // Prevent fighter stopping attacking in changes from chase to attack. 
                        if (!aiEffect.CheckCramp())
                            transform.rotation = Quaternion.LookRotation(attackDirection);

                        // All clients call animator interface.
                        Animating();
                        aiMotion.SetMotionAttack(true);
                    }
                }
            }
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    void Animating()
    {
        // All clients call animator interface.
        networkAnimator.SetTrigger("IsAttacking");
    }

    /// <summary>
    /// Runs on every instance so each plays the sound and clears the trigger, but only the server
    /// creates and spawns the projectile, tagged with this object's name as owner.
    /// </summary>
    void DarkAttack()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = necromancerAttackSound;
        audioSource.Play();

        if (!isServer)
            return;

        GameObject darkBallGO = Instantiate(darkBall, shootPoint.position, shootPoint.rotation) as GameObject;
        DarkBall darkBallScript = darkBallGO.GetComponent<DarkBall>();
        darkBallScript.SetOwner(transform.name);

        NetworkServer.Spawn(darkBallGO);
    }

    void CheckAim()
    {
        // Losing the spot or leaving Attack clears the lock and stops the repeat, and SetAttack
        // restarts it for the next target.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null)
        {
            isTargetLocked = false;

            if (IsInvoking("CheckAim"))
                CancelInvoke("CheckAim");

            return;
        }

        Vector3 attackDirection = playerSpot.transform.position - transform.position;
        Vector3 aimOffsetVector = attackDirection.normalized * aimOffset;
        Vector3 aimSourcePosition = transform.position + aimOffsetVector;
        // Origin height comes from shootPoint, but the direction still points at the target's
        // position, so the ray slopes toward it.
        aimSourcePosition.y = shootPoint.position.y;
        bool isAimed = false;
        Ray ray = new Ray();

        ray.origin = aimSourcePosition;
        ray.direction = attackDirection;

        RaycastHit hit;

        // Only the first collider hit counts and it must be on the spot object itself, so a wall
        // or another unit in between leaves the target unlocked.
        if (Physics.Raycast(ray, out hit, aimCheckRange) && playerSpot != null && hit.collider.gameObject == playerSpot)
            isAimed = true;

        isTargetLocked = isAimed;
    }

    public void SetFleeBegin(GameObject gameObj)
    {
        // Flee is entered only from Attack and only for the current spot.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
            return;

        if (gameObj == playerSpot)
            aiMotion.SetMotionFlee();
    }

    public void SetFleeOver(GameObject gameObj)
    {
        // Leaving flee for the current spot returns straight to Attack, and Update then resumes
        // the chase.
        if (aiMotion.GetAIBehavior() != AIBehavior.Flee)
            return;

        if (gameObj == playerSpot)
            aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    public bool GetTargetLocked()
    {
        return isTargetLocked;
    }

    /// <summary>
    /// Checks summon types in a fixed order and only the first component found decides; a summon is
    /// ignored when expired or when its owner name equals this object's name, and a spot with none
    /// of these components is never ignored.
    /// </summary>
    bool CheckSummonsIgnore()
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
            isIgnore = (quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name);
        else if (fireTotem != null)
            isIgnore = (fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name);
        else if (shockTotem != null)
            isIgnore = (shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name);
        else if (jokerDuplication != null)
            isIgnore = (jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name);
        else if (plantGuard != null)
            isIgnore = (plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name);
        else if (wolfGuard != null)
            isIgnore = (wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name);
        else if (bearGuard != null)
            isIgnore = (bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name);

        return isIgnore;
    }
}
