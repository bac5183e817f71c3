/*
 * Gives an AI archer a multi-shot skill cast from skill slot zero that fires one arrow per shoot
 * point. CheckCastMultiAttack starts a repeating CheckMultiAttack. That loop stops itself when the
 * archer is dead, off slot zero or patrolling. Otherwise it casts once skillTimer reaches
 * multiAttackInterval, nothing blocks casting, the random roll passes and AIArcherAttack has a
 * lock. The MultiShoot animation event plays the sound on every instance and, on the server only,
 * spawns the arrows and returns the behaviour to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherMultiAttack : NetworkBehaviour
{
    // 多重射击的音效
    public AudioClip archerAttackSound;
    // 箭的预制体
    public GameObject arrowInstance;
    // 多重射击的各个发射点
    public Transform[] shootPoints;
    // 多重射击的箭速
    public float multiAttackForce;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 多重射击的冷却时间
    public float multiAttackInterval;
    // 施放技能的概率（0~10）
    public int castSkillProbability;

    // 音效组件
    private AudioSource audioSource;
    // 网络动画组件
    private NetworkAnimator networkAnimator;
    // AI 移动组件
    private AIMotion aiMotion;
    // AI 状态效果组件
    private AIEffect aiEffect;
    // AI 技能槽组件
    private AISkill aiSkill;
    // AI 弓箭手攻击组件
    private AIArcherAttack aiArcherAttack;
    // 技能计时器
    private float skillTimer;
    // 攻击目标
    private GameObject targetSpot;

    // 初始化组件与计时器
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiArcherAttack = GetComponent<AIArcherAttack>();
        // Starting at the full interval allows a cast on the first check; skillTimer counts up
        // only on the server.
        skillTimer = multiAttackInterval;
    }

    // 在服务器上累计技能计时
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        skillTimer += Time.deltaTime;
    }

    // 由 AIArcherAttack 调用，开始定期检查多重射击
    public void CheckCastMultiAttack(GameObject spotGO)
    {
        targetSpot = spotGO;

        if (!IsInvoking("CheckMultiAttack"))
        {
            // The IsInvoking guard keeps repeated calls from starting a second loop.
            InvokeRepeating("CheckMultiAttack", checkSkillInterval, checkSkillInterval);
        }
    }

    // 定期检查是否施放多重射击
    void CheckMultiAttack()
    {
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckMultiAttack"))
            {
                CancelInvoke("CheckMultiAttack");
            }

            return;
        }

        // With castSkillProbability 4, roll values 0 to 3 pass, giving a 40% chance per tick.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee
            || skillTimer < multiAttackInterval || aiEffect.CheckTremble() || aiEffect.CheckStun()
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        // Unlike dead aim, this skill has no range check, so a target lock is the only remaining
        // requirement.
        if (aiArcherAttack.GetTargetLocked())
        {
            skillTimer = 0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            Vector3 direction = targetSpot.transform.position - transform.position;

            if (!aiEffect.CheckCramp())
            {
                transform.rotation = Quaternion.LookRotation(direction);
            }

            networkAnimator.SetTrigger("IsMultiAttacking");
        }
    }

    // 动画事件：从每个发射点各射出一支箭
    void MultiShoot()
    {
        networkAnimator.animator.ResetTrigger("IsMultiAttacking");

        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        // An empty shootPoints array spawns nothing but still returns the behaviour to Attack.
        for (int i = 0; i < shootPoints.Length; i++)
        {
            // Each arrow faces the point's right axis, while its velocity follows the point's
            // forward axis.
            GameObject arrowObj = Instantiate(arrowInstance, shootPoints[i].position, Quaternion.LookRotation(shootPoints[i].right)) as GameObject;
            // The owner name and velocity are set on the server copy before NetworkServer.Spawn
            // sends it to clients.
            arrowObj.GetComponent<Arrow>().SetOwner(transform.name);

            Rigidbody arrowBody = arrowObj.GetComponent<Rigidbody>();
            arrowBody.velocity = multiAttackForce * shootPoints[i].forward;

            NetworkServer.Spawn(arrowObj);
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }
}
