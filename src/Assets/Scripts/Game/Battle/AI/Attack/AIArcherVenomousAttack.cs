/*
 * Gives an AI archer a venomous-arrow skill cast from skill slot two. CheckCastVenomousAttack
 * starts a repeating CheckVenomousAttack that cancels itself when the archer is dead, off slot two
 * or patrolling. The loop skips a tick while the archer is casting, fleeing, cooling down,
 * trembling or stunned, or when the random roll fails. Otherwise, given a lock from
 * AIArcherAttack, it stops the agent, faces the target unless cramped and fires the animator
 * trigger. The VenomousShoot animation event plays the sound on every instance and, on the server,
 * spawns one venomous arrow owned by this archer before returning to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherVenomousAttack : NetworkBehaviour
{
    // 剧毒射击的音效
    public AudioClip archerAttackSound;
    // 剧毒箭的预制体
    public GameObject venomousArrowInstance;
    // 剧毒箭的发射点
    public Transform shootPoint;
    // 剧毒箭的箭速
    public float venomousAttackForce;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 剧毒射击的冷却时间
    public float venomousAttackInterval;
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
        // Starting at the full interval allows a cast on the first check, and each cast resets
        // skillTimer to zero.
        skillTimer = venomousAttackInterval;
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

    // 由 AIArcherAttack 调用，开始定期检查剧毒射击
    public void CheckCastVenomousAttack(GameObject spotGO)
    {
        targetSpot = spotGO;

        if (!IsInvoking("CheckVenomousAttack"))
        {
            // Calling again while the loop is running only updates targetSpot.
            InvokeRepeating("CheckVenomousAttack", checkSkillInterval, checkSkillInterval);
        }
    }

    // 定期检查是否施放剧毒射击
    void CheckVenomousAttack()
    {
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckVenomousAttack"))
            {
                CancelInvoke("CheckVenomousAttack");
            }

            return;
        }

        // With castSkillProbability 5, roll values 0 to 4 pass, giving a 50% chance per tick.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee
            || skillTimer < venomousAttackInterval || aiEffect.CheckTremble() || aiEffect.CheckStun()
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        if (aiArcherAttack.GetTargetLocked())
        {
            skillTimer = 0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            // The direction comes from the latest targetSpot passed to CheckCastVenomousAttack.
            Vector3 direction = targetSpot.transform.position - transform.position;

            if (!aiEffect.CheckCramp())
            {
                transform.rotation = Quaternion.LookRotation(direction);
            }

            networkAnimator.SetTrigger("IsVenomousAttacking");
        }
    }

    // 动画事件：射出一支剧毒箭
    void VenomousShoot()
    {
        networkAnimator.animator.ResetTrigger("IsVenomousAttacking");

        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        // The arrow faces shootPoint's right axis, while its velocity follows shootPoint's forward
        // axis.
        GameObject venomousArrowObj = Instantiate(venomousArrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
        // The owner and velocity are set on the server copy before NetworkServer.Spawn sends it to
        // clients.
        venomousArrowObj.GetComponent<VenomousArrow>().SetOwner(transform.name);

        Rigidbody venomArrowBody = venomousArrowObj.GetComponent<Rigidbody>();
        venomArrowBody.velocity = venomousAttackForce * shootPoint.forward;

        NetworkServer.Spawn(venomousArrowObj);

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }
}
