/*
 * Holds one robot's status effects. Each timed effect is set by a method that cancels the pending
 * end call and schedules a new one, so reapplying an effect resets its remaining time instead of
 * stacking. Most flags are SyncVars, so clients see them. Stun also freezes the animator through
 * its hook. Poison damage is pulled by the motion component, which passes in the distance moved
 * each frame. Bleeding ticks on its own repeating invoke. ClearEffects cancels every scheduled
 * call and resets all flags.
 */
using UnityEngine;
using UnityEngine.Networking;


public class AIEffect : NetworkBehaviour
{
    // 机器人的动画控制组件
    Animator animator;
    // 机器人的移动组件
    AIMotion aiMotion;

    // 机器人是否死亡
    bool isDead;
    // 机器人是否处于眩晕或不可动状态
    [SyncVar(hook = "OnStunned")]
    bool isStunning;
    // 机器人是否处于震荡状态
    [SyncVar]
    bool isTrembling;
    // 机器人是否处于剧毒状态
    [SyncVar]
    bool isVenomous;
    // 剧毒状态拥有者
    [SyncVar]
    string venomousOwner;
    // 触发剧毒状态扣血的距离
    [SyncVar]
    float venomousTriggerDistance;
    // 触发剧毒状态扣血的数量
    [SyncVar]
    int venomousTriggerDamage;
    // 当前移动的距离
    float venomousDistance;
    // 机器人是否处于冻结状态
    [SyncVar]
    bool isFrozen;
    // 机器人冻结状态的基础移动速率
    [SyncVar]
    float frozenBasicMoveRate;
    // 机器人是否处于痉挛状态
    [SyncVar]
    bool isCramp;
    // 机器人是否处于诅咒状态
    [SyncVar]
    bool isCursed;
    // 机器人是否处于出血状态
    [SyncVar]
    bool isBleeding;
    // 机器人出血状态的拥有者
    string bleedingOwner;
    // 机器人出血状态的伤害
    int bleedingDamage;
    // 机器人的生命组件
    AIHealth aiHealth;

    // 机器人预启动
    public override void PreStartClient()
    {
        // 动画控件初始化
        animator = GetComponent<Animator>();
        // 移动组件初始化
        aiMotion = GetComponent<AIMotion>();

        // 机器人死亡状态初始化
        isDead = false;
        // 机器人眩晕状态初始化
        isStunning = false;
        // 机器人震荡状态初始化
        isTrembling = false;
        // 机器人剧毒状态初始化
        isVenomous = false;
        // 机器人冻结状态初始化
        isFrozen = false;
        // 机器人痉挛状态初始化
        isCramp = false;
        // 机器人诅咒状态初始化
        isCursed = false;
        // 机器人出血状态初始化
        isBleeding = false;
        // 机器人中毒当前移动状态初始化
        venomousDistance = 0;

        aiHealth = GetComponent<AIHealth>();
    }

    // 设置机器人是否是死亡状态
    public void SetDead(bool die)
    {
        isDead = die;
        // Disabling the motion component halts its per-frame movement while the robot is dead.
        aiMotion.enabled = !die;
    }

    // 检查机器人是否是死亡状态
    public bool CheckDead()
    {
        return isDead;
    }

    // 设置机器人是否是眩晕状态
    public void SetStun(float stunDuration)
    {
        // Only stun is refused for a dead robot; the other effects have no such check.
        if (CheckDead())
        {
            return;
        }

        // Suppose a 3 s stun is hit 1 s later by a 2 s stun. It now ends 2 s after the second hit,
        // 3 s in all, not after the first timer.
        if (IsInvoking("EndStun"))
        {
            CancelInvoke("EndStun");
        }

        Invoke("EndStun", stunDuration);
        isStunning = true;
    }

    // 取消机器人眩晕状态
    private void EndStun()
    {
        isStunning = false;
    }

    // 检查机器人是否是眩晕状态
    public bool CheckStun()
    {
        return isStunning;
    }

    // 网络同步机器人眩晕状态的回调方法
    void OnStunned(bool isStunned)
    {
        // With a SyncVar hook, UNET leaves storing the new value to the hook, so this assignment
        // keeps the field current on clients.
        isStunning = isStunned;
        // An animator speed of 0 holds the current pose for the length of the stun.
        animator.speed = isStunned ? 0 : 1;
        if (isStunned)
        {
            aiMotion.StopNavMeshAgent();
            // ClearSkills acts only on the server, so clients here just freeze the animation and
            // stop the agent.
            ClearSkills();
        }
    }

    // 眩晕或死亡时结束机器人正在释放的冲锋、闪电与冰霜
    public void ClearSkills()
    {
        if (isServer)
        {
            if (GetComponent<AIWarriorCharge>() != null)
            {
                aiMotion.SetMotionCharge(false, 0);
            }

            if (GetComponent<AIMageLightning>() != null)
            {
                GetComponent<AIMageLightning>().ClearLightning();
            }

            if (GetComponent<AIMageFrost>() != null)
            {
                GetComponent<AIMageFrost>().ClearFrosting();
            }
        }
    }

    // 设置机器人震荡状态
    public void SetTremble(float trembleDuration)
    {
        if (IsInvoking("EndTremble"))
        {
            CancelInvoke("EndTremble");
        }
        Invoke("EndTremble", trembleDuration);
        isTrembling = true;
    }

    // 取消机器人震荡状态
    private void EndTremble()
    {
        isTrembling = false;
    }

    // 检查机器人震荡状态
    public bool CheckTremble()
    {
        return isTrembling;
    }

    // 设置机器人剧毒状态
    public void SetVenomous(string owner, float venomousDuration, float triggerDistance, int triggerDamage)
    {
        if (IsInvoking("EndVenomous"))
        {
            CancelInvoke("EndVenomous");
        }
        Invoke("EndVenomous", venomousDuration);
        venomousTriggerDistance = triggerDistance;
        venomousTriggerDamage = triggerDamage;
        venomousOwner = owner;
        isVenomous = true;
    }

    // 取消机器人剧毒状态
    private void EndVenomous()
    {
        isVenomous = false;
    }

    // 检查机器人剧毒状态
    public int CheckVenomous(float distance)
    {
        if (isVenomous)
        {
            // Distance adds up over frames until it reaches the threshold. With a trigger distance
            // of 2 and 0.8 moved each frame, the total goes 0.8, 1.6, 2.4, and the third frame
            // returns the damage and restarts from 0, dropping the extra 0.4.
            venomousDistance += distance;
            if (venomousDistance >= venomousTriggerDistance)
            {
                venomousDistance = 0;
                return venomousTriggerDamage;
            }
        }
        else
        {
            // Resetting when not poisoned keeps distance left over from one poisoning out of the
            // next.
            venomousDistance = 0;
        }

        return 0;
    }

    // 返回机器人剧毒状态的释放者名称
    public string GetVenomousOwner()
    {
        return venomousOwner;
    }

    // 设置机器人冻结状态
    public void SetFrozen(float duration, float moveRate)
    {
        if (IsInvoking("EndFrozen"))
        {
            CancelInvoke("EndFrozen");
        }
        Invoke("EndFrozen", duration);
        frozenBasicMoveRate = moveRate;
        isFrozen = true;
    }

    // 取消机器人冻结状态
    private void EndFrozen()
    {
        isFrozen = false;
    }

    // 检查机器人冻结状态
    public bool CheckFrozen()
    {
        return isFrozen;
    }

    // 返回机器人冻结状态的基础移动速率
    public float GetFrozenBasicMoveRate()
    {
        return frozenBasicMoveRate;
    }

    // 设置机器人痉挛状态（机器人由导航转向，不使用偏差插值）
    public void SetCramp(float duration, float turnLerpTime)
    {
        if (IsInvoking("EndCramp"))
        {
            CancelInvoke("EndCramp");
        }
        Invoke("EndCramp", duration);
        isCramp = true;
    }

    // 取消机器人痉挛状态
    private void EndCramp()
    {
        isCramp = false;
    }

    // 检查机器人痉挛状态
    public bool CheckCramp()
    {
        return isCramp;
    }

    // 设置机器人诅咒状态
    public void SetCurse(float duration)
    {
        if (IsInvoking("EndCurse"))
        {
            CancelInvoke("EndCurse");
        }
        Invoke("EndCurse", duration);
        isCursed = true;
    }

    // 取消机器人诅咒状态
    private void EndCurse()
    {
        isCursed = false;
    }

    // 检查机器人诅咒状态
    public bool CheckCurse()
    {
        return isCursed;
    }

    // 设置机器人出血状态
    public void SetBleeding(string owner, float duration, float rate, int damage)
    {
        if (IsInvoking("EndBleeding"))
        {
            CancelInvoke("EndBleeding");
        }
        Invoke("EndBleeding", duration);

        if (IsInvoking("Bleeding"))
        {
            CancelInvoke("Bleeding");
        }
        // The first tick comes after one rate interval, then one every interval until EndBleeding.
        // A 5 s bleed at rate 1 ticks about five times.
        InvokeRepeating("Bleeding", rate, rate);

        bleedingOwner = owner;
        bleedingDamage = damage;
        isBleeding = true;
    }

    // 取消机器人出血状态
    private void EndBleeding()
    {
        isBleeding = false;
        if (IsInvoking("Bleeding"))
        {
            CancelInvoke("Bleeding");
        }
    }

    // 机器人的出血扣血
    void Bleeding()
    {
        if (aiHealth.CheckDead())
        {
            if (IsInvoking("Bleeding"))
            {
                CancelInvoke("Bleeding");
            }
            return;
        }

        // When TakeDamage reports true, the bleed's owner is credited a kill and further ticks
        // stop.
        if (aiHealth.TakeDamage(bleedingDamage))
        {
            // The owner is found by object name. A player score is tried before a robot score.
            GameObject owner = GameObject.Find(bleedingOwner);
            if (owner != null)
            {
                PlayerScore ownerPlayerScore = owner.GetComponent<PlayerScore>();
                AIScore ownerAIScore = owner.GetComponent<AIScore>();
                if (ownerPlayerScore != null)
                {
                    ownerPlayerScore.AddKill();
                }
                else if (ownerAIScore != null)
                {
                    ownerAIScore.AddKill();
                }
            }

            if (IsInvoking("Bleeding"))
            {
                CancelInvoke("Bleeding");
            }
        }
    }

    // 清除所有状态
    public void ClearEffects()
    {
        // CancelInvoke with no name removes every scheduled call on this component, including the
        // bleed ticks. The End calls that follow then reset each flag.
        CancelInvoke();
        EndStun();
        EndTremble();
        EndVenomous();
        EndFrozen();
        EndCramp();
        EndCurse();
        EndBleeding();
    }
}
