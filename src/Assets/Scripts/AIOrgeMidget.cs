/*
 * Lets a bot ogre shrink into a small form when its target is close. A repeating check stores the
 * latest target, rolls for a cast after the cooldown, and fires the animation only if the target
 * is within midgetMaxDistance. The animation event shrinks the bot on every instance and schedules
 * the return to normal size, and on the server it sets the behavior back to Attack. isMidgeting
 * blocks new casts meanwhile and is exposed along with the light-hit damage and sound.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIOrgeMidget : NetworkBehaviour
{
    // 变成侏儒时的音效
    public AudioClip orgeMidgetSound;
    // 侏儒形态轻击的音效
    public AudioClip orgeHitSound;
    // 侏儒形态的体型倍数
    public float midgetScale;
    // 侏儒形态的持续时间
    public float midgetDuration;
    // 侏儒形态轻击的伤害
    public int midgetAttackDamage;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 变成侏儒时与目标的最大距离
    public float midgetMaxDistance;
    // 侏儒形态的冷却时间
    public float midgetInterval;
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
    // 技能计时器
    private float skillTimer;
    // 是否处于侏儒形态
    private bool isMidgeting;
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
        // The timer starts at the full cooldown so the first cast is possible right away.
        skillTimer = midgetInterval;
        isMidgeting = false;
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

    // 由 AIOrgeAttack 调用，开始定期检查侏儒形态
    public void CheckCastMidget(GameObject spotGO)
    {
        // The target is overwritten on each call, so the check always measures against the most
        // recently passed object.
        targetSpot = spotGO;

        if (!IsInvoking("CheckMidget"))
        {
            InvokeRepeating("CheckMidget", checkSkillInterval, checkSkillInterval);
        }
    }

    // 定期检查是否变成侏儒（目标在范围内时）
    private void CheckMidget()
    {
        // Slot two is the only slot this skill runs in; any other slot, death or patrol cancels
        // the repeating check.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckMidget"))
            {
                CancelInvoke("CheckMidget");
            }

            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || isMidgeting || skillTimer < midgetInterval
            || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        Vector3 playerDir = targetSpot.transform.position - transform.position;

        // Squared lengths avoid a square root: with midgetMaxDistance 4 the limit is 16, so a
        // target 3 units away (9) qualifies. When the target is out of range the timer is left
        // untouched, so the next check tries again.
        if (playerDir.sqrMagnitude < (midgetMaxDistance * midgetMaxDistance))
        {
            skillTimer = 0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            networkAnimator.SetTrigger("IsMidgeting");
        }
    }

    // 动画事件：变成侏儒形态，持续一段时间
    private void OrgeMidget()
    {
        networkAnimator.animator.ResetTrigger("IsMidgeting");

        audioSource.clip = orgeMidgetSound;
        audioSource.Play();

        isMidgeting = true;
        transform.localScale = Vector3.one * midgetScale;
        networkAnimator.animator.SetBool("IsMidget", true);

        // Cancelling the old MidgetOver restarts the full duration from this cast.
        if (IsInvoking("MidgetOver"))
        {
            CancelInvoke("MidgetOver");
        }

        Invoke("MidgetOver", midgetDuration);

        if (!isServer)
        {
            return;
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 侏儒形态结束，恢复原来的体型
    private void MidgetOver()
    {
        isMidgeting = false;
        transform.localScale = Vector3.one;
        networkAnimator.animator.SetBool("IsMidget", false);
    }

    // 是否处于侏儒形态
    public bool CheckMidgeting()
    {
        return isMidgeting;
    }

    // 侏儒形态轻击的伤害
    public int GetMidgetAttackDamage()
    {
        return midgetAttackDamage;
    }

    // 侏儒形态轻击的音效
    public AudioClip GetOrgeHitSound()
    {
        return orgeHitSound;
    }
}
