/*
 * Lets a bot joker blink away from or ahead of its target. Once started, a repeating check rolls
 * for a cast when the cooldown has run out and the bot is free, picks a randomized destination and
 * fires the teleport animation. The animation event then plays the sound on every instance, while
 * only the server moves the bot and returns it from Cast to Attack. skillTimer advances only on
 * the server. The Cast behavior set here blocks further rolls until that event runs.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIJokerTeleport : NetworkBehaviour
{
    // 瞬移的音效
    public AudioClip teleportSound;

    // 瞬移的最短距离
    public float teleportMinDistance;
    // 瞬移的最远距离
    public float teleportMaxDistance;
    // 瞬移方向的随机偏转角度（总角度）
    public float teleportAngle;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 瞬移的冷却时间
    public float teleportInterval;

    // 施放技能的概率（0~10）
    public int castSkillProbability;

    // 音效组件
    AudioSource audioSource;
    // 网络动画组件
    NetworkAnimator networkAnimator;
    // 导航组件
    NavMeshAgent navMeshAgent;
    // AI 移动组件
    AIMotion aiMotion;
    // AI 状态效果组件
    AIEffect aiEffect;
    // AI 技能槽组件
    AISkill aiSkill;

    // 瞬移的目的地
    Vector3 teleportPosition;

    // 技能计时器
    float skillTimer;

    // 初始化组件与计时器
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        teleportPosition = Vector3.zero;

        // Starting the timer at the full cooldown makes the first teleport available at once
        // instead of after one interval.
        skillTimer = teleportInterval;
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

    // 由 AIJokerAttack 调用，开始定期检查瞬移
    public void CheckCastTeleport()
    {
        // The guard keeps repeated calls from stacking several repeating schedules of the same
        // check.
        if (!IsInvoking("CheckTeleport"))
        {
            InvokeRepeating("CheckTeleport", checkSkillInterval, checkSkillInterval);
        }
    }

    // 定期检查是否施放瞬移，并选定远离目标的目的地
    void CheckTeleport()
    {
        // Death, a different skill slot or patrolling ends the repeating check entirely, and it
        // resumes only when CheckCastTeleport is called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckTeleport"))
            {
                CancelInvoke("CheckTeleport");
            }
            return;
        }

        // Random.Range with ints returns 0 to 9, so a probability of 3 passes on 0, 1 and 2, which
        // is a 30% chance per check.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            skillTimer < teleportInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() ||
            Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        // 攻击时面向目标，所以向身后瞬移；逃跑时背对目标，所以向前方瞬移
        Vector3 direction = (aiMotion.GetAIBehavior() == AIBehavior.Attack) ? -transform.forward : transform.forward;
        direction.y = 0.0f;
        // The yaw is spread evenly around the base direction: with teleportAngle 60 it turns by
        // anything from -30 to 30 degrees.
        direction = Quaternion.Euler(0.0f, Random.Range(-teleportAngle / 2.0f, teleportAngle / 2.0f), 0.0f) * direction.normalized;

        // Example: at the origin facing +z while attacking, with no turn and a distance of 5, the
        // destination is (0, 0, -5).
        teleportPosition = transform.position + direction * Random.Range(teleportMinDistance, teleportMaxDistance);

        skillTimer = 0.0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsTeleporting");
    }

    // 动画事件：在服务器上把小丑移动到目的地
    void Teleport()
    {
        networkAnimator.animator.ResetTrigger("IsTeleporting");
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = teleportSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        // 关闭导航组件后再移动，重新开启时导航组件会从新位置出发
        navMeshAgent.enabled = false;
        transform.position = teleportPosition;
        navMeshAgent.enabled = true;

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }
}
