/*
 * Drives one robot's movement on the server. Each frame Update sets the agent's speed from the
 * attack and frozen states, runs patrol or flee logic by behaviour, holds a locked cast facing,
 * charges poison damage for distance moved and drives the "IsMoving" animation. FixedUpdate pushes
 * the rigidbody forward during charge or backstab, while the agent is held stopped. Other
 * components change behaviour and modes through the setters. The stopped flag keeps Stop and
 * Resume calls paired.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMotion : NetworkBehaviour
{
    // 在巡逻点周围随机取点的半径
    public float patrolRadius = 5f;
    // 巡逻时更换巡逻点或放弃发现目标的最长时间
    public float patrolInterval = 10f;
    // 逃跑时每次远离目标的距离
    public float fleeDistance = 5f;
    // 攻击动画中的移动速度
    public float attackMoveSpeed = 1f;

    // 机器人的网络动画组件
    NetworkAnimator networkAnimator;
    // 机器人的导航组件
    NavMeshAgent navMeshAgent;
    // 机器人的刚体
    Rigidbody rigBody;
    // 机器人的状态组件
    AIEffect aiEffect;
    // 机器人的生命组件
    AIHealth aiHealth;

    // 机器人当前的行为
    AIBehavior aiBehavior;
    // 导航的默认移动速度
    float defaultSpeed;
    // 导航是否已经停止
    bool isNavMeshAgentStopped;
    // 是否处于攻击动画中
    bool isAttack;
    // 是否处于冲锋中
    bool isCharge;
    // 冲锋的速度
    float chargeSpeed;
    // 是否处于背刺中
    bool isBackStab;
    // 背刺的速度
    float backStabSpeed;
    // 是否保持施法时的朝向
    bool isOrientation;
    // 施法时保持的朝向
    Quaternion orientationRotation;
    // 地图上的巡逻点（"Respawn"标签的物体）
    GameObject[] patrolPoints;
    // 巡逻计时器
    float patrolTimer;
    // 逃跑时要远离的目标位置
    Vector3 fleePosition;
    // 上一帧的位置，用于计算剧毒状态的移动距离
    Vector3 lastPosition;
    // 发现的技能触发器
    GameObject skillSpot;
    // 发现的金币
    GameObject goldSpot;
    // 发现的宠物
    GameObject petSpot;

    // 机器人预启动
    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        rigBody = GetComponent<Rigidbody>();
        aiEffect = GetComponent<AIEffect>();
        aiHealth = GetComponent<AIHealth>();

        aiBehavior = AIBehavior.Patrol;
        // The agent's configured speed is taken once as the base, so each frame's slowdowns start
        // from it and do not compound.
        defaultSpeed = navMeshAgent.speed;
        isNavMeshAgentStopped = false;
        isAttack = false;
        isCharge = false;
        isBackStab = false;
        isOrientation = false;
        // Patrol points are collected once, so "Respawn" objects added later are not used.
        patrolPoints = GameObject.FindGameObjectsWithTag("Respawn");
        patrolTimer = 0;
        lastPosition = transform.position;
    }

    // 服务器端按行为移动机器人
    [ServerCallback]
    void Update()
    {
        if (aiEffect.CheckDead())
        {
            return;
        }

        // 攻击动画中减速，冻结状态按基础移动速率减速
        float speed = isAttack ? attackMoveSpeed : defaultSpeed;
        if (aiEffect.CheckFrozen())
        {
            speed *= aiEffect.GetFrozenBasicMoveRate();
        }
        navMeshAgent.speed = speed;

        if (aiBehavior == AIBehavior.Patrol)
        {
            Patrolling();
        }
        else if (aiBehavior == AIBehavior.Flee)
        {
            Fleeing();
        }

        if (isOrientation)
        {
            // Writing the stored rotation every frame overrides any turning by the agent while a
            // cast is aimed.
            transform.rotation = orientationRotation;
        }

        CalcVenomous();

        // The robot counts as moving only while the agent has path left beyond its stopping
        // distance and has not been stopped here.
        bool isMove = (navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance) && !isNavMeshAgentStopped;
        Animating(isMove);
    }

    // 服务器端冲锋和背刺时向前移动
    [ServerCallback]
    void FixedUpdate()
    {
        if (aiEffect.CheckDead() || aiEffect.CheckStun())
        {
            return;
        }

        if (isCharge)
        {
            // Movement goes straight along the current facing. A chargeSpeed of 10 with a 0.02 s
            // step moves 0.2 units per physics step.
            rigBody.MovePosition(rigBody.position + transform.forward * chargeSpeed * Time.fixedDeltaTime);
        }
        else if (isBackStab)
        {
            rigBody.MovePosition(rigBody.position + transform.forward * backStabSpeed * Time.fixedDeltaTime);
        }
    }

    // 返回机器人当前的行为
    public AIBehavior GetAIBehavior()
    {
        return aiBehavior;
    }

    // 设置机器人当前的行为
    public void SetAIBehavior(AIBehavior behavior)
    {
        aiBehavior = behavior;
    }

    // 停止导航
    public void StopNavMeshAgent()
    {
        // Acting only on an enabled agent of an active object, and only on a change, keeps the
        // flag true to the agent's real state.
        if (!isNavMeshAgentStopped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Stop();
            isNavMeshAgentStopped = true;
        }
    }

    // 恢复导航（死亡、眩晕、冲锋和背刺时不恢复）
    public void ResumeNavMeshAgent()
    {
        // Refusing here keeps the agent stopped through death, stun, charge and backstab, even if
        // another component asks to resume.
        if (aiEffect.CheckDead() || aiEffect.CheckStun() || isCharge || isBackStab)
        {
            return;
        }

        if (isNavMeshAgentStopped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Resume();
            isNavMeshAgentStopped = false;
        }
    }

    // 设置是否处于攻击动画中
    public void SetMotionAttack(bool attack)
    {
        isAttack = attack;
    }

    // 开始逃跑，远离当前目标（攻击时导航的目的地就是目标的位置）
    public void SetMotionFlee()
    {
        aiBehavior = AIBehavior.Flee;
        fleePosition = navMeshAgent.destination;
        SetFleeDestination();
    }

    // 设置是否冲锋及冲锋的速度
    public void SetMotionCharge(bool charge, float speed)
    {
        isCharge = charge;
        chargeSpeed = speed;
        if (charge)
        {
            StopNavMeshAgent();
        }
    }

    // 设置是否背刺及背刺的速度
    public void SetMotionBackStab(bool backStab, float speed)
    {
        isBackStab = backStab;
        backStabSpeed = speed;
        if (backStab)
        {
            StopNavMeshAgent();
        }
    }

    // 设置是否保持施法时的朝向（调用前已朝向目标）
    public void SetMotionOrientation(bool orientation)
    {
        isOrientation = orientation;
        // The current rotation is captured on every call, including calls that turn the lock off.
        orientationRotation = transform.rotation;
    }

    // 设置发现的技能触发器
    public void SetSkillSpot(GameObject spot)
    {
        skillSpot = spot;
        // Resetting the timer gives each newly found goal a full patrolInterval to be reached.
        patrolTimer = 0;
    }

    // 设置发现的金币
    public void SetGoldSpot(GameObject spot)
    {
        goldSpot = spot;
        patrolTimer = 0;
    }

    // 设置发现的宠物
    public void SetPetSpot(GameObject spot)
    {
        petSpot = spot;
        patrolTimer = 0;
    }

    // 巡逻：先前往技能触发器、金币、宠物，否则在巡逻点之间走动
    void Patrolling()
    {
        patrolTimer += Time.deltaTime;

        // Goals are chosen as skill trigger first, then coin, then pet. A destroyed object
        // compares equal to null in Unity, so a goal that was picked up drops out by itself.
        GameObject spot = skillSpot != null ? skillSpot : (goldSpot != null ? goldSpot : petSpot);
        if (spot != null)
        {
            navMeshAgent.SetDestination(spot.transform.position);

            // 太久没有到达就放弃这个目标
            if (patrolTimer >= patrolInterval)
            {
                patrolTimer = 0;
                if (spot == skillSpot)
                {
                    skillSpot = null;
                }
                else if (spot == goldSpot)
                {
                    goldSpot = null;
                }
                else
                {
                    petSpot = null;
                }
            }
            return;
        }

        // A new patrol destination is chosen on arrival or after patrolInterval, whichever comes
        // first.
        if (patrolTimer >= patrolInterval || navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance)
        {
            patrolTimer = 0;
            navMeshAgent.SetDestination(GetPatrolPoint());
        }
    }

    // 返回随机一个巡逻点周围的随机位置
    Vector3 GetPatrolPoint()
    {
        Vector3 center = patrolPoints.Length > 0 ? patrolPoints[Random.Range(0, patrolPoints.Length)].transform.position : transform.position;
        // The offset lies in a square around the point. A radius of 5 gives up to ±5 in both x and
        // z.
        return center + new Vector3(Random.Range(-patrolRadius, patrolRadius), 0, Random.Range(-patrolRadius, patrolRadius));
    }

    // 逃跑：到达逃跑点后继续远离目标
    void Fleeing()
    {
        if (navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance)
        {
            SetFleeDestination();
        }
    }

    // 设置远离目标的逃跑点
    void SetFleeDestination()
    {
        // The flee step is a fixed distance straight away from the threat on the ground plane. A
        // robot at (0,0,0) fleeing a threat at (3,0,4) with fleeDistance 5 heads to (-3,0,-4). A
        // robot standing exactly on the threat position gets its own position as destination.
        Vector3 away = transform.position - fleePosition;
        away.y = 0;
        navMeshAgent.SetDestination(transform.position + away.normalized * fleeDistance);
    }

    // 剧毒状态下按移动距离扣血（冲锋时由AIWarriorCharge计算）
    void CalcVenomous()
    {
        Vector3 moved = transform.position - lastPosition;
        // The last position updates even while charging, so distance covered in a charge is never
        // counted later.
        lastPosition = transform.position;

        if (isCharge)
        {
            return;
        }

        int damage = aiEffect.CheckVenomous(moved.magnitude);
        if (damage > 0)
        {
            string owner = aiEffect.GetVenomousOwner();
            // A kill is credited only when this damage kills the robot and the poison has a named
            // owner other than the robot itself.
            if (aiHealth.TakeDamage(damage) && owner != string.Empty && transform.name != owner)
            {
                GameObject ownerObject = GameObject.Find(owner);
                if (ownerObject != null)
                {
                    PlayerScore playerScore = ownerObject.GetComponent<PlayerScore>();
                    AIScore aiScore = ownerObject.GetComponent<AIScore>();
                    if (playerScore != null)
                    {
                        playerScore.AddKill();
                    }
                    else if (aiScore != null)
                    {
                        aiScore.AddKill();
                    }
                }
            }
        }
    }

    // 移动动画
    void Animating(bool isMove)
    {
        networkAnimator.animator.SetBool("IsMoving", isMove);
    }
}
