/*
 * Runs a demon enemy's melee combat, mostly on the server. SetSpot, called while the demon
 * patrols, takes a target, switches AIMotion to Attack, starts the repeating CheckFlee poll and,
 * for a Player target, hands off to the skill component picked by the current skill slot.
 * SetAttack is called by the child AIDemonDetectAttack trigger for objects in reach; it starts the
 * CheckLock poll and fires the attack animation, whose DemonHit event deals cone damage on the
 * server and sends hit sounds to clients. Update halts or resumes the nav agent each frame and
 * drops back to Patrol when either side dies or the target is gone, an ignored summon or cloaked.
 * playerSpot and its cached components are shared by all of these, and isTargetLocked is written
 * by CheckLock and read by Update.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIDemonAttack : NetworkBehaviour
{
    public AudioClip demonAttackSound;

    /// <summary>
    /// Base melee damage; DemonHitDamage may replace it with the GargoyleEvolve-adjusted value.
    /// </summary>
    public int attackDamage;
    /// <summary>
    /// Used both as the DemonHit overlap radius and as the lock distance in CheckLock, which
    /// compares squared distances.
    /// </summary>
    public float attackRadius;
    /// <summary>
    /// Full cone width in degrees; DemonHit tests against half of it, so 120 accepts colliders less
    /// than 60 degrees off forward.
    /// </summary>
    public float attackAngle;

    /// <summary>
    /// Repeat period in seconds for both the CheckLock and CheckFlee polls.
    /// </summary>
    public float lockCheckInterval;

    /// <summary>
    /// Compared with Random.Range(0, 10), which yields 0 to 9: a Monster-tagged target is accepted
    /// only when the roll is below this, so 3 gives 30%, 0 never and 10 always.
    /// </summary>
    public int monsterSpotProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    private NavMeshAgent navMeshAgent;

    private AIMotion aiMotion;
    private AIHealth aiHealth;
    private AIEffect aiEffect;
    private AISkill aiSkill;

    private AIDemonFireNova aiDemonFireNova;
    private AIDemonFirePath aiDemonFirePath;
    private AIDemonMeteor aiDemonMeteor;

    /// <summary>
    /// True while the target is within attackRadius; Update halts the nav agent while it holds.
    /// </summary>
    private bool isTargetLocked;

    /// <summary>
    /// May hold a target that SetSpot later rejected, since it is assigned before the acceptance
    /// checks.
    /// </summary>
    private GameObject playerSpot;

    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;

    private AssassinCloak assassinCloak;
    private AIAssassinCloak aiAssassinCloak;

    /// <summary>
    /// Caches sibling components once; every other method assumes these references are set.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        navMeshAgent = GetComponent<NavMeshAgent>();

        aiMotion = GetComponent<AIMotion>();
        aiHealth = GetComponent<AIHealth>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        aiDemonFireNova = GetComponent<AIDemonFireNova>();
        aiDemonFirePath = GetComponent<AIDemonFirePath>();
        aiDemonMeteor = GetComponent<AIDemonMeteor>();

        isTargetLocked = false;
    }

    [ServerCallback]
    private void Update()
    {
        // Only the server drives AI state; clients return here.
        if (!NetworkServer.active)
            return;

        // Mirrors whether animator layer 0 is in the Attack state into AIMotion every frame.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // The agent is resumed as soon as none of these hold, so no other code needs to restart it
        // after a lock, cast or meteor wait ends.
        if (isTargetLocked
            || aiMotion.GetAIBehavior() == AIBehavior.Cast
            || CheckCurrentAnimatorState("FireNova")
            || CheckCurrentAnimatorState("Meteor")
            || aiDemonMeteor.CheckWaitMeteor())
            aiMotion.StopNavMeshAgent();
        else
            aiMotion.ResumeNavMeshAgent();

        // Target upkeep only matters while attacking or fleeing; in Patrol, SetSpot picks targets
        // instead.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee)
            return;

        // Checks run in order and the first match returns to Patrol, which also reopens SetSpot
        // for a new target.
        if (aiEffect.CheckDead())
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if (playerSpotEffect != null && playerSpotEffect.CheckDead())
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
            navMeshAgent.SetDestination(playerSpot.transform.position);
    }

    private void OnTriggerStay(Collider other)
    {
        // This is a trigger detection. However, there are no statements for trigger detection here.
    }

    public void SetSpot(GameObject spotGO)
    {
        // Targets are accepted only while patrolling; cached components are re-read only when the
        // object changes.
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
            return;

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

        if (playerSpot != null && playerSpot.CompareTag("Monster"))
        {
            // Example: with monsterSpotProbability 3, a roll of 2 proceeds and a roll of 5 rejects
            // the target.
            if (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())
                return;
        }

        if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            return;

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // IsInvoking keeps repeated calls from stacking several CheckFlee polls.
        if (!IsInvoking("CheckFlee"))
            InvokeRepeating("CheckFlee", 0.0f, lockCheckInterval);

        if (playerSpot.CompareTag("Player")) // AI Demon doesn't cast skill to another AI
        {
            // Only one skill component is consulted, chosen by the current slot; other slot values
            // start no skill.
            int currentSlot = aiSkill.GetSkillSlot();

            if (currentSlot == Constants.SKILL_SLOT_ZERO)
                aiDemonFireNova.CheckCastFireNova(playerSpot);
            else if (currentSlot == Constants.SKILL_SLOT_ONE)
                aiDemonFirePath.CheckCastFirePath();
            else if (currentSlot == Constants.SKILL_SLOT_TWO)
                aiDemonMeteor.CheckCastMeteor(playerSpot);
        }
    }

    public void SetAttack(GameObject attackGO)
    {
        // Ignores anything in the trigger that is not the current target, and does nothing unless
        // in Attack.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
            return;

        if (attackGO == playerSpot)
        {
            // Check if you have locked your target.
            if (!IsInvoking("CheckLock"))
                InvokeRepeating("CheckLock", 0.0f, lockCheckInterval);

            // A new attack starts only from Idle or Move, so triggers are not stacked mid-swing;
            // stun blocks it, cramp only blocks turning.
            if ((CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")))
            {
                if (!aiEffect.CheckStun())
                {
                    Vector3 directionObject = playerSpot.transform.position - transform.position;

                    if (!aiEffect.CheckCramp())
                        transform.rotation = Quaternion.LookRotation(directionObject);

                    Animating();

                    // Set at once so AIMotion sees the attack before the animator state changes.
                    aiMotion.SetMotionAttack(true);
                }
            }
        }
    }

    private bool CheckCurrentAnimatorState(string name)
    {
        // Reads only layer 0; the name must match the state name exactly.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    private void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    // This is called by an animation event.
    private void DemonHit()
    {
        // Clears any IsAttacking trigger set during the swing so the attack does not replay on its
        // own.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if (aiEffect.CheckDead())
            return;

        // Sound plays wherever the animation event fires; the damage below runs only on the
        // server.
        audioSource.clip = demonAttackSound;
        audioSource.Play();

        if (!isServer)
            return;

        // Every collider in the sphere is handled separately, except those on the demon's own
        // object.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, attackRadius);
        for (int nCounter = 0; nCounter < hitColliders.Length; ++nCounter)
        {
            if (hitColliders[nCounter].gameObject != gameObject)
            {
                Vector3 directionObject = hitColliders[nCounter].transform.position - transform.position;

                if (Vector3.Angle(transform.forward, directionObject) < attackAngle / 2.0f)
                {
                    // Player-tagged hits take damage; Monster-tagged hits only matter if they
                    // carry a summon component handled by CheckSummons.
                    if (hitColliders[nCounter].CompareTag("Player"))
                        DemonHitDamage(hitColliders[nCounter].gameObject);
                    else if (hitColliders[nCounter].CompareTag("Monster"))
                        CheckSummons(hitColliders[nCounter].gameObject);
                }
            }
        }
    }

    private void CheckSummons(GameObject checkObj)
    {
        if (checkObj == null)
            return;

        // The first matching component wins; the three guard types are expired with the CHANGE
        // argument.
        if (checkObj.GetComponent<QuakeTotem>() != null)
            checkObj.GetComponent<QuakeTotem>().SetExpired();
        else if (checkObj.GetComponent<FireTotem>() != null)
            checkObj.GetComponent<FireTotem>().SetExpired();
        else if (checkObj.GetComponent<ShockTotem>() != null)
            checkObj.GetComponent<ShockTotem>().SetExpired();
        else if (checkObj.GetComponent<JokerDuplication>() != null)
            checkObj.GetComponent<JokerDuplication>().SetExpired();
        else if (checkObj.GetComponent<PlantGuard>() != null)
            checkObj.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        else if (checkObj.GetComponent<WolfGuard>() != null)
            checkObj.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        else if (checkObj.GetComponent<BearGuard>() != null)
            checkObj.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
    }

    private void DemonHitDamage(GameObject takeDamagePlayer)
    {
        GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();

        // An active cure cancels both the damage and the hit-sound RPC.
        if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
            return;

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        // This local shadows the aiHealth field, which is the demon's own health.
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();

        int finalAttackDamage = attackDamage;

        GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();

        // The evolve check gets true here, while FireNova passes false for the same call.
        if (gargoyleEvolve != null)
            finalAttackDamage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        else if (aiGargoyleEvolve != null)
            finalAttackDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);

        // A TakeDamage result of true credits a kill to this demon's AIScore; PlayerHealth is
        // checked before AIHealth.
        if (playerHealth != null && playerHealth.TakeDamage(finalAttackDamage))
            GetComponent<AIScore>().AddKill();
        else if (aiHealth != null && aiHealth.TakeDamage(finalAttackDamage))
            GetComponent<AIScore>().AddKill();

        // Sent by object name, so the client finds the target with GameObject.Find.
        RpcDemonHit(takeDamagePlayer.name);
    }

    [ClientRpc]
    private void RpcDemonHit(string name)
    {
        // If no object with the name is found, no sound is played.
        GameObject takeDamagePlayer = GameObject.Find(name);

        if (takeDamagePlayer == null)
            return;

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();

        if (playerHealth != null)
            playerHealth.PlayHitSound();
        else if (aiHealth != null)
            aiHealth.PlayHitSound();
    }

    private void CheckLock()
    {
        // Leaving Attack clears the lock and stops the poll.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            isTargetLocked = false;

            if (IsInvoking("CheckLock"))
                CancelInvoke("CheckLock");

            return;
        }

        // Check target is locked.
        if ((playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius)
            isTargetLocked = true;
        else
        {
            isTargetLocked = false;

            if (IsInvoking("CheckLock"))
                CancelInvoke("CheckLock");
        }
    }

    private void CheckFlee()
    {
        // Flee logic applies only while the BURNING_PATH slot is active; otherwise a fleeing demon
        // returns to Attack and the poll ends.
        if (aiSkill.GetSkillSlot() != (int)EnumSet.AISkillState.BURNING_PATH)
        {
            if (IsInvoking("CheckFlee"))
                CancelInvoke("CheckFlee");

            if (aiMotion.GetAIBehavior() == AIBehavior.Flee)
                aiMotion.SetAIBehavior(AIBehavior.Attack);

            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckFlee"))
                CancelInvoke("CheckFlee");

            return;
        }

        // A cast in progress is left alone; the poll tries again next interval.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast)
            return;

        PlayerHealth playerHealth = playerSpot.GetComponent<PlayerHealth>();
        AIHealth aiHealth = playerSpot.GetComponent<AIHealth>();

        // Compares the target's health scale with the demon's own; e.g. target 0.8 against own 0.5
        // makes the demon flee.
        if ((playerHealth != null && playerHealth.GetHealthScale() > this.aiHealth.GetHealthScale())
            || (aiHealth != null && aiHealth.GetHealthScale() > this.aiHealth.GetHealthScale()))
        {
            if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
                aiMotion.SetMotionFlee();
        }
        else if (aiMotion.GetAIBehavior() == AIBehavior.Flee)
            aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    private bool CheckSummonsIgnore()
    {
        // Stays false for targets with no summon component, so ordinary monsters are not ignored.
        bool ignoreSpot = false;

        // Requires a non-null playerSpot; both callers check this first.
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();

        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();

        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        // Only the first matching summon type is checked; it is ignored if expired or owned by an
        // object named like this demon.
        if (quakeTotem != null)
            ignoreSpot = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        else if (fireTotem != null)
            ignoreSpot = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        else if (shockTotem != null)
            ignoreSpot = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        else if (jokerDuplication != null)
            ignoreSpot = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
        else if (plantGuard != null)
            ignoreSpot = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        else if (wolfGuard != null)
            ignoreSpot = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        else if (bearGuard != null)
            ignoreSpot = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;

        return ignoreSpot;
    }
}
