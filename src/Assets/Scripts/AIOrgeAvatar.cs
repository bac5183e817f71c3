/*
 * Lets a bot ogre grow into a larger form for a while. A repeating check, started from outside,
 * rolls for a cast once the cooldown has passed and the bot is free, then fires the avatar
 * animation. Its animation event enlarges the bot on every instance and schedules the return to
 * normal size, and only the server switches the behavior back to Attack. isAvataring blocks new
 * casts during the form, and other code can read it through CheckAvataring along with the damage,
 * radius and sound getters.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIOrgeAvatar : NetworkBehaviour
{
    // 变身巨人时的音效
    public AudioClip orgeAvatarSound;
    // 巨人形态重击的音效
    public AudioClip orgeClobberSound;
    // 巨人形态的体型倍数
    public float avatarScale;
    // 巨人形态的持续时间
    public float avatarDuration;
    // 巨人形态重击的伤害
    public int avatarAttackDamage;
    // 巨人形态重击的半径
    public float avatarAttackRadius;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 巨人形态的冷却时间
    public float avatarInterval;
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
    // 是否处于巨人形态
    private bool isAvataring;

    // 初始化组件与计时器
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // The timer starts full so the first cast is allowed immediately.
        skillTimer = avatarInterval;
        isAvataring = false;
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

    // 由 AIOrgeAttack 调用，开始定期检查巨人形态
    public void CheckCastAvatar()
    {
        if (!IsInvoking("CheckAvatar"))
        {
            // The guard prevents duplicate repeating schedules when this is called again while the
            // check is already running.
            InvokeRepeating("CheckAvatar", checkSkillInterval, checkSkillInterval);
        }
    }

    // 定期检查是否变身巨人
    private void CheckAvatar()
    {
        // Leaving slot zero, dying or patrolling stops the check until CheckCastAvatar is called
        // again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckAvatar"))
            {
                CancelInvoke("CheckAvatar");
            }

            return;
        }

        // isAvataring keeps a second cast from starting while the form is active, and the random
        // roll passes on values below castSkillProbability out of 0 to 9.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || isAvataring || skillTimer < avatarInterval
            || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        skillTimer = 0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsAvataring");
    }

    // 动画事件：变成巨人形态，持续一段时间
    private void OrgeAvatar()
    {
        networkAnimator.animator.ResetTrigger("IsAvataring");

        audioSource.clip = orgeAvatarSound;
        audioSource.Play();

        isAvataring = true;
        // Scale is set absolutely, not multiplied, so repeated casts never compound the size.
        transform.localScale = Vector3.one * avatarScale;
        networkAnimator.animator.SetBool("IsAvatar", true);

        // Cancelling a pending AvatarOver first means the duration is counted from this cast, so
        // an older timer cannot end the new form early.
        if (IsInvoking("AvatarOver"))
        {
            CancelInvoke("AvatarOver");
        }

        Invoke("AvatarOver", avatarDuration);

        if (!isServer)
        {
            return;
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 巨人形态结束，恢复原来的体型
    private void AvatarOver()
    {
        isAvataring = false;
        transform.localScale = Vector3.one;
        networkAnimator.animator.SetBool("IsAvatar", false);
    }

    // 是否处于巨人形态
    public bool CheckAvataring()
    {
        return isAvataring;
    }

    // 巨人形态重击的伤害
    public int GetAvatarAttackDamage()
    {
        return avatarAttackDamage;
    }

    // 巨人形态重击的半径
    public float GetAvatarAttackRadius()
    {
        return avatarAttackRadius;
    }

    // 巨人形态重击的音效
    public AudioClip GetOrgeClobberSound()
    {
        return orgeClobberSound;
    }
}
