/*
 * Runs a wizard AI's combat on the server. Detector components pass it targets through SetSpot,
 * SetAttack, SetFleeBegin and SetFleeOver, and it moves AIMotion between Patrol, Attack and Flee.
 * Two repeating timers, CheckAim and CheckFlee, start once Attack begins. They keep the aim lock
 * and the flee decision current, and each cancels itself once the behaviour moves on. Update
 * returns to Patrol when the fight can't go on and otherwise chases the target. Shots come from
 * WizardCast, which spends one ball from AIWizardBalls and spawns a WizBall on the server.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWizardAttack : NetworkBehaviour 
{
    public AudioClip wizardAttackSound;     // index = 13
    public GameObject wizBall;
    public Transform shootPoint;
    /// <summary>
    /// Maximum length of the raycast in CheckAim; a target beyond it is never locked.
    /// </summary>
    public float aimCheckRange;
    /// <summary>
    /// Period in seconds of both the CheckAim and CheckFlee repeating calls.
    /// </summary>
    public float aimCheckInterval;
    /// <summary>
    /// Distance the CheckAim ray origin is pushed from the wizard toward the target.
    /// </summary>
    public float aimOffset;
    /// <summary>
    /// Seconds between rerolls of ammoRemainNum by SetAmmoRemainNum.
    /// </summary>
    public float ammoRemainNumInterval;
    /// <summary>
    /// Inclusive upper bound of the rerolled flee threshold.
    /// </summary>
    public int ammoRemainMaxNum;
    /// <summary>
    /// Chance out of 10 of taking a Monster as a target; with 3, Random.Range(0, 10) must return 0,
    /// 1 or 2, so 30 percent.
    /// </summary>
    public int monsterSpotProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private NavMeshAgent navMeshAgent;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIWizardBalls aiWizardBalls;
    private AIWizardScatterAttack aiWizardScatterAttack;
    private AIWizardWizWard aiWizardWizWard;
    private AIWizardWizTrap aiWizardWizTrap;
    /// <summary>
    /// Set by AIWizardDetectFlee to its sphere radius; Flee turns back to Attack only once the
    /// target is at least this far away.
    /// </summary>
    private float checkFleeMinDistance;
    /// <summary>
    /// Ammo count at or below which the wizard flees.
    /// </summary>
    private int ammoRemainNum;
    /// <summary>
    /// Written only by CheckAim. While true it holds the NavMeshAgent still and lets SetAttack
    /// fire.
    /// </summary>
    private bool isTargetLocked;
    /// <summary>
    /// Current target. The four cached components below belong to it and are replaced together in
    /// SetSpot.
    /// </summary>
    private GameObject playerSpot;
    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;
    private AssassinCloak assassinCloak;
    private AIAssassinCloak aiAssassinCloak;

    /// <summary>
    /// Caches sibling components; every method below relies on these references being set here
    /// first.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiWizardBalls = GetComponent<AIWizardBalls>();
        aiWizardScatterAttack = GetComponent<AIWizardScatterAttack>();
        aiWizardWizWard = GetComponent<AIWizardWizWard>();
        aiWizardWizTrap = GetComponent<AIWizardWizTrap>();

        checkFleeMinDistance = 0;
        isTargetLocked = false;
    }

    public override void OnStartServer()
    {
        // The IsInvoking guard stops a second start from stacking a duplicate timer; the first
        // reroll has no delay.
        if (!IsInvoking("SetAmmoRemainNum"))
            InvokeRepeating("SetAmmoRemainNum", 0, ammoRemainNumInterval);
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        // Tells AIMotion each frame whether the base animator layer is in the Attack state.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // The wizard stands still while its aim is locked, while casting, or during the
        // ScatterAttack or WizTrap states; otherwise movement resumes.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            CheckCurrentAnimatorState("ScatterAttack") || CheckCurrentAnimatorState("WizTrap"))
            aiMotion.StopNavMeshAgent();
        else
            aiMotion.ResumeNavMeshAgent();

        if (aiMotion.GetAIBehavior() == AIBehavior.Attack || aiMotion.GetAIBehavior() == AIBehavior.Flee)
        {
            // Any of these ends the fight: own death, the target's death, a target gone or
            // destroyed, a Monster that CheckSummonsIgnore rejects, or a cloaked target. Only in
            // Attack is the target's position set as the destination; Flee sets none here.
            if (aiEffect.CheckDead())
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
            else if (playerSpotEffect != null && playerSpotEffect.CheckDead())
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
            else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
            else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
            else if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
                     (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
            else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
                navMeshAgent.SetDestination(playerSpot.transform.position);
        }
    }

    // interface NavMeshAgent and OnTriggerStay
    void OnTriggerStay(Collider other)
    {
    }

    // ------ by AIWizardSpot.cs, interface ------
    // For the AI to direct patrol or attack while finding player in his way
    public void SetSpot(GameObject spotGO)
    {
        // Only a patrolling AI takes a target, so a body seen during Attack, Flee or Cast can't
        // replace the current one.
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
            return;

        if (playerSpot != spotGO)
        {
            playerSpot = spotGO;
            // GetComponent returns null for components the object lacks, which is why each check
            // below tests for null first.
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        // The target stays stored even when one of these checks returns early; the behaviour
        // simply stays Patrol.
        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
            return;
        if (aiSpotEffect != null && aiSpotEffect.CheckDead())
            return;
        if (playerSpot != null && playerSpot.CompareTag("Monster"))
        {
            // Monsters are accepted only by the probability roll and never when CheckSummonsIgnore
            // rejects them.
            if (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())
                return;
        }
        if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
            (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            return;

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // Starts CheckFlee with no delay; the guard keeps a single timer running.
        if (!IsInvoking("CheckFlee"))
            InvokeRepeating("CheckFlee", 0, aimCheckInterval);

        if (playerSpot.CompareTag("Player"))
        {
            // Skills are tried only against Player-tagged targets, and the slot from AISkill picks
            // which one.
            int slot = aiSkill.GetSkillSlot();
            if (slot == Constants.SKILL_SLOT_ZERO)
                aiWizardScatterAttack.CheckCastScatterAttack(playerSpot);
            else if (slot == Constants.SKILL_SLOT_ONE)
                aiWizardWizWard.CheckCastWizWard();
            else if (slot == Constants.SKILL_SLOT_TWO)
                aiWizardWizTrap.CheckCastWizTrap();
        }
    }

    // ------ by AIWizardDetectAttack.cs, interface ------
    // For the attack aim
    public void SetAttack(GameObject attackGO)
    {
        // Called on every physics step while a body is inside the attack detector; it acts only in
        // Attack and only for the current target.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
            return;

        if (attackGO == playerSpot)
        {
            if (!IsInvoking("CheckAim"))
                InvokeRepeating("CheckAim", 0, aimCheckInterval);

            if (isTargetLocked)
            {
                // Fires only with the aim locked, while the animator is in Idle or Move (not
                // mid-attack) and when not stunned. A cramped wizard still fires but doesn't turn
                // to face the target.
                if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
                {
                    if (!aiEffect.CheckStun())
                    {
                        Vector3 diff = playerSpot.transform.position - transform.position;

                        if (!aiEffect.CheckCramp())
                            transform.rotation = Quaternion.LookRotation(diff);

                        // This only sets the trigger; the ball is spawned later in WizardCast.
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

    // Animating Wizard Attack
    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
        networkAnimator.animator.SetInteger("Ammo", aiWizardBalls.GetAmmo());
    }

    // by AnimatingHook() in AIMotion.cs
    void WizardCast()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = wizardAttackSound;
        audioSource.Play();

        // Trigger reset and sound happen on every instance. Only the server spends ammo and
        // spawns. ConsumeAmmo returns false at zero ammo, so an empty wizard plays the sound but
        // fires nothing.
        if (!isServer || !aiWizardBalls.ConsumeAmmo(false))
            return;

        GameObject goWizBall = Instantiate(wizBall, shootPoint.position, shootPoint.rotation) as GameObject;
        WizBall wbWizBall = goWizBall.GetComponent<WizBall>();

        // The owner is stored as this object's name, the same name CheckSummonsIgnore compares
        // against.
        wbWizBall.SetOwner(transform.name);
        NetworkServer.Spawn(goWizBall);

        // AI wants to evade after his ammo is small
        if (aiWizardBalls.GetAmmo() <= ammoRemainNum)
            SetFleeBegin(playerSpot);

        // Clears the attack trigger on clients as well as here.
        RpcResetAttackTrigger();
    }

    [ClientRpc]
    void RpcResetAttackTrigger()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
    }

    void CheckAim()
    {
        // Clears the lock and stops the timer once the fight is over or the target is gone.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null)
        {
            isTargetLocked = false;
            if (IsInvoking("CheckAim"))
                CancelInvoke("CheckAim");
            return;
        }

        // by experience, it needs offset to avoid the first object hitted is AI self boundary collider
        // the direction should be same to shootPoint.forward
        Vector3 diff = playerSpot.transform.position - transform.position;
        Vector3 diff_norm_offset = diff.normalized * aimOffset;

        // Example: aimOffset 1 and a target 5 units east give an origin 1 unit east of the wizard,
        // lifted to shootPoint's height. The ray direction is still the raw difference.
        Vector3 rayOrigin = transform.position + diff_norm_offset;
        rayOrigin.y = shootPoint.position.y;    // the height should be same to shootPoint

        bool isLocked = false;
        RaycastHit hitInfo;
        // Only the first collider hit within range counts, and it must belong to playerSpot
        // itself; a wall or other body in between clears the lock.
        if (Physics.Raycast(new Ray(rayOrigin, diff), out hitInfo, aimCheckRange))
        {
            if (playerSpot != null && hitInfo.collider.gameObject == playerSpot)
                isLocked = true;
        }

        isTargetLocked = isLocked;
    }

    // ------ by AIWizardDetectFlee.cs, interface ------
    // For AI evading, detector of player come in
    public void SetFleeBegin(GameObject gameObj)
    {
        // Reached from the flee detector and from WizardCast on low ammo; it works only from
        // Attack and only for the current target.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
            return;

        if (gameObj == playerSpot)
            aiMotion.SetMotionFlee();
    }

    // ------ by AIWizardDetectFlee.cs, interface ------
    // For AI stops fleeing, detector of player get out
    public void SetFleeOver(GameObject gameObj)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Flee)
            return;

        if (gameObj == playerSpot)
        {
            // Leaving the detector resumes Attack only with ammo above the threshold; otherwise
            // Flee lasts until CheckFlee sees the ammo recover.
            if (aiWizardBalls.GetAmmo() > ammoRemainNum)
                aiMotion.SetAIBehavior(AIBehavior.Attack);
        }
    }

    void CheckFlee()
    {
        // Patrol stops the timer, while Cast just skips a tick so a scatter cast isn't
        // interrupted.
        if (aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckFlee"))
                CancelInvoke("CheckFlee");
            return;
        }
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast)
            return;

        // AI wants to evade after his ammo is small
        if (aiWizardBalls.GetAmmo() <= ammoRemainNum)
        {
            if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
                aiMotion.SetMotionFlee();
        }
        else
        {
            Vector3 diff = playerSpot.transform.position - transform.position;
            // Example: threshold 2, ammo 3, target 6 away and a minimum distance of 5 give 36 >=
            // 25, so Attack resumes. Squared lengths avoid a square root.
            if (aiMotion.GetAIBehavior() == AIBehavior.Flee && diff.sqrMagnitude >= checkFleeMinDistance * checkFleeMinDistance)
                aiMotion.SetAIBehavior(AIBehavior.Attack);
        }
    }

    // by AIWizardScatterAttack.cs
    public bool GetTargetLocked()
    {
        return isTargetLocked;
    }

    // by AIWizardDetectFlee.cs
    public void SetFleeMinDistance(float distance)
    {
        checkFleeMinDistance = distance;
    }

    // for AI's spot not affected to summon beings
    // a little bit false, but this game isn't for fighting beings yet
    bool CheckSummonsIgnore()
    {
        // Only the first summon type found, in this order, decides. A summon is ignored when it
        // has expired or this AI owns it. An object with none of these components is never
        // ignored.
        bool isIgnore = false;
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        if (quakeTotem != null)
            isIgnore = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        else if (fireTotem != null)
            isIgnore = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        else if (shockTotem != null)
            isIgnore = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        else if (jokerDuplication != null)
            isIgnore = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
        else if (plantGuard != null)
            isIgnore = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        else if (wolfGuard != null)
            isIgnore = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        else if (bearGuard != null)
            isIgnore = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;

        return isIgnore;
    }

    void SetAmmoRemainNum()
    {
        // The integer Random.Range excludes its maximum, so the +1 makes ammoRemainMaxNum
        // reachable; a max of 2 yields 0, 1 or 2.
        ammoRemainNum = Random.Range(0, ammoRemainMaxNum + 1);
    }
}
