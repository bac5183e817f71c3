/*
 * Drives the server-side chase and ranged attack of an AI joker, fed by sibling range scripts.
 * SetSpot picks a target while patrolling, switches to Attack and, for a player, starts the skill
 * check that matches the current skill slot. SetAttack starts a repeating raycast that sets
 * isTargetLocked and, once locked, fires the attack animation. SetFleeBegin and SetFleeOver switch
 * between Attack and Flee. Each frame Update stops or resumes the nav agent, drops back to Patrol
 * when the joker or its target is dead, gone, cloaked or an ignorable summon, and otherwise steers
 * toward the target.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AIJokerAttack : NetworkBehaviour
{
    /*
    AI 조커 공격 스크립트

    AIJokerAttack.cs
    */

    public AudioClip jokerAttackSound;
    /// <summary>
    /// Prefab spawned on the server for each attack; it is told its owner's name before it is
    /// spawned on the network.
    /// </summary>
    public GameObject bounceBall;

    /// <summary>
    /// Gives the ball its spawn position and facing, and the height the aim ray starts from.
    /// </summary>
    public Transform shootPoint;

    /// <summary>
    /// Maximum length of the lock ray, so a target farther away than this is never locked.
    /// </summary>
    public float aimCheckRange;
    /// <summary>
    /// Seconds between CheckAim runs once SetAttack has started them.
    /// </summary>
    public float aimCheckInterval;

    public float aimOffset;

    /// <summary>
    /// Compared against Random.Range(0, 10), which returns 0 to 9: a value of 3 reacts to a spotted
    /// monster on rolls 0, 1 and 2, about 30% of the time; 10 or more always reacts, and 0 never
    /// does.
    /// </summary>
    public int monsterSpotProbability;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    NavMeshAgent navMeshAgent;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;

    AIJokerDuplicate aiJokerDuplicate;
    AIJokerTeleport aiJokerTeleport;
    AIJokerBombing aiJokerBombing;

    /// <summary>
    /// Written only by CheckAim; true while the last ray hit the current target directly. While it
    /// is true, Update also halts the nav agent so the joker stands still to shoot.
    /// </summary>
    bool isTargetLocked;

    GameObject playerSpot;
    PlayerEffect playerSpotEffect;
    AIEffect aiSpotEffect;
    AssassinCloak assassinCloak;
    AIAssassinCloak aiAssassinCloak;

    /// <summary>
    /// Caches sibling components and clears the lock; every other method relies on these references
    /// being set.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        aiJokerDuplicate = GetComponent<AIJokerDuplicate>();
        aiJokerTeleport = GetComponent<AIJokerTeleport>();
        aiJokerBombing = GetComponent<AIJokerBombing>();

        isTargetLocked = false;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Copies whether the Attack animator state is playing into AIMotion every frame.
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // The agent halts while a shot is lined up, while casting, and during the Duplicate or
        // Bombing states; otherwise movement resumes.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            CheckCurrentAnimatorState("Duplicate") || CheckCurrentAnimatorState("Bombing"))
        {
            aiMotion.StopNavMeshAgent();
        }
        else
        {
            aiMotion.ResumeNavMeshAgent();
        }

        // Target checks run only in Attack and Flee; in Patrol or Cast the rest of this method is
        // skipped.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee)
        {
            return;
        }
        // 대상이 살아 있는지 확인
        if (aiEffect.CheckDead())
        {
            // Returning to Patrol also lets the next SetSpot call pick a new target.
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
            // Covers a destroyed or unset target and a monster target rejected by
            // CheckSummonsIgnore; the null test comes first because CheckSummonsIgnore reads
            // components from playerSpot.
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
            (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
        {
            // A cloaked player or AI target is dropped instead of chased.
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else
        {
            // Only Attack steers toward the target; in Flee the destination is not touched here.
            if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
            {
                navMeshAgent.SetDestination(playerSpot.transform.position);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
    }

    /// <summary>
    /// Called on every stay step for a player, and on entry for a monster. The target and its
    /// cached effect and cloak components, any of which may be null, are replaced only in Patrol. A
    /// dead, cloaked, ignored or unlucky monster target leaves the behavior unchanged even though
    /// the fields now hold it. Otherwise the joker switches to Attack.
    /// </summary>
    public void SetSpot(GameObject spotGO) // AIJokerSpot에서 받아 옴
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
        {
            return;
        }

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
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
        {
            return;
        }

        if (playerSpot != null && playerSpot.CompareTag("Monster"))
        {
            // 일정 확률로 반응, 무시할 소환수에는 반응하지 않음
            if (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())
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

        // Skill checks start only against players; a monster target only gets the plain attack
        // through SetAttack.
        if (playerSpot.CompareTag("Player"))
        {
            // 서버에서 스킬 슬롯을 확인하고 스킬을 시전
            int slot = aiSkill.GetSkillSlot();
            if (slot == Constants.SKILL_SLOT_ZERO) // 조커 분신
            {
                aiJokerDuplicate.CheckCastDuplicate(playerSpot);
            }
            else if (slot == Constants.SKILL_SLOT_ONE) // 조커 이동
            {
                aiJokerTeleport.CheckCastTeleport();
            }
            else if (slot == Constants.SKILL_SLOT_TWO) // 조커 폭격
            {
                aiJokerBombing.CheckCastBombing(playerSpot);
            }
        }
    }

    /// <summary>
    /// Called on every stay step for each player or monster in attack range. Outside Attack the
    /// duplicate stops turning. In Attack it turns toward the target, and for the current target a
    /// CheckAim loop is kept running. Once the target is locked, one attack fires, but only from
    /// Idle or Move, so an attack already playing is not restarted.
    /// </summary>
    public void SetAttack(GameObject attackGO) // AIJokerDetectAttack에서 받아 옴
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            aiJokerDuplicate.CheckDuplicateTurning(false);
            return;
        }

        aiJokerDuplicate.CheckDuplicateTurning(true);

        // 추격 중인 대상일 때만 공격
        if (attackGO == playerSpot)
        {
            // The IsInvoking guard keeps a single CheckAim loop, whose first run happens
            // immediately (delay 0).
            if (!IsInvoking("CheckAim"))
            {
                InvokeRepeating("CheckAim", 0.0f, aimCheckInterval);
            }

            if (isTargetLocked)
            {
                // 공격 중일 때는 몸체 공격이 발동되지 않도록
                if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
                {
                    if (!aiEffect.CheckStun()) // 스턴 중일 때는 몸체 공격이 발동되지 않도록
                    {
                        // 대상 바라보기
                        Vector3 direction = playerSpot.transform.position - transform.position;

                        if (!aiEffect.CheckCramp()) // 속박 중에는 회전하지 않음
                        {
                            // The direction is not flattened, so a target higher or lower than the
                            // joker tilts the body.
                            transform.rotation = Quaternion.LookRotation(direction);
                        }

                        Animating();
                        aiMotion.SetMotionAttack(true);

                        // Lets a connected duplicate attack at the same time as the body.
                        aiJokerDuplicate.CheckDuplicateAttack(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only base layer 0 is checked, by state name.
    /// </summary>
    bool CheckCurrentAnimatorState(string name)
    {
        // 현재 애니메이터 상태 확인
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Clears the attack trigger and plays the sound wherever this runs; only the server goes on to
    /// spawn the ball.
    /// </summary>
    void BounceAttack()
    {
        // 공격 구체 소환
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = jokerAttackSound; // 컴포넌트에 설정할 필요가 없는 오디오
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        BounceAttackDamage(); // 서버에서 공격 구체 생성
    }

    void BounceAttackDamage()
    {
        // The ball takes its position and facing from shootPoint; its owner is set before Spawn so
        // the spawned object already carries it.
        GameObject bounceBallInstance = Instantiate(bounceBall, shootPoint.position, shootPoint.rotation);
        BounceBall bounceBallScript = bounceBallInstance.GetComponent<BounceBall>();
        bounceBallScript.SetBounceBallOwner(transform.name); // 생성자 전달
        NetworkServer.Spawn(bounceBallInstance);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    /// <summary>
    /// Runs on the InvokeRepeating timer. It cancels itself and clears the lock once the joker
    /// leaves Attack or loses its target. Otherwise it casts one ray toward the target and locks
    /// only if the first collider hit is on the target object itself; anything in between leaves
    /// the target unlocked.
    /// </summary>
    void CheckAim()
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null)
        {
            isTargetLocked = false;
            if (IsInvoking("CheckAim"))
            {
                CancelInvoke("CheckAim");
            }
            return;
        }

        Vector3 originalDir = playerSpot.transform.position - transform.position;
        // 기둥 등에 막혀서 공격할 수 없는 경우가 있어서 레이 시작 위치를 본체에서 대상 방향으로 aimOffset만큼 옮김
        Vector3 normVec = originalDir.normalized;
        Vector3 rayOrigin = transform.position + normVec * aimOffset;
        rayOrigin.y = shootPoint.position.y; // y 위치를 발사체 발사 위치로 맞춰 줌

        bool isLock = false;
        // Only the origin moves; the direction stays body-to-target. With aimOffset 1 and a target
        // 5 units away, the ray starts 1 unit toward the target, at shootPoint height.
        Ray ray = new Ray(rayOrigin, originalDir);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, aimCheckRange))
        {
            if (playerSpot != null)
            {
                if (hit.collider.gameObject == playerSpot)
                {
                    isLock = true;
                }
            }
        }
        // A miss within aimCheckRange, including a target beyond that range, unlocks.
        isTargetLocked = isLock;
    }

    /// <summary>
    /// Flee starts only while attacking and only for the current target; other players in range are
    /// ignored.
    /// </summary>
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

    /// <summary>
    /// Returns to Attack when that same target leaves flee range; a target that dies or cloaks
    /// during Flee is handled by Update instead.
    /// </summary>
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
    /// Looks for seven summon types in a fixed order and uses only the first one found. A summon is
    /// ignored when it has expired or when its owner name equals this joker's name, so the joker's
    /// own duplicate is skipped. A monster with none of these components is never ignored.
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

    void UNetVersion() { }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
    public override void OnDeserialize(NetworkReader reader, bool initialState) { }
}
