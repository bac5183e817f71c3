/*
 * Gives a bot ogre a timed rock-throwing form. A repeating check rolls for a cast once the
 * cooldown has run and the bot is free, then fires the slinger animation. The animation event
 * marks the form active, shows the rock in hand and schedules SlingerOver, which hides the rock
 * again, and only the server returns the bot to Attack. Other code reads the state, prefab, shoot
 * point, speed and sound through the getters, and can toggle the hand rock with SetSlingVisible,
 * which never shows it outside the form.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIOrgeSlinger : NetworkBehaviour
{
    // 进入投石形态时的音效
    public AudioClip orgeSlingerSound;
    // 投石的音效
    public AudioClip orgeSlingSound;
    // 石块（Sling）的预制体
    public GameObject slingInstance;
    // 石块的发射点
    public Transform shootPoint;
    // 手中石块的网格渲染器（投出后暂时隐藏）
    public MeshRenderer slingMeshRenderer;
    // 石块的飞行速度
    public float slingAttackForce;
    // 投石形态的持续时间
    public float slingerDuration;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 投石形态的冷却时间
    public float slingerInterval;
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
    // 是否处于投石形态
    private bool isSlingering;

    // 初始化组件与计时器，手中石块先隐藏
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        skillTimer = slingerInterval;
        isSlingering = false;
        // isSlingering is already false here, so this call always hides the hand rock at start.
        SetSlingVisible(false);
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

    // 由 AIOrgeAttack 调用，开始定期检查投石形态
    public void CheckCastSlinger()
    {
        if (!IsInvoking("CheckSlinger"))
        {
            InvokeRepeating("CheckSlinger", checkSkillInterval, checkSkillInterval);
        }
    }

    // 定期检查是否进入投石形态
    private void CheckSlinger()
    {
        // The check keeps running only while the bot is in slot one, alive and not patrolling;
        // otherwise it stops until CheckCastSlinger is called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckSlinger"))
            {
                CancelInvoke("CheckSlinger");
            }

            return;
        }

        // Each check passes the roll with a chance of castSkillProbability out of 10, because the
        // integer range gives 0 to 9.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || isSlingering || skillTimer < slingerInterval
            || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        skillTimer = 0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsSlingering");
    }

    // 动画事件：进入投石形态，持续一段时间
    private void OrgeSlinger()
    {
        networkAnimator.animator.ResetTrigger("IsSlingering");

        audioSource.clip = orgeSlingerSound;
        audioSource.Play();

        // The flag must be set before SetSlingVisible(true), because that method shows the rock
        // only while isSlingering is true.
        isSlingering = true;
        SetSlingVisible(true);
        networkAnimator.animator.SetBool("IsSlinger", true);

        // Removing an earlier SlingerOver makes the form last its full duration from this cast.
        if (IsInvoking("SlingerOver"))
        {
            CancelInvoke("SlingerOver");
        }

        Invoke("SlingerOver", slingerDuration);

        if (!isServer)
        {
            return;
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 投石形态结束，收起手中石块
    private void SlingerOver()
    {
        isSlingering = false;
        SetSlingVisible(false);
        networkAnimator.animator.SetBool("IsSlinger", false);
    }

    // 是否处于投石形态
    public bool CheckSlingering()
    {
        return isSlingering;
    }

    // 投石的音效
    public AudioClip GetOrgeSlingSound()
    {
        return orgeSlingSound;
    }

    // 石块的发射点
    public Transform GetShootPoint()
    {
        return shootPoint;
    }

    // 石块的飞行速度
    public float GetSlingAttackForce()
    {
        return slingAttackForce;
    }

    // 石块的预制体
    public GameObject GetSlingInstance()
    {
        return slingInstance;
    }

    // 显示或隐藏手中石块（只在投石形态中显示）
    public void SetSlingVisible(bool visible)
    {
        // The requested visibility is combined with the form flag, so SetSlingVisible(true)
        // outside the form leaves the rock hidden.
        slingMeshRenderer.enabled = visible && isSlingering;
    }
}
