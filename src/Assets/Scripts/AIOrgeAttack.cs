/*
 * Chooses targets for an Orge enemy and carries out its melee, clobber, midget and sling attacks
 * over the network. SetSpot accepts a target only while patrolling and switches to Attack. The
 * server-only Update then chases the target and drops back to Patrol when the target dies, cloaks
 * or is an ignorable summon. SetAttack and SetRangeAttack start the repeating CheckLock or
 * CheckAim checks, which set the shared isTargetLocked flag that halts the nav agent and gates the
 * sling. The hit methods play sounds on every instance but apply cone damage, summon expiry and
 * sling spawning only on the server.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIOrgeAttack : NetworkBehaviour
{
    public AudioClip orgeAttackSound;
    public int attackDamage;
    public float attackRadius;
    /// <summary>
    /// Full width of the hit cone in degrees; the hit methods accept targets within half of it on
    /// either side of forward.
    /// </summary>
    public float attackAngle;
    public float lockCheckInterval;
    /// <summary>
    /// Maximum length of the CheckAim line-of-sight ray.
    /// </summary>
    public float aimCheckRange;
    public float aimCheckInterval;
    /// <summary>
    /// Distance from the Orge, toward the target, where CheckAim starts its ray; a target closer
    /// than this is treated as aimed at.
    /// </summary>
    public float aimOffset;
    /// <summary>
    /// Chance in tenths that SetSpot accepts a target tagged Monster: Random.Range(0, 10) yields 0
    /// to 9, so a value of 3 passes on 0, 1 or 2, which is 30% of calls; 10 or more always passes
    /// the roll and 0 or less never does.
    /// </summary>
    public int monsterSpotProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private NavMeshAgent navMeshAgent;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIOrgeAvatar aiOrgeAvatar;
    private AIOrgeSlinger aiOrgeSlinger;
    private AIOrgeMidget aiOrgeMidget;
    /// <summary>
    /// True while the current target is in melee range (CheckLock) or in sight for the sling
    /// (CheckAim); Update halts the nav agent while it holds, and SetRangeAttack refuses to fire
    /// without it.
    /// </summary>
    private bool isTargetLocked;

    /// <summary>
    /// Current target; the four fields below are its components, cached by SetSpot when the target
    /// changes and null when it lacks them.
    /// </summary>
    private GameObject playerSpot;
    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;
    private AssassinCloak assassinCloak;
    private AIAssassinCloak aiAssassinCloak;

    /// <summary>
    /// Caches the sibling components used every frame and starts unlocked.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiOrgeAvatar = GetComponent<AIOrgeAvatar>();
        aiOrgeSlinger = GetComponent<AIOrgeSlinger>();
        aiOrgeMidget = GetComponent<AIOrgeMidget>();
        isTargetLocked = false;
    }

    /// <summary>
    /// Runs only on the server. Each frame it first refreshes the attack-motion flag and the nav
    /// agent's stop state, whatever the behavior. Then, only in Attack, it checks in order: own
    /// death, target death, a missing or ignorable summon target, and cloaking. Any of these
    /// returns the Orge to Patrol; otherwise it keeps steering toward the target.
    /// </summary>
    [ServerCallback]
    void Update()
    {
        // Attack motion stays on while any of the four attack animations is the current state on
        // layer 0, so it clears itself once the animation ends.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack") || CheckCurrentAnimatorState("Clobber") || CheckCurrentAnimatorState("Sling") || CheckCurrentAnimatorState("Hit"));

        // A locked target means the Orge is in range or has aim, so it stands still to strike
        // instead of walking into the target.
        if (isTargetLocked)
        {
            aiMotion.StopNavMeshAgent();
        }
        else
        {
            aiMotion.ResumeNavMeshAgent();
        }

        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (aiEffect.CheckDead()) // Stop attack when dead
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
            return;
        }

        if (playerSpotEffect != null)
        {
            if (playerSpotEffect.CheckDead()) // Stop attack when spot is dead
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }
        }

        if (aiSpotEffect != null)
        {
            if (aiSpotEffect.CheckDead()) // Stop attack when spot is dead
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }
        }

        // Summons that are expired or owned by this Orge are dropped; other Monster targets keep
        // the attack going.
        if (playerSpot == null || (playerSpot != null && playerSpot.tag == "Monster" && CheckSummonsIgnore())) // Stop attack when no summons or ignore summons
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
            return;
        }

        if (assassinCloak != null )
        {
            if (assassinCloak.CheckCloaking()) // Stop attack when AssassinCloak
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }
        }

        if (aiAssassinCloak != null)
        {
            if (aiAssassinCloak.CheckCloaking()) // Stop attack when AIAssassinCloak
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
                return;
            }
        }

        // Set again every frame so the path follows a moving target.
        navMeshAgent.SetDestination(playerSpot.transform.position);
    }

    void OnTriggerStay(Collider other)
    {
    }

    /// <summary>
    /// Accepts a sensed object as the target, only while patrolling. A new object replaces the
    /// cached components even if it is then rejected, and any rejection simply returns, leaving the
    /// Orge patrolling. Once the object is accepted, the Orge enters Attack and, against a Player,
    /// may try the skill for its slot.
    /// </summary>
    public void SetSpot(GameObject spotGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
        {
            return;
        }

        // Component lookups run again only when the object changes, so repeated calls with the
        // same target skip them.
        if (this.playerSpot != spotGO)
        {
            playerSpot = spotGO;

            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            assassinCloak = spotGO.GetComponent<AssassinCloak>();
            aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }

        if (playerSpotEffect != null)
        {
            if (playerSpotEffect.CheckDead()) // Spot is dead
            {
                return;
            }
        }

        if (aiSpotEffect != null)
        {
            if (aiSpotEffect.CheckDead()) // Spot is dead
            {
                return;
            }
        }

        if (playerSpot != null && playerSpot.tag == "Monster")
        {
            // The random roll happens before the ignore check, on every call with a Monster
            // target; with monsterSpotProbability 5, for example, a roll of 7 rejects even a valid
            // summon.
            if (UnityEngine.Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore()) // Ignore summons
            {
                return;
            }
        }

        if (assassinCloak != null)
        {
            if (assassinCloak.CheckCloaking()) // Ignore AssassinCloak
            {
                return;
            }
        }            

        if (aiAssassinCloak != null)
        {
            if (aiAssassinCloak.CheckCloaking()) // Ignore AIAssassinCloak
            {
                return;
            }
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // Check Orge skill casting if targeting player
        if (playerSpot.tag == "Player")
        {
            // Exactly one skill check runs, chosen by the slot AISkill reports; any other slot
            // value casts nothing.
            int skillSlot = aiSkill.GetSkillSlot();

            if (skillSlot == Constants.SKILL_SLOT_ZERO)
            {
                aiOrgeAvatar.CheckCastAvatar();
            }
            else if (skillSlot == Constants.SKILL_SLOT_ONE)
            {
                aiOrgeSlinger.CheckCastSlinger();
            }
            else if (skillSlot == Constants.SKILL_SLOT_TWO)
            {
                aiOrgeMidget.CheckCastMidget(playerSpot);
            }
        }
    }

    /// <summary>
    /// Melee entry point, ignored while slinging, outside Attack, or for any object other than the
    /// current target. It starts CheckLock if it is not running. It then starts a swing only from
    /// an idle or moving state, so a running attack is not retriggered. It turns to face the target
    /// unless cramped, and marks attack motion at once instead of waiting for Update to see the new
    /// animator state.
    /// </summary>
    public void SetAttack(GameObject attackGO)
    {
        if (aiOrgeSlinger.CheckSlingering())
        {
            return;
        }

        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (attackGO != playerSpot)
        {
            return;
        }

        // The IsInvoking guard keeps a single repeating CheckLock, even though SetAttack may be
        // called many times.
        if (!IsInvoking("CheckLock"))
        {
            InvokeRepeating("CheckLock", 0, lockCheckInterval);
        }

        if (!CheckCurrentAnimatorState("Idle") && !CheckCurrentAnimatorState("Move") && !CheckCurrentAnimatorState("SlowMove") && !CheckCurrentAnimatorState("FastMove"))
        {
            return;
        }

        // A stun skips the swing but leaves CheckLock running.
        if (aiEffect.CheckStun())
        {
            return;
        }

        Vector3 playerDir = playerSpot.transform.position - transform.position;

        // While cramped the Orge keeps its current facing, so the swing lands along whatever
        // forward it already has.
        if (!aiEffect.CheckCramp())
        {
            transform.rotation = Quaternion.LookRotation(playerDir);
        }

        Animating();
        aiMotion.SetMotionAttack(true);
    }

    /// <summary>
    /// Sling counterpart of SetAttack, active only while slinging. It fires only when CheckAim has
    /// set isTargetLocked and the animator is in Idle or SlowMove. CheckAim is started before the
    /// lock test, so an early call can start aiming yet return without firing.
    /// </summary>
    public void SetRangeAttack(GameObject attackGO)
    {
        if (!aiOrgeSlinger.CheckSlingering())
        {
            return;
        }

        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (attackGO != playerSpot)
        {
            return;
        }

        if (!IsInvoking("CheckAim"))
        {
            InvokeRepeating("CheckAim", 0, aimCheckInterval);
        }

        if (!isTargetLocked)
        {
            return;
        }

        if (!CheckCurrentAnimatorState("Idle") && !CheckCurrentAnimatorState("SlowMove"))
        {
            return;
        }

        if (aiEffect.CheckStun())
        {
            return;
        }

        Vector3 playerDir = playerSpot.transform.position - transform.position;

        if (!aiEffect.CheckCramp())
        {
            transform.rotation = Quaternion.LookRotation(playerDir);
        }

        Animating();
        aiMotion.SetMotionAttack(true);
    }

    /// <summary>
    /// Compares the current state on animator layer 0 by name; a state being blended into does not
    /// count until it becomes current.
    /// </summary>
    private bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Picks one trigger in priority order: avatar clobber, then sling, then midget hit, then the
    /// plain attack; each trigger is reset by its matching hit method.
    /// </summary>
    private void Animating()
    {
        if (aiOrgeAvatar.CheckAvataring())
        {
            networkAnimator.SetTrigger("IsClobbering");
        }
        else if (aiOrgeSlinger.CheckSlingering())
        {
            networkAnimator.SetTrigger("IsSlinging");
        }
        else if (aiOrgeMidget.CheckMidgeting())
        {
            networkAnimator.SetTrigger("IsHitting");
        }
        else
        {
            networkAnimator.SetTrigger("IsAttacking");
        }
    }

    /// <summary>
    /// Plain melee hit. On every instance the trigger is reset and the sound plays, but only the
    /// server, past the isServer check, searches for victims. A dead Orge does nothing beyond the
    /// trigger reset.
    /// </summary>
    private void OrgeHit()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if (aiEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = this.orgeAttackSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        // Each collider within attackRadius of the Orge's position is tested; the Orge's own
        // colliders are skipped.
        Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);

        foreach (Collider collider in colliders)
        {
            if (collider.gameObject == gameObject)
            {
                continue;
            }

            Vector3 targetDir = collider.transform.position - transform.position;

            // Vector3.Angle gives 0 to 180 degrees, so with attackAngle 90 a target 30 degrees off
            // forward is hit and one at 45 or more is not. The direction keeps its height
            // difference, so a target above or below adds to the angle.
            if (Vector3.Angle(transform.forward, targetDir) >= (attackAngle / 2))
            {
                continue;
            }

            // Players and AI take health damage through OrgeAtk, Monster-tagged objects go to
            // CheckSummons, and other tags are ignored.
            if (collider.tag == "Player")
            {
                OrgeAtk(collider.gameObject, attackDamage);
            }
            else if (collider.tag == "Monster")
            {
                CheckSummons(collider.gameObject, attackDamage);
            }
        }
    }

    /// <summary>
    /// Same flow as OrgeHit for the clobber attack, with the avatar's sound, radius and damage; the
    /// cone still uses attackAngle.
    /// </summary>
    private void OrgePowerHit()
    {
        networkAnimator.animator.ResetTrigger("IsClobbering");

        if (aiEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = aiOrgeAvatar.GetOrgeClobberSound();
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        Collider[] colliders = Physics.OverlapSphere(transform.position, aiOrgeAvatar.GetAvatarAttackRadius());

        foreach (Collider collider in colliders)
        {
            if (collider.gameObject == gameObject)
            {
                continue;
            }

            Vector3 targetDir = collider.transform.position - transform.position;

            if (Vector3.Angle(transform.forward, targetDir) >= (attackAngle / 2))
            {
                continue;
            }

            if (collider.tag == "Player")
            {
                OrgeAtk(collider.gameObject, aiOrgeAvatar.GetAvatarAttackDamage());
            }
            else if (collider.tag == "Monster")
            {
                CheckSummons(collider.gameObject, aiOrgeAvatar.GetAvatarAttackDamage());
            }
        }
    }

    /// <summary>
    /// Same flow as OrgeHit for the midget hit, with attackRadius and attackAngle but the midget's
    /// damage and sound.
    /// </summary>
    private void OrgeTinyHit()
    {
        networkAnimator.animator.ResetTrigger("IsHitting");

        if (aiEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = aiOrgeMidget.GetOrgeHitSound();
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);

        foreach (Collider collider in colliders)
        {
            if (collider.gameObject == gameObject)
            {
                continue;
            }

            Vector3 targetDir = collider.transform.position - transform.position;

            if (Vector3.Angle(transform.forward, targetDir) >= (attackAngle / 2))
            {
                continue;
            }

            if (collider.tag == "Player")
            {
                OrgeAtk(collider.gameObject, aiOrgeMidget.GetMidgetAttackDamage());
            }
            else if (collider.tag == "Monster")
            {
                CheckSummons(collider.gameObject, aiOrgeMidget.GetMidgetAttackDamage());
            }
        }
    }

    /// <summary>
    /// Ends a summon struck by an attack. Components are tried in a fixed order and only the first
    /// one found is handled; an object with none of them is left untouched.
    /// </summary>
    private void CheckSummons(GameObject checkObj, int damage)
    {
        if (checkObj == null)
        {
            return;
        }

        QuakeTotem quakeTotem = checkObj.GetComponent<QuakeTotem>();

        if (quakeTotem != null)
        {
            quakeTotem.SetExpired();
            return;
        }

        FireTotem fireTotem = checkObj.GetComponent<FireTotem>();

        if (fireTotem != null)
        {
            fireTotem.SetExpired();
            return;
        }

        ShockTotem shockTotem = checkObj.GetComponent<ShockTotem>();

        if (shockTotem != null)
        {
            shockTotem.SetExpired();
            return;
        }

        JokerDuplication jokerDuplication = checkObj.GetComponent<JokerDuplication>();

        if (jokerDuplication != null)
        {
            jokerDuplication.SetExpired();
            return;
        }

        PlantGuard plantGuard = checkObj.GetComponent<PlantGuard>();

        if (plantGuard != null)
        {
            // Plant and wolf guards receive the CHANGE value instead of a plain expiry.
            plantGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
            return;
        }

        WolfGuard wolfGuard = checkObj.GetComponent<WolfGuard>();

        if (wolfGuard != null)
        {
            wolfGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
            return;
        }

        BearGuard bearGuard = checkObj.GetComponent<BearGuard>();

        if (bearGuard != null)
        {
            // The bear guard gets 2 when the damage equals the avatar damage and 1 otherwise; the
            // test is by value, so with avatar damage 50, for example, any hit of 50 counts as 2.
            bearGuard.SetExpired(damage == aiOrgeAvatar.GetAvatarAttackDamage() ? 2 : 1);
            return;
        }
    }

    /// <summary>
    /// Hides the held sling at the start of the throw and queues ShowSling in 2 seconds, so it
    /// reappears even if OrgeSlingEnd never runs. Cancelling a pending call first leaves only the
    /// latest throw's timer queued.
    /// </summary>
    private void OrgeSlingBegin()
    {
        if (IsInvoking("ShowSling"))
        {
            CancelInvoke("ShowSling");
        }

        Invoke("ShowSling", 2.0f);
        aiOrgeSlinger.SetSlingVisible(false);
    }

    /// <summary>
    /// Releases the projectile. The sound plays everywhere, but only the server instantiates the
    /// sling at the shoot point and records this Orge's name as its owner. It gives the sling a
    /// velocity of the sling force along the shoot point's forward, then spawns it on all clients.
    /// </summary>
    private void OrgeSling()
    {
        networkAnimator.animator.ResetTrigger("IsSlinging");

        audioSource.clip = aiOrgeSlinger.GetOrgeSlingSound();
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        GameObject sling = Instantiate(aiOrgeSlinger.GetSlingInstance(), aiOrgeSlinger.GetShootPoint().position, aiOrgeSlinger.GetShootPoint().rotation) as GameObject;
        Sling slingScript = sling.GetComponent<Sling>();

        slingScript.SetOwner(transform.name);

        Rigidbody slingRigidbody = sling.GetComponent<Rigidbody>();
        slingRigidbody.velocity = aiOrgeSlinger.GetSlingAttackForce() * aiOrgeSlinger.GetShootPoint().forward;

        NetworkServer.Spawn(sling);
    }

    /// <summary>
    /// Shows the sling immediately at the end of the throw and cancels the pending timer so it does
    /// not fire later.
    /// </summary>
    private void OrgeSlingEnd()
    {
        if (IsInvoking("ShowSling"))
        {
            CancelInvoke("ShowSling");
        }

        ShowSling();
    }

    private void ShowSling()
    {
        aiOrgeSlinger.SetSlingVisible(true);
    }

    /// <summary>
    /// Server-side damage to a Player or AI. An active cure on the target cancels the hit entirely,
    /// and an evolve component may replace the damage, the player one taking precedence over the AI
    /// one. A true result from TakeDamage credits a kill to this Orge's AIScore. The RPC is sent on
    /// every call that gets past the cure check, even when the target has no health component.
    /// </summary>
    private void OrgeAtk(GameObject takeDamagePlayer, int damage)
    {
        GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();

        if (gargoyleCure != null)
        {
            if (gargoyleCure.CheckCure())
            {
                return;
            }
        }

        if (aiGargoyleCure != null)
        {
            if (aiGargoyleCure.CheckCure())
            {
                return;
            }
        }

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
        int finalDamage = damage;

        GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
        {
            finalDamage = gargoyleEvolve.CheckGetEvolveDamage(true, damage);
        }
        else if (aiGargoyleEvolve != null)
        {
            finalDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, damage);
        }

        // PlayerHealth is used when present, and AIHealth only otherwise.
        if (playerHealth != null && playerHealth.TakeDamage(finalDamage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (aiHealth != null && aiHealth.TakeDamage(finalDamage))
        {
            GetComponent<AIScore>().AddKill();
        }

        RpcOrgeAtk(takeDamagePlayer.name);
    }

    /// <summary>
    /// Runs on clients and looks the target up by name; if no object is found it does nothing,
    /// otherwise the hit sound comes from whichever health component the target has.
    /// </summary>
    [ClientRpc]
    void RpcOrgeAtk(string name)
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
    /// Repeating melee range check started by SetAttack. It stops itself when the Orge switches to
    /// slinging, leaving isTargetLocked as it was. It also stops when the Orge leaves Attack,
    /// clearing the lock. Otherwise the lock follows the range test, and a miss also cancels the
    /// repeat until the next SetAttack restarts it.
    /// </summary>
    private void CheckLock()
    {
        if (aiOrgeSlinger.CheckSlingering()) // Slinger
        {
            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }

            return;
        }

        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            isTargetLocked = false;

            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }

            return;
        }

        Vector3 playerDir = playerSpot.transform.position - transform.position;
        // Range is compared squared to avoid a square root: with radius 3, a target offset of (2,
        // 0, 2) gives 8, under 9, so the Orge locks and stops. The avatar radius replaces
        // attackRadius while the avatar is active.
        float distance = aiOrgeAvatar.CheckAvataring() ? aiOrgeAvatar.GetAvatarAttackRadius() : attackRadius;

        if (playerDir.sqrMagnitude < (distance * distance))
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
    /// Repeating line-of-sight check started by SetRangeAttack. It clears the lock and stops when
    /// slinging ends, the Orge leaves Attack, or the target is gone. Unlike CheckLock it keeps
    /// running after a miss.
    /// </summary>
    private void CheckAim()
    {
        if (!aiOrgeSlinger.CheckSlingering()) // Non-slinger
        {
            isTargetLocked = false;

            if (IsInvoking("CheckAim"))
            {
                CancelInvoke("CheckAim");
            }

            return;
        }

        if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null)
        {
            isTargetLocked = false;

            if (IsInvoking("CheckAim"))
            {
                CancelInvoke("CheckAim");
            }

            return;
        }

        // The ray starts aimOffset units from the Orge toward the target, raised or lowered to the
        // shoot point's height, and keeps the full, unflattened direction to the target.
        Vector3 playerDir = playerSpot.transform.position - transform.position;
        Vector3 offset = playerDir.normalized * aimOffset;
        Vector3 firePos = transform.position + offset;

        firePos.y = aiOrgeSlinger.GetShootPoint().position.y;

        bool isSightLocked = false;
        RaycastHit hit;
        Ray shootRay = new Ray();

        shootRay.origin = firePos;
        shootRay.direction = playerDir;

        // Only a first hit on the target object itself counts; anything in between, or a collider
        // on a child object, leaves the sight unlocked.
        if (Physics.Raycast(shootRay, out hit, aimCheckRange))
        {
            if ((playerSpot != null) && (hit.collider.gameObject == playerSpot))
            {
                isSightLocked = true;
            }
        }

        // Within aimOffset the ray would start at or beyond the target, so the lock is forced:
        // with aimOffset 1.5, a target 1 unit away gives 1, below 2.25.
        if (!isSightLocked && playerDir.sqrMagnitude < (aimOffset * aimOffset)) // Emergency!
        {
            isSightLocked = true;
        }

        isTargetLocked = isSightLocked;
    }

    /// <summary>
    /// Returns true for a target summon that is expired or owned by this Orge, matched by comparing
    /// the owner string with this object's name. Only the first component found in the listed order
    /// is checked, and an object carrying none of them returns false. playerSpot must be non-null
    /// here.
    /// </summary>
    private bool CheckSummonsIgnore() // if true, ignore summons
    {
        bool ignoreSummons = false;

        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        if (quakeTotem != null)
        {
            ignoreSummons = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        }
        else if (fireTotem != null)
        {
            ignoreSummons = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        }
        else if (shockTotem != null)
        {
            ignoreSummons = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        }
        else if (jokerDuplication != null)
        {
            ignoreSummons = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
        }
        else if (plantGuard != null)
        {
            ignoreSummons = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        }
        else if (wolfGuard != null)
        {
            ignoreSummons = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        }
        else if (bearGuard != null)
        {
            ignoreSummons = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;
        }

        return ignoreSummons;
    }
}
