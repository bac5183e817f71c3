/*
 * Runs the huntress monster's combat on the server: taking a target, chasing it, aiming and
 * shooting arrows. The detection triggers feed SetSpot, SetAttack and the flee calls. SetSpot
 * switches AIMotion from Patrol to Attack and may start a summon checker. SetAttack starts the
 * repeating CheckAim raycast, and its isTargetLocked result gates the attack trigger. Each frame
 * Update stops or resumes the nav agent, and falls back to Patrol when the target dies,
 * disappears, cloaks or turns out to be an ignorable summon.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Control how monster attack
public class AIHuntressAttack : NetworkBehaviour
{
    public AudioClip huntressAttackSound;
    public GameObject arrowInstance;
    public Transform shootPoint;

    public float attackForce;
    public float aimCheckRange;
    public float aimCheckInterval;
    /// <summary>
    /// Distance the aim ray's start is moved from this object toward the target, so colliders right
    /// at the start of the ray are not hit.
    /// </summary>
    public float aimOffset;
    /// <summary>
    /// Chance out of 10 of taking a Monster-tagged target. Random.Range(0, 10) gives 0 to 9, so a
    /// value of 3 passes on 0, 1 or 2, which is 30 percent, and 0 never takes monsters. Players
    /// skip this roll.
    /// </summary>
    public int monsterSpotProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private NavMeshAgent navMeshAgent;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIHuntressSummonPlant aiHuntressSummonPlant;
    private AIHuntressSummonWolf aiHuntressSummonWolf;
    private AIHuntressSummonBear aiHuntressSummonBear;

    /// <summary>
    /// Set only by CheckAim: true while the last aim ray hit the target directly. While it is true,
    /// Update keeps the nav agent stopped.
    /// </summary>
    private bool isTargetLocked;
    /// <summary>
    /// The target and, below, its components, which SetSpot refreshes only when the target object
    /// changes; any of them may be null.
    /// </summary>
    private GameObject playerSpot;
    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;
    private AssassinCloak assassinCloak;
    private AIAssassinCloak aiAssassinCloak;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiHuntressSummonPlant = GetComponent<AIHuntressSummonPlant>();
        aiHuntressSummonWolf = GetComponent<AIHuntressSummonWolf>();
        aiHuntressSummonBear = GetComponent<AIHuntressSummonBear>();

        isTargetLocked = false;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Mirrors whether the base layer is in the Attack state into AIMotion every frame,
        // overwriting the flag that SetAttack sets.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        if (isTargetLocked == true
            || aiMotion.GetAIBehavior() == AIBehavior.Cast
            || CheckCurrentAnimatorState("SummonPlant")
            || CheckCurrentAnimatorState("SummonWolf")
            || CheckCurrentAnimatorState("SummonBear"))
        {
            aiMotion.StopNavMeshAgent();
        }
        else
        {
            aiMotion.ResumeNavMeshAgent();
        }

        if (aiMotion.GetAIBehavior() != AIBehavior.Attack
            && aiMotion.GetAIBehavior() != AIBehavior.Flee)
        {
            return;
        }

        // Any of these falls back to Patrol, which lets SetSpot take a new target and makes
        // CheckAim cancel itself. The playerSpot null test comes before CheckSummonsIgnore, which
        // reads that object's components.
        if (aiEffect.CheckDead() == true)
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (playerSpotEffect != null && playerSpotEffect.CheckDead() == true)
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead() == true)
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (playerSpot == null
                 || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (assassinCloak != null && assassinCloak.CheckCloaking() == true
                 || aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())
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

    public void SetSpot(GameObject spotGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
        {
            return;
        }

        // The target is swapped before the checks below, so a rejected object stays cached as
        // playerSpot while the huntress remains in Patrol.
        if (playerSpot != spotGO)
        {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        if (playerSpotEffect != null && playerSpotEffect.CheckDead() == true)
        {
            return;
        }
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead() == true)
        {
            return;
        }

        // Monsters need the roll and must not be ignorable summons, such as this huntress's own
        // guards; dead or cloaked targets are rejected either way.
        if (playerSpot != null && playerSpot.CompareTag("Monster"))
        {
            if (Random.Range(0, 10) >= monsterSpotProbability
                || CheckSummonsIgnore())
            {
                return;
            }
        }

        if (assassinCloak != null && assassinCloak.CheckCloaking() == true
            || aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())
        {
            return;
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // Only a player target starts the summon checker that matches AISkill's current slot; any
        // other slot value starts none.
        if (playerSpot.CompareTag("Player"))
        {
            int skillSlot = aiSkill.GetSkillSlot();

            if (skillSlot == (int)AISkillSlot.Plant)
            {
                aiHuntressSummonPlant.CheckCastSummonPlant();
            }
            else if (skillSlot == (int)AISkillSlot.Wolf)
            {
                aiHuntressSummonWolf.CheckCastSummonWolf();
            }
            else if (skillSlot == (int)AISkillSlot.Bear)
            {
                aiHuntressSummonBear.CheckCastSummonBear();
            }
        }
    }

    public void SetAttack(GameObject attackGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (attackGO == playerSpot)
        {
            // Starts one repeating aim check with no initial delay; later calls made while it runs
            // leave it alone.
            if (IsInvoking("CheckAim") == false)
            {
                InvokeRepeating("CheckAim", 0f, aimCheckInterval);
            }

            // The attack starts only with a locked aim, while the animator is in Idle or Move so a
            // running attack is not restarted, and while not stunned. A cramp still allows the
            // attack but keeps the current facing.
            if (isTargetLocked == true)
            {
                if (CheckCurrentAnimatorState("Idle") == true
                    || CheckCurrentAnimatorState("Move") == true)
                {
                    if (aiEffect.CheckStun() == false)
                    {
                        Vector3 direction = playerSpot.transform.position - transform.position;

                        if (aiEffect.CheckCramp() == false)
                        {
                            transform.rotation = Quaternion.LookRotation(direction);
                        }

                        Animating();
                        aiMotion.SetMotionAttack(true);
                        aiMotion.StopNavMeshAgent();
                    }
                }
            }
        }
    }

    private bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    private void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    /// <summary>
    /// Runs on every instance: the trigger reset and the sound happen everywhere, but only the
    /// server creates the arrow. Resetting IsAttacking drops any pending trigger so the attack does
    /// not replay from it.
    /// </summary>
    private void HuntressShoot()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = huntressAttackSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        // The arrow is rotated to face shootPoint.right but moves along shootPoint.forward at
        // attackForce; its owner is set before spawning.
        GameObject instGO = Instantiate(arrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
        instGO.GetComponent<Arrow>().SetOwner(transform.name);
        Rigidbody rb = instGO.GetComponent<Rigidbody>();
        rb.velocity = attackForce * shootPoint.forward;

        NetworkServer.Spawn(instGO);
    }

    /// <summary>
    /// Repeats from SetAttack. Once out of Attack or without a target, it clears the lock and
    /// cancels its own repeat, so a later SetAttack must restart it.
    /// </summary>
    private void CheckAim()
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null)
        {
            isTargetLocked = false;

            if (IsInvoking("CheckAim") == true)
            {
                CancelInvoke("CheckAim");
            }

            return;
        }

        // Obtains the direction of the line from point A towards B
        Vector3 direction = playerSpot.transform.position - transform.position;
        // To avoid near-field rays being detected
        Vector3 correctOffset = direction.normalized * aimOffset;
        // Set ray start point from A towards B's direction
        Vector3 origin = transform.position + correctOffset;
        // Keep the height the same
        origin.y = shootPoint.position.y;

        // Example: a target 10 units east with aimOffset 1 gives an origin 1 unit east at the
        // shoot point's height. The direction keeps its vertical part, and its length does not
        // matter because Raycast uses aimCheckRange.
        Ray ray = new Ray();
        ray.origin = origin;
        ray.direction = direction;

        RaycastHit hit;

        bool hitFound = false;

        // Locks only when the first collider hit belongs to the target object itself. An obstacle,
        // another character or nothing within range leaves it unlocked.
        if (Physics.Raycast(ray, out hit, aimCheckRange) == true
            && playerSpot != null
            && hit.collider.gameObject == playerSpot)
        {
            hitFound = true;
        }

        isTargetLocked = hitFound;
    }

    public void SetFleeBegin(GameObject gameObj)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (gameObj == playerSpot)
        {
            aiMotion.SetMotionFlee();
        }
    }

    public void SetFleeOver(GameObject gameObj)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Flee)
        {
            return;
        }

        if (gameObj == playerSpot)
        {
            aiMotion.SetAIBehavior(AIBehavior.Attack);
        }
    }

    /// <summary>
    /// Tells whether a Monster-tagged target should be skipped. Only the first of the seven summon
    /// components found on it counts, and the target is skipped if that component is expired or
    /// owned by this huntress, matched by object name. A monster with none of them returns false.
    /// Callers reach this only after a non-null playerSpot check.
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
            isIgnore = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        }
        else if (fireTotem != null)
        {
            isIgnore = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        }
        else if (shockTotem != null)
        {
            isIgnore = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        }
        else if (jokerDuplication != null)
        {
            isIgnore = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
        }
        else if (plantGuard != null)
        {
            isIgnore = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        }
        else if (wolfGuard != null)
        {
            isIgnore = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        }
        else if (bearGuard != null)
        {
            isIgnore = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;
        }

        return isIgnore;
    }
}
