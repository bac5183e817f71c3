/// <summary>
/// Runs a server-side assassin AI's melee loop: spotting a target, chasing it, choosing between a
/// front stab and a back stab, and applying damage. SetSpot moves the AI from Patrol to Attack,
/// starts a repeating CheckFlee and may cast a skill. SetAttack, called with the current target
/// while attacking, starts a repeating CheckLock and fires an attack animation trigger. Update runs
/// only on the server and reverts to Patrol when either side dies, the target is gone or is an
/// ignored summon, or it is cloaking. Stab and BackStab play sounds on every instance but deal
/// damage only on the server through AttackFindTarget, which sends a hit-sound RPC by object name.
/// </summary>
public class AIAssassinAttack : UnityEngine.Networking.NetworkBehaviour {
    public UnityEngine.AudioClip assassinAttackSound;
    public UnityEngine.AudioClip assassinBackAttackSound;
    /// <summary>
    /// AttackFindTarget tells a back stab from a front stab only by comparing damage with
    /// backAttackDamage. If the two values are equal, a BearGuard is given 2 for either stab.
    /// </summary>
    public int attackDamage;
    public int backAttackDamage;
    public float attackRadius;
    /// <summary>
    /// This is the full cone width in degrees, and the code compares against half of it. With 90, a
    /// target counts only within 45 degrees of this AI's forward.
    /// </summary>
    public float attackAngle;
    /// <summary>
    /// This is compared, halved, with the angle between the target's forward and the direction from
    /// the target to this AI. With 240, a back stab needs that angle to be at least 120, meaning
    /// within 60 degrees of directly behind the target. CheckFlee uses the same threshold the other
    /// way round.
    /// </summary>
    public float backAttackAngle;
    public float backStabSpeed;
    /// <summary>
    /// Seconds between repeats of both CheckLock and CheckFlee.
    /// </summary>
    public float lockCheckInterval;
    /// <summary>
    /// This is compared against Random.Range(0, 10), which yields 0 to 9. A Monster spot proceeds
    /// only when the roll is below it, so 3 gives a 30% chance, 0 never passes and 10 or more
    /// always passes.
    /// </summary>
    public int monsterSpotProbability;

    private UnityEngine.AudioSource audioSource;
    private UnityEngine.Networking.NetworkAnimator networkAnimator;
    private UnityEngine.NavMeshAgent navMeshAgent;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIAssassinCloak aiAssassinCloak;
    private AIAssassinStunTrap aiAssassinStunTrap;
    private AIAssassinDart aiAssassinDart;
    /// <summary>
    /// This is true only while CheckLock finds the target inside attackRadius. While it is set,
    /// Update keeps the nav agent stopped so the AI holds position to strike.
    /// </summary>
    private bool isTargetLocked;
    /// <summary>
    /// This is the current target, tagged Player or Monster. The four fields below are cached from
    /// it in SetSpot and are only replaced when a different object is spotted.
    /// </summary>
    private UnityEngine.GameObject playerSpot;
    private PlayerEffect playerSpotEffect;
    private AIEffect aiSpotEffect;
    private AssassinCloak spotAssassinCloak;
    private AIAssassinCloak spotAIAssassinCloak;

    /// <summary>
    /// Every component reference is cached here, and the other methods use them without null
    /// checks.
    /// </summary>
    public override void PreStartClient() {
        audioSource = GetComponent<UnityEngine.AudioSource>();
        networkAnimator = GetComponent<UnityEngine.Networking.NetworkAnimator>();
        navMeshAgent = GetComponent<UnityEngine.NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiAssassinCloak = GetComponent<AIAssassinCloak>();
        aiAssassinStunTrap = GetComponent<AIAssassinStunTrap>();
        aiAssassinDart = GetComponent<AIAssassinDart>();
        isTargetLocked = false;
    }

    [UnityEngine.Networking.ServerCallback]
    private void Update() {
        // The motion component mirrors the layer-0 animator state each frame, so its attack and
        // back-stab flags clear once the animation leaves those states.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));
        aiMotion.SetMotionBackStab(CheckCurrentAnimatorState("BackAttack"), backStabSpeed);
        // The agent is halted while locked in reach, while casting, or during the StunTrap or Dart
        // animations.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast || CheckCurrentAnimatorState("StunTrap") || CheckCurrentAnimatorState("Dart")) {
            aiMotion.StopNavMeshAgent();
        } else {
            aiMotion.ResumeNavMeshAgent();
        }
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee) {
            return;
        }
        // These checks run in order, and the first match sends the AI back to Patrol. The
        // destination is refreshed only in Attack; in Flee it is left untouched here.
        if (aiEffect.CheckDead()) {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        } else if (playerSpotEffect != null && playerSpotEffect.CheckDead()) {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        } else if (aiSpotEffect != null && aiSpotEffect.CheckDead()) {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        } else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore())) {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        } else if ((spotAssassinCloak != null && spotAssassinCloak.CheckCloaking()) || (spotAIAssassinCloak != null && spotAIAssassinCloak.CheckCloaking())) {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        } else if (aiMotion.GetAIBehavior() == AIBehavior.Attack) {
            navMeshAgent.SetDestination(playerSpot.transform.position);
        }
    }

    private void OnTriggerStay(UnityEngine.Collider other) { }

    public void SetSpot(UnityEngine.GameObject spotGO) {
        // Only a patrolling AI accepts a spot, so a target already being chased or fled from
        // cannot be swapped here.
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol) {
            return;
        }
        if (playerSpot != spotGO) {
            playerSpot = spotGO;
            playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
            aiSpotEffect = spotGO.GetComponent<AIEffect>();
            spotAssassinCloak = spotGO.GetComponent<AssassinCloak>();
            spotAIAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
        }
        // A dead target is still stored in playerSpot, but it does not start an attack.
        if (playerSpotEffect != null && playerSpotEffect.CheckDead()) {
            return;
        }
        if (aiSpotEffect != null && aiSpotEffect.CheckDead()) {
            return;
        }
        if (playerSpot != null && playerSpot.CompareTag("Monster")) {
            // A Monster is pursued only if the random roll passes and the summon is neither
            // expired nor this AI's own.
            if (UnityEngine.Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore()) {
                return;
            }
        }
        if ((spotAssassinCloak != null && spotAssassinCloak.CheckCloaking()) || (spotAIAssassinCloak != null && spotAIAssassinCloak.CheckCloaking())) {
            return;
        }
        aiMotion.SetAIBehavior(AIBehavior.Attack);
        // CheckFlee is started only once, and it cancels itself when the AI is back in Patrol.
        if (!IsInvoking("CheckFlee")) {
            InvokeRepeating("CheckFlee", 0f, lockCheckInterval);
        }
        // Skills are tried only against Player-tagged targets. The slot from AISkill picks cloak,
        // stun trap or dart, and any other slot value casts nothing.
        if (playerSpot.CompareTag("Player")) {
            int skillSlot = aiSkill.GetSkillSlot();
            if (skillSlot == Constants.SKILL_SLOT_ZERO) {
                aiAssassinCloak.CheckCastCloak();
            } else if (skillSlot == Constants.SKILL_SLOT_ONE) {
                aiAssassinStunTrap.CheckCastStunTrap();
            } else if (skillSlot == Constants.SKILL_SLOT_TWO) {
                aiAssassinDart.CheckCastDart(playerSpot);
            }
        }
    }

    public void SetAttack(UnityEngine.GameObject attackGO) {
        // Calls are ignored unless the AI is attacking and attackGO is the current target.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack) {
            return;
        }
        if (attackGO == playerSpot) {
            if (!IsInvoking("CheckLock")) {
                InvokeRepeating("CheckLock", 0f, lockCheckInterval);
            }
            // An attack starts only from Idle or Move, so repeated calls during an attack
            // animation do not retrigger it.
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) {
                if (!aiEffect.CheckStun()) {
                    UnityEngine.Vector3 lookDirection = playerSpot.transform.position - transform.position;
                    // A cramped AI cannot turn, but it still attacks in its current facing.
                    if (!aiEffect.CheckCramp()) {
                        transform.rotation = UnityEngine.Quaternion.LookRotation(lookDirection);
                    }
                    // CheckBackAttack scans every Player-tagged collider in range, so the
                    // back-stab decision may come from an object other than playerSpot.
                    bool isBackStab = CheckBackAttack();
                    Animating(isBackStab);
                    if (isBackStab) {
                        aiMotion.SetMotionBackStab(true, backStabSpeed);
                    } else {
                        aiMotion.SetMotionAttack(true);
                    }
                }
            }
        }
    }

    private bool CheckCurrentAnimatorState(string name) {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    private void Animating(bool isBackStab) {
        networkAnimator.SetTrigger(isBackStab ? "IsBackAttacking" : "IsAttacking");
    }

    private void Stab() {
        // The trigger is reset so a queued trigger does not replay the attack.
        networkAnimator.animator.ResetTrigger("IsAttacking");
        if (aiEffect.CheckDead()) {
            return;
        }
        audioSource.clip = assassinAttackSound;
        audioSource.Play();
        // The sound plays on every instance, but damage is dealt only on the server.
        if (isServer) {
            AttackFindTarget(attackDamage);
        }
    }

    private void BackStab() {
        networkAnimator.animator.ResetTrigger("IsBackAttacking");
        if (aiEffect.CheckDead()) {
            return;
        }
        audioSource.clip = assassinBackAttackSound;
        audioSource.Play();
        if (isServer) {
            AttackFindTarget(backAttackDamage);
        }
    }

    [UnityEngine.Networking.ClientRpcAttribute]
    private void RpcAssassinAtk(string name) {
        UnityEngine.GameObject target = UnityEngine.GameObject.Find(name);
        if (target == null) {
            return;
        }
        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();
        if (playerHealth != null) {
            playerHealth.PlayHitSound();
        } else if (aiHealth != null) {
            aiHealth.PlayHitSound();
        }
    }

    private void AttackFindTarget(int damage) {
        // A target must lie within attackRadius and inside the forward half-angle, measured to its
        // transform position. With attackAngle 90, a target at 50 degrees is skipped.
        UnityEngine.Collider[] colliders = UnityEngine.Physics.OverlapSphere(transform.position, attackRadius);
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders[i].gameObject == gameObject) {
                continue;
            }
            UnityEngine.Vector3 targetDirection = colliders[i].transform.position - transform.position;
            if (UnityEngine.Vector3.Angle(transform.forward, targetDirection) >= attackAngle / 2f) {
                continue;
            }
            if (colliders[i].CompareTag("Player")) {
                GargoyleCure gargoyleCure = colliders[i].GetComponent<GargoyleCure>();
                AIGargoyleCure aiGargoyleCure = colliders[i].GetComponent<AIGargoyleCure>();
                // A target that is curing is skipped entirely: it takes no damage and gets no hit
                // sound.
                if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure())) {
                    continue;
                }
                PlayerHealth playerHealth = colliders[i].GetComponent<PlayerHealth>();
                AIHealth aiHealth = colliders[i].GetComponent<AIHealth>();
                int finalDamage = damage;
                GargoyleEvolve gargoyleEvolve = colliders[i].GetComponent<GargoyleEvolve>();
                AIGargoyleEvolve aiGargoyleEvolve = colliders[i].GetComponent<AIGargoyleEvolve>();
                if (gargoyleEvolve != null) {
                    finalDamage = gargoyleEvolve.CheckGetEvolveDamage(true, damage);
                } else if (aiGargoyleEvolve != null) {
                    finalDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, damage);
                }
                // The kill is credited only when TakeDamage returns true. The hit-sound RPC is
                // sent regardless.
                if (playerHealth != null && playerHealth.TakeDamage(finalDamage)) {
                    GetComponent<AIScore>().AddKill();
                } else if (aiHealth != null && aiHealth.TakeDamage(finalDamage)) {
                    GetComponent<AIScore>().AddKill();
                }
                RpcAssassinAtk(colliders[i].name);
            } else if (colliders[i].CompareTag("Monster")) {
                if (colliders[i].GetComponent<QuakeTotem>() != null) {
                    colliders[i].GetComponent<QuakeTotem>().SetExpired();
                } else if (colliders[i].GetComponent<FireTotem>() != null) {
                    colliders[i].GetComponent<FireTotem>().SetExpired();
                } else if (colliders[i].GetComponent<ShockTotem>() != null) {
                    colliders[i].GetComponent<ShockTotem>().SetExpired();
                } else if (colliders[i].GetComponent<JokerDuplication>() != null) {
                    colliders[i].GetComponent<JokerDuplication>().SetExpired();
                } else if (colliders[i].GetComponent<PlantGuard>() != null) {
                    colliders[i].GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                } else if (colliders[i].GetComponent<WolfGuard>() != null) {
                    colliders[i].GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                } else if (colliders[i].GetComponent<BearGuard>() != null) {
                    colliders[i].GetComponent<BearGuard>().SetExpired(damage == backAttackDamage ? 2 : 1);
                }
            }
        }
    }

    private bool CheckBackAttack() {
        // This returns true as soon as any Player-tagged collider is both in this AI's front cone
        // and has this AI within its rear region, as set by backAttackAngle.
        UnityEngine.Collider[] colliders = UnityEngine.Physics.OverlapSphere(transform.position, attackRadius);
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders[i].gameObject != gameObject && colliders[i].CompareTag("Player")) {
                UnityEngine.Vector3 targetDirection = colliders[i].transform.position - transform.position;
                UnityEngine.Vector3 selfDirection = transform.position - colliders[i].transform.position;
                if (UnityEngine.Vector3.Angle(transform.forward, targetDirection) < attackAngle / 2f
                    && UnityEngine.Vector3.Angle(colliders[i].transform.forward, selfDirection) >= backAttackAngle / 2f) {
                    return true;
                }
            }
        }
        return false;
    }

    private void CheckLock() {
        // Leaving Attack clears the lock and stops the polling. SetAttack restarts it on the next
        // call.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack) {
            isTargetLocked = false;
            if (IsInvoking("CheckLock")) {
                CancelInvoke("CheckLock");
            }
            return;
        }
        // Squared lengths avoid a square root. With attackRadius 2, the target must be closer than
        // a squared distance of 4.
        if ((playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius) {
            isTargetLocked = true;
        } else {
            isTargetLocked = false;
            if (IsInvoking("CheckLock")) {
                CancelInvoke("CheckLock");
            }
        }
    }

    private void CheckFlee() {
        // CheckFlee stops itself on Patrol and pauses during Cast.
        if (aiMotion.GetAIBehavior() == AIBehavior.Patrol) {
            if (IsInvoking("CheckFlee")) {
                CancelInvoke("CheckFlee");
            }
            return;
        }
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast) {
            return;
        }
        PlayerHealth playerHealth = playerSpot.GetComponent<PlayerHealth>();
        AIHealth aiHealth = playerSpot.GetComponent<AIHealth>();
        // While the target is above half health and faces this AI, the AI flees. Once it is behind
        // the target, or the target drops to half health or less, it returns to Attack. A target
        // with neither health component takes the low-health path.
        if ((playerHealth != null && playerHealth.GetHealthScale() > 0.5f) || (aiHealth != null && aiHealth.GetHealthScale() > 0.5f)) {
            UnityEngine.Vector3 selfDirection = transform.position - playerSpot.transform.position;
            if (UnityEngine.Vector3.Angle(playerSpot.transform.forward, selfDirection) < backAttackAngle / 2f) {
                if (aiMotion.GetAIBehavior() == AIBehavior.Attack) {
                    aiMotion.SetMotionFlee();
                }
            } else if (aiMotion.GetAIBehavior() == AIBehavior.Flee) {
                aiMotion.SetAIBehavior(AIBehavior.Attack);
            }
        } else if (aiMotion.GetAIBehavior() == AIBehavior.Flee) {
            aiMotion.SetAIBehavior(AIBehavior.Attack);
        }
    }

    private bool CheckSummonsIgnore() {
        // The first summon component found decides the result. A summon is ignored if it is
        // expired or its owner matches this AI's name, and any other object returns false.
        // playerSpot must be non-null.
        bool isIgnored = false;
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();
        if (quakeTotem != null) {
            isIgnored = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
        } else if (fireTotem != null) {
            isIgnored = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
        } else if (shockTotem != null) {
            isIgnored = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
        } else if (jokerDuplication != null) {
            isIgnored = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
        } else if (plantGuard != null) {
            isIgnored = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
        } else if (wolfGuard != null) {
            isIgnored = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
        } else if (bearGuard != null) {
            isIgnored = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;
        }
        return isIgnored;
    }
}
