using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 몬스터 AI를 가진 가고일의 치료 스킬을 관리하는 클래스
/// </summary>
public class AIGargoyleCure : NetworkBehaviour
{
    /// <summary>
    /// 치료 스킬에 맞았을 때 발생하는 사운드 할당
    /// </summary>
    public AudioClip cureHitSound;
    
    /// <summary>
    /// 스킬 사용 체크 간격
    /// </summary>
    public float checkSkillInterval;

    /// <summary>
    /// 치료 간격
    /// </summary>
    public float cureInterval;

    /// <summary>
    /// 스킬 시전 시의 확률
    /// </summary>
    public int castSkillProbability;

    /// <summary>
    /// 컴포넌트 캐싱
    /// </summary>
    private NetworkAnimator networkAnimator;
    private AudioSource audioSource;
    private AIMotion aiMotion;
    private AIHealth aiHealth;
    private AIEffect aiEffect;
    private AISkill aiSkill;

    /// <summary>
    /// 스킬 간격 타이머
    /// </summary>
    private float skillTimer;

    /// <summary>
    /// 초기화
    /// </summary>
    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        audioSource = GetComponent<AudioSource>();
        aiMotion = GetComponent<AIMotion>();
        aiHealth = GetComponent<AIHealth>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        skillTimer = cureInterval;
    }

    /// <summary>
    /// 스킬 간격 타이머 작동
    /// </summary>
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active) return;
        skillTimer += Time.deltaTime;
    }

    /// <summary>
    /// 치료 스킬 사용 여부 체크
    /// </summary>
    public void CheckCastCure()
    {
        // The guard keeps repeat calls from stacking more timers. A running check keeps its
        // original schedule.
        if (!IsInvoking("CheckCuring"))
        {
            InvokeRepeating("CheckCuring", checkSkillInterval, checkSkillInterval);
        }
    }

    /// <summary>
    /// 스킬 간격 타이머와 스킬 사용 확률에 따라 치료 스킬 사용
    /// </summary>
    void CheckCuring()
    {
        // Polling stops once the gargoyle is dead or the slot is not zero. CheckCastCure must be
        // called again to restart it.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO)
        {
            if (IsInvoking("CheckCuring"))
            {
                CancelInvoke("CheckCuring");
            }
            // This resets the animator parameters the same way LoseCure does. Behavior changes
            // only when the Cure state is actually playing.
            networkAnimator.animator.SetFloat("IdleTime", 0f);
            networkAnimator.animator.SetBool("IsCuring", false);
            if (CheckCurrentAnimatorState("Cure"))
            {
                aiMotion.SetAIBehavior(AIBehavior.Patrol);
            }
            return;
        }

        // A cure that reaches full health ends early. The checks below then fail at the health
        // test, so no new cure starts.
        if (CheckCurrentAnimatorState("Cure") && aiHealth.CheckHealthFull())
        {
            networkAnimator.animator.SetFloat("IdleTime", 0f);
            networkAnimator.animator.SetBool("IsCuring", false);
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }

        // Random.Range(0, 10) returns 0..9, so a castSkillProbability of 3 passes on 0, 1 or 2, a
        // 30% chance. A value of 10 or more always passes.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || 
            skillTimer < cureInterval ||
            aiEffect.CheckTremble() ||
            aiEffect.CheckStun() ||
            Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        // The timer is reset only when a cure actually starts. At full health the roll is spent
        // and the cure can be tried again on the next tick.
        if (!aiHealth.CheckHealthFull())
        {
            skillTimer = 0;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            networkAnimator.animator.SetFloat("IdleTime", cureInterval);
            networkAnimator.animator.SetBool("IsCuring", true);
        }
    }

    /// <summary>
    /// 치료 스킬의 적용 가능 여부 체크
    /// </summary>
    /// <returns></returns>
    public bool CheckCure()
    {
        // A true result also plays the hit sound on all clients, so each call that succeeds makes
        // a sound.
        if (CheckCurrentAnimatorState("Cure") && !aiEffect.CheckStun())
        {
            RpcPlayCureHitSound();
            return true;
        }
        return false;
    }

    /// <summary>
    /// 현재 애니메이터 상태 체크
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// 치료 스킬 시 치료 사운드 재생
    /// </summary>
    [ClientRpc] 
    void RpcPlayCureHitSound()
    {
        audioSource.clip = cureHitSound;
        audioSource.Play();
    }

    /// <summary>
    /// 치료 해제
    /// </summary>
    public void LoseCure()
    {
        networkAnimator.animator.SetFloat("IdleTime", 0f);
        networkAnimator.animator.SetBool("IsCuring", false);
        if (CheckCurrentAnimatorState("Cure"))
        {
            aiMotion.SetAIBehavior(AIBehavior.Patrol);
        }
    }
}
