/*
 * Gives an AI archer a long-range dead aim skill cast from skill slot one. CheckCastDeadAim starts
 * a repeating CheckDeadAim loop. On each tick the loop cancels itself if the archer is dead,
 * another slot is selected or the archer is patrolling. Otherwise it casts when skillTimer has
 * passed the cooldown, nothing blocks casting, a random roll passes, the target is in range and
 * AIArcherAttack reports a lock. Casting stops the agent, switches to Cast and fires an animator
 * trigger. The DeadAim animation event then plays the effects and, on the server, fires one ray
 * that damages or expires the first thing it hits before returning the behaviour to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherDeadAim : NetworkBehaviour
{
    // 致命瞄准的音效
    public AudioClip archerDeadAimSound;
    // 致命瞄准的特效（射线从它的位置沿它的前方发出）
    public ParticleSystem deadAimEffect;
    // 致命瞄准的射程
    public float deadAimRange;
    // 致命瞄准的伤害
    public int deadAimDamage;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 致命瞄准的冷却时间
    public float deadAimInterval;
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
        // Starting at the full interval makes the skill castable on the first check instead of
        // after one cooldown.
        skillTimer = deadAimInterval;
    }

    // 在服务器上累计技能计时
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The timer counts up without limit; CheckDeadAim compares it with deadAimInterval and
        // resets it to zero on each cast.
        skillTimer += Time.deltaTime;
    }

    // 由 AIArcherAttack 调用，开始定期检查致命瞄准
    public void CheckCastDeadAim(GameObject spotGO)
    {
        targetSpot = spotGO;

        // The IsInvoking guard keeps repeated calls from stacking extra loops, while each call
        // still refreshes targetSpot.
        if (!IsInvoking("CheckDeadAim"))
        {
            InvokeRepeating("CheckDeadAim", checkSkillInterval, checkSkillInterval);
        }
    }

    // 定期检查是否施放致命瞄准
    void CheckDeadAim()
    {
        // Once the loop is cancelled here, it only resumes when CheckCastDeadAim is called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDeadAim"))
            {
                CancelInvoke("CheckDeadAim");
            }

            return;
        }

        // These cases skip only this tick. Random.Range(0, 10) returns 0 to 9, so a
        // castSkillProbability of 3 passes for 0, 1 and 2, a 30% chance; 0 never casts and 10
        // always does.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee
            || skillTimer < deadAimInterval || aiEffect.CheckTremble() || aiEffect.CheckStun()
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        Vector3 direction = targetSpot.transform.position - transform.position;

        // Comparing squared lengths avoids a square root; with deadAimRange 20, the squared
        // distance must be under 400.
        if (direction.sqrMagnitude < deadAimRange * deadAimRange && aiArcherAttack.GetTargetLocked())
        {
            skillTimer = 0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            // While cramped, the archer keeps its current facing instead of turning toward the
            // target.
            if (!aiEffect.CheckCramp())
            {
                transform.rotation = Quaternion.LookRotation(direction);
            }

            networkAnimator.SetTrigger("IsDeadAiming");
        }
    }

    // 动画事件：播放特效并在服务器上发出致命射线
    void DeadAim()
    {
        // Clearing the trigger here keeps a still-set trigger from starting the cast animation
        // again.
        networkAnimator.animator.ResetTrigger("IsDeadAiming");

        audioSource.clip = archerDeadAimSound;
        audioSource.Play();

        if (deadAimEffect.isStopped)
        {
            deadAimEffect.Play();
        }

        // Sound and particles play on every instance that runs this event, but damage and the
        // behaviour change happen only on the server.
        if (!isServer)
        {
            return;
        }

        DeadAimDamage();

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 沿特效方向发射射线，对命中的对象造成伤害或使其失效
    void DeadAimDamage()
    {
        RaycastHit hit;
        Ray ray = new Ray(deadAimEffect.transform.position, deadAimEffect.transform.forward);

        // Only the first collider along the ray within deadAimRange is affected.
        if (Physics.Raycast(ray, out hit, deadAimRange))
        {
            GameObject hitObject = hit.collider.gameObject;

            if (hitObject == null)
            {
                return;
            }

            int damage = deadAimDamage;

            GargoyleEvolve gargoyleEvolve = hitObject.GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = hitObject.GetComponent<AIGargoyleEvolve>();

            if (gargoyleEvolve != null)
            {
                damage = gargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);
            }
            else if (aiGargoyleEvolve != null)
            {
                damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);
            }

            PlayerHealth playerHealth = hitObject.GetComponent<PlayerHealth>();
            AIHealth aiHealth = hitObject.GetComponent<AIHealth>();

            // Kills are credited to this archer's own AIScore, which is looked up on each kill.
            if (playerHealth != null && playerHealth.TakeDamage(damage))
            {
                GetComponent<AIScore>().AddKill();
            }
            else if (aiHealth != null && aiHealth.TakeDamage(damage))
            {
                GetComponent<AIScore>().AddKill();
            }
            else if (hitObject.GetComponent<Arrow>() != null)
            {
                hitObject.GetComponent<Arrow>().SetExpired();
            }
            else if (hitObject.GetComponent<VenomousArrow>() != null)
            {
                hitObject.GetComponent<VenomousArrow>().SetExpired();
            }
            else if (hitObject.GetComponent<Dart>() != null)
            {
                hitObject.GetComponent<Dart>().SetExpired();
            }
            else if (hitObject.GetComponent<Sling>() != null)
            {
                hitObject.GetComponent<Sling>().SetExpired();
            }
            else if (hitObject.GetComponent<QuakeTotem>() != null)
            {
                hitObject.GetComponent<QuakeTotem>().SetExpired();
            }
            else if (hitObject.GetComponent<FireTotem>() != null)
            {
                hitObject.GetComponent<FireTotem>().SetExpired();
            }
            else if (hitObject.GetComponent<ShockTotem>() != null)
            {
                hitObject.GetComponent<ShockTotem>().SetExpired();
            }
            else if (hitObject.GetComponent<JokerDuplication>() != null)
            {
                hitObject.GetComponent<JokerDuplication>().SetExpired();
            }
            else if (hitObject.GetComponent<PlantGuard>() != null)
            {
                hitObject.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (hitObject.GetComponent<WolfGuard>() != null)
            {
                hitObject.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (hitObject.GetComponent<BearGuard>() != null)
            {
                hitObject.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (hitObject.GetComponent<IceSpike>() != null)
            {
                hitObject.GetComponent<IceSpike>().SetExpired();
            }
        }
    }
}
