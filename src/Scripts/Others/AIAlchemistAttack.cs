/*
 * Drives the melee side of an AI alchemist on the server, with the AI's state held as the
 * AIBehavior in AIMotion. SetSpot moves a patrolling AI to Attack for a valid target and may start
 * a skill check. Update then chases that target or drops back to Patrol when the target dies,
 * hides, or turns out to be an ignorable summon. SetAttack turns and swings when the target is
 * close, and the AlchemistHit animation event damages everything in a cone. Hit players bleed if
 * they survive, and hit summons are expired. CheckLock keeps isTargetLocked current so Update can
 * hold the NavMeshAgent still in range.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistAttack : NetworkBehaviour
{
    // 炼金术士攻击的音效
    public AudioClip alchemistAttackSound;
    // 攻击伤害
    public int attackDamage;
    // 攻击半径
    public float attackRadius;
    // 攻击角度
    public float attackAngle;
    // 出血持续时间
    public float bleedingDuration;
    // 出血扣血的间隔
    public float bleedingDamageRate;
    // 出血每次扣血的数量
    public int bleedingDamage;
    // 检查目标是否锁定的间隔
    public float lockCheckInterval;
    // 把怪物当作目标的概率（0~10）
    public int monsterSpotProbability;

    // 音效组件
    private AudioSource audioSource;
    // 网络动画组件
    private NetworkAnimator networkAnimator;
    // 导航组件
    private NavMeshAgent navMeshAgent;
    // AI 移动组件
    private AIMotion aiMotion;
    // AI 状态效果组件
    private AIEffect aiEffect;
    // AI 技能槽组件
    private AISkill aiSkill;
    // AI 燃烧瓶技能组件
    private AIAlchemistMolotov aiAlchemistMolotov;
    // AI 药水技能组件
    private AIAlchemistPotion aiAlchemistPotion;
    // 目标是否在攻击半径内
    private bool isTargetLocked;
    // 当前目标
    private GameObject playerSpot;
    // 目标的玩家状态效果
    private PlayerEffect playerSpotEffect;
    // 目标的 AI 状态效果
    private AIEffect aiSpotEffect;
    // 目标的刺客隐身组件
    private AssassinCloak assassinCloak;
    // 目标的 AI 刺客隐身组件
    private AIAssassinCloak aiAssassinCloak;

    // 初始化组件
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiAlchemistMolotov = GetComponent<AIAlchemistMolotov>();
        aiAlchemistPotion = GetComponent<AIAlchemistPotion>();
        isTargetLocked = false;
    }

    // 在服务器上追击目标，目标失效时回到巡逻
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // The agent also stays still while casting or while the Molotov or Potion animations play,
        // so skills are thrown from a standing position.
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast
            || CheckCurrentAnimatorState("Molotov") || CheckCurrentAnimatorState("Potion"))
        {
            aiMotion.StopNavMeshAgent();
        }
        else
        {
            aiMotion.ResumeNavMeshAgent();
        }

        // Only Attack and Flee are validated here. Both fall back to Patrol on a bad target, but
        // only Attack sets a chase destination.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee)
        {
            return;
        }

        // The AI's own death is checked first, so a dead alchemist returns to Patrol whatever
        // state its target is in.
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
        else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if ((assassinCloak != null && assassinCloak.CheckCloaking())
                 || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
        else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
        {
            navMeshAgent.SetDestination(playerSpot.transform.position);
        }
    }

    // 由 AIAlchemistSpot 调用：巡逻中发现目标时开始攻击，并按技能槽开始检查技能
    public void SetSpot(GameObject spotGO)
    {
        // Only a patrolling AI accepts a new target, so spotting is ignored while it is already
        // attacking, fleeing or casting.
        if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
        {
            return;
        }

        // spotGO must be non-null. Components are cached only when the object changes, and the new
        // object is remembered even if one of the checks below rejects it.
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
            // Random.Range with ints returns 0 to 9, so a monster is engaged only when the roll
            // falls below monsterSpotProbability. For example, 3 lets rolls 0, 1 and 2 through,
            // about 30%. A value of 0 never engages and 10 always does, unless the summon is
            // ignorable.
            if (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())
            {
                return;
            }
        }

        if ((assassinCloak != null && assassinCloak.CheckCloaking())
            || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
        {
            return;
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // Skills are considered only against Player-tagged targets. The skill slot picks whether
        // the Molotov or the potion check runs.
        if (playerSpot.CompareTag("Player"))
        {
            int skillSlot = aiSkill.GetSkillSlot();

            if (skillSlot == Constants.SKILL_SLOT_ONE)
            {
                aiAlchemistMolotov.CheckCastMolotov(playerSpot);
            }
            else if (skillSlot == Constants.SKILL_SLOT_TWO)
            {
                aiAlchemistPotion.CheckCastPotion(playerSpot);
            }
        }
    }

    // 由 AIAlchemistDetectAttack 调用：目标在攻击范围内时面向目标并挥刀
    public void SetAttack(GameObject attackGO)
    {
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            return;
        }

        if (attackGO == playerSpot)
        {
            if (!IsInvoking("CheckLock"))
            {
                InvokeRepeating("CheckLock", 0f, lockCheckInterval);
            }

            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
            {
                // A stunned AI neither turns nor swings. A cramped one still swings but keeps its
                // current facing.
                if (!aiEffect.CheckStun())
                {
                    Vector3 direction = playerSpot.transform.position - transform.position;

                    if (!aiEffect.CheckCramp())
                    {
                        transform.rotation = Quaternion.LookRotation(direction);
                    }

                    Animating();
                    aiMotion.SetMotionAttack(true);
                }
            }
        }
    }

    // 检查当前动画状态
    private bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    // 触发攻击动画
    private void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    // 动画事件：在服务器上对扇形范围内的对象造成伤害
    private void AlchemistHit()
    {
        // Resetting the trigger stops a queued trigger from replaying the swing.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        if (aiEffect.CheckDead())
        {
            return;
        }

        audioSource.clip = alchemistAttackSound;
        audioSource.Play();

        // The swing sound plays on every instance, but damage and summon expiry happen only on the
        // server.
        if (!isServer)
        {
            return;
        }

        Collider[] targets = Physics.OverlapSphere(transform.position, attackRadius);

        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameObject != gameObject)
            {
                Vector3 targetVec = targets[i].transform.position - transform.position;

                // The cone accepts colliders less than half of attackAngle away from forward, for
                // example within 60° for an angle of 120.
                if (Vector3.Angle(transform.forward, targetVec) < attackAngle / 2f)
                {
                    if (targets[i].CompareTag("Player"))
                    {
                        AlchemistHitTarget(targets[i].gameObject);
                    }
                    else if (targets[i].CompareTag("Monster"))
                    {
                        CheckSummons(targets[i].gameObject);
                    }
                }
            }
        }
    }

    // 对目标造成伤害，没有击杀时使其出血
    private void AlchemistHitTarget(GameObject target)
    {
        GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();

        // A curing gargoyle takes no damage and gets no bleeding or hit-sound RPC.
        if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
        {
            return;
        }

        PlayerHealth targetHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();

        PlayerEffect targetEffect = target.GetComponent<PlayerEffect>();
        AIEffect targetAIEffect = target.GetComponent<AIEffect>();

        int damage = attackDamage;

        GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
        {
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }

        // A kill is credited to this AI's own AIScore. Only a target that survived the hit is made
        // to bleed, with this object's name passed as the source.
        if (targetHealth != null && targetHealth.TakeDamage(damage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (aiHealth != null && aiHealth.TakeDamage(damage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (targetEffect != null)
        {
            targetEffect.SetBleeding(transform.gameObject.name, bleedingDuration, bleedingDamageRate, bleedingDamage);
        }
        else
        {
            targetAIEffect.SetBleeding(transform.gameObject.name, bleedingDuration, bleedingDamageRate, bleedingDamage);
        }

        RpcAlchemistHit(target.name);
    }

    // 在所有客户端播放受击音效
    [ClientRpc]
    void RpcAlchemistHit(string name)
    {
        // The lookup is by name, so names must be unique on each client.
        GameObject target = GameObject.Find(name);

        if (target == null)
        {
            return;
        }

        PlayerHealth targetHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();

        if (targetHealth != null)
        {
            targetHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    // 击中召唤物时使其失效
    private void CheckSummons(GameObject target)
    {
        // The first matching summon component decides which SetExpired runs. The guard types
        // receive the SummonChange.CHANGE value as an int, which BearGuard subtracts from its
        // remaining count.
        if (target.GetComponent<QuakeTotem>() != null)
        {
            target.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (target.GetComponent<FireTotem>() != null)
        {
            target.GetComponent<FireTotem>().SetExpired();
        }
        else if (target.GetComponent<ShockTotem>() != null)
        {
            target.GetComponent<ShockTotem>().SetExpired();
        }
        else if (target.GetComponent<JokerDuplication>() != null)
        {
            target.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (target.GetComponent<PlantGuard>() != null)
        {
            target.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (target.GetComponent<WolfGuard>() != null)
        {
            target.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (target.GetComponent<BearGuard>() != null)
        {
            target.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }

    // 定期检查目标是否仍在攻击半径内
    private void CheckLock()
    {
        // The lock is meaningful only during Attack. Any other behavior clears it and stops the
        // timer, letting Update resume the agent.
        if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
        {
            isTargetLocked = false;

            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }

            return;
        }

        // Squared distance is compared with the squared radius. Leaving the radius unlocks and
        // cancels the timer until the next SetAttack restarts it.
        if ((playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius)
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

    // 目标是已失效或属于自己的召唤物时忽略它
    private bool CheckSummonsIgnore()
    {
        bool isIgnore = false;

        // Callers check that playerSpot is non-null before this runs. The first summon type found
        // decides the result.
        QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
        FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
        ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
        JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
        PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
        WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
        BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

        if (quakeTotem != null)
        {
            // A summon is ignored when it has expired or its owner name matches this alchemist's
            // object name.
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

        // A monster that carries none of these components is never ignored, so it stays a valid
        // target.
        return isIgnore;
    }
}
