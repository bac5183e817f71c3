/*
 * Tracks timed status effects on a networked player (stun, tremble, venomous, frozen, cramp, curse
 * and bleeding) and shows them through animation, movement and the health bar color. Each SetX
 * method starts or restarts a named Invoke timer whose EndX callback later clears the flag. The
 * flags are SyncVars, and their hooks copy the new value and, on the local player, recolor the
 * health bar through PlayerHealth. The CheckX and GetX methods expose the flags and their
 * parameters to callers. PreStartClient must run first, since it caches the Animator, PlayerMotion
 * and PlayerHealth components that the other methods dereference.
 */
using UnityEngine;
using UnityEngine.Networking;


public class PlayerEffect : NetworkBehaviour
{
    // 正常状态时血条的颜色
    public Color regularColor;
    // 玩家处于震荡状态时血条的颜色
    public Color trembleColor;
    // 玩家处于剧毒状态时血条的颜色
    public Color venomousColor;
    // 玩家处于冻结状态时血条的颜色
    public Color frozenColor;
    // 玩家处于痉挛状态时血条的颜色
    public Color crampColor;
    // 玩家处于诅咒状态时血条的颜色
    public Color curseColor;
    // 玩家处于出血状态时血条的颜色
    public Color bleedingColor;
    // 玩家的动画控制组件
    Animator animator;
    // 玩家的移动组件
    PlayerMotion playerMotion;

    // 玩家是否死亡
    bool isDead;
    // 玩家是否处于眩晕或不可动状态
    [SyncVar(hook = "OnStunned")]
    bool isStunning;
    // 玩家是否处于震荡状态
    [SyncVar(hook = "OnTrembled")]
    bool isTrembling;
    // 玩家是否处于剧毒状态
    [SyncVar(hook = "OnVenomous")]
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
    // 玩家是否处于冻结状态
    [SyncVar(hook = "OnFrozen")]
    bool isFrozen;
    // 玩家冻结状态的基础移动速率
    [SyncVar]
    float frozenBasicMoveRate;
    // 玩家是否处于痉挛状态
    [SyncVar(hook = "OnCramp")]
    bool isCramp;
    // 玩家痉挛状态的偏差插值
    [SyncVar]
    float crampTurnLerpTime;
    // 玩家是否处于诅咒状态
    [SyncVar(hook = "OnCursed")]
    bool isCursed;
    // 玩家是否处于出血状态
    [SyncVar(hook = "OnBleeding")]
    bool isBleeding;
    // 玩家出血状态的拥有者
    string bleedingOwner;
    // 玩家出血状态的伤害
    int bleedingDamage;
    // 玩家的生命组件
    PlayerHealth playerHealth;

    // 玩家预启动
    public override void PreStartClient()
    {
        // 动画控件初始化
        animator = GetComponent<Animator>();
        // 移动组件初始化
        playerMotion = GetComponent<PlayerMotion>();

        // 玩家死亡状态初始化
        isDead = false;
        // 玩家眩晕状态初始化
        isStunning = false;
        // 玩家震荡状态初始化
        isTrembling = false;
        // 玩家剧毒状态初始化
        isVenomous = false;
        // 玩家冻结状态初始化
        isFrozen = false;
        // 玩家痉挛状态初始化
        isCramp = false;
        // 玩家诅咒状态初始化
        isCursed = false;
        // 玩家出血状态初始化
        isBleeding = false;
        // 玩家中毒当前移动状态初始化
        venomousDistance = 0;

        // Bleeding and SetHealthSliderEffectColor both call into this cached PlayerHealth, so they
        // rely on PreStartClient having run.
        playerHealth = GetComponent<PlayerHealth>();
    }

    // 设置玩家是否是死亡状态
    public void SetDead(bool die)
    {
        isDead = die;
        // Movement is switched off for as long as the player is dead, and SetDead(false) switches
        // it back on.
        playerMotion.enabled = !die;
    }

    // 检查玩家是否是死亡状态
    public bool CheckDead()
    {
        return isDead;
    }

    // 设置玩家是否是眩晕状态
    public void SetStun(float stunDuration)
    {
        // Only stun is refused for a dead player; the other SetX methods apply regardless of
        // isDead.
        if (CheckDead())
        {
            return;
        }

        // A new stun replaces the remaining time rather than adding to it: a 2 second stun at t=0
        // followed by SetStun(1) at t=0.5 now ends at t=1.5.
        if (IsInvoking("EndStun"))
        {
            CancelInvoke("EndStun");
        }
        
        // Invoke looks up EndStun by its string name, so renaming that method silently stops stuns
        // from ever ending; the same holds for every EndX timer below.
        Invoke("EndStun", stunDuration);
        isStunning = true;
    }

    // 取消玩家眩晕状态
    private void EndStun()
    {
        isStunning = false;
    }
    
    // 检查玩家是否是眩晕状态
    public bool CheckStun()
    {
        return isStunning;
    }

    // 服务器端网络同步玩家眩晕状态的回调方法
    void OnStunned(bool isStunned)
    {
        // With a UNET hook the field is not assigned automatically, so every hook in this class
        // writes the incoming value itself.
        isStunning = isStunned;
        // Animator speed 0 freezes the current pose, and 1 resumes normal playback.
        animator.speed = isStunned ? 0 : 1;
        if (isStunned)
        {
            playerMotion.SetMotion(false, Vector3.zero);
            ClearSkills();
        }
    }

    // 眩晕或死亡时结束玩家正在释放的冲锋、闪电与冰霜
    public void ClearSkills()
    {
        // Only the local player's own skill components are cleared, and each null check skips a
        // skill that this player's class does not have.
        if (isLocalPlayer)
        {
            if (GetComponent<WarriorCharge>() != null)
            {
                GetComponent<WarriorCharge>().ClearCharge();
            }

            if (GetComponent<MageLightning>() != null)
            {
                GetComponent<MageLightning>().ClearLightning();
            }

            if (GetComponent<MageFrost>() != null)
            {
                GetComponent<MageFrost>().ClearFrosting();
            }
        }
    }

    // 设置玩家震荡状态
    public void SetTremble(float trembleDuration)
    {
        if (IsInvoking("EndTremble"))
        {
            CancelInvoke("EndTremble");
        }
        Invoke("EndTremble", trembleDuration);
        isTrembling = true;
    }

    // 取消玩家震荡状态
    private void EndTremble()
    {
        isTrembling = false;
    }

    // 检查玩家震荡状态
    public bool CheckTremble()
    {
        return isTrembling;
    }

    // 服务器端网络同步玩家震荡状态的回调方法
    void OnTrembled(bool isTrembled)
    {
        isTrembling = isTrembled;
        // Only the local player's health bar is recolored; on other instances the hook just stores
        // the flag.
        if (isLocalPlayer)
        {
            SetHealthSliderEffectColor();
        }
    }

    // 设置玩家剧毒状态
    public void SetVenomous(string owner, float venomousDuration, float triggerDistance, int triggerDamage)
    {
        if (IsInvoking("EndVenomous"))
        {
            CancelInvoke("EndVenomous");
        }
        Invoke("EndVenomous", venomousDuration);
        // The damage parameters are written before isVenomous is raised, so anything reacting to
        // the flag already sees the new values.
        venomousTriggerDistance = triggerDistance;
        venomousTriggerDamage = triggerDamage;
        venomousOwner = owner;
        isVenomous = true;
    }

    // 取消玩家剧毒状态
    private void EndVenomous()
    {
        isVenomous = false;
    }

    // 检查玩家剧毒状态
    public int CheckVenomous(float distance)
    {
        if (isVenomous)
        {
            // The distance passed in accumulates until it reaches the trigger distance. With a
            // trigger of 5 and calls of 2, 2 and 2, the total goes 2, 4, 6, so the third call
            // returns the damage and the extra 1 is discarded.
            venomousDistance += distance;
            if (venomousDistance >= venomousTriggerDistance)
            {
                venomousDistance = 0;
                return venomousTriggerDamage;
            }
        }
        else
        {
            // When not venomous the counter is reset, so a later poisoning starts counting from
            // zero.
            venomousDistance = 0;
        }

        return 0;
    }

    // 返回玩家剧毒状态的释放者名称
    public string GetVenomousOwner()
    {
        return venomousOwner;
    }

    // 服务器端网络同步玩家剧毒状态的回调方法
    void OnVenomous(bool venomous)
    {
        isVenomous = venomous;
        if (isLocalPlayer)
        {
            SetHealthSliderEffectColor();
        }
    }

    // 设置玩家冻结状态
    public void SetFrozen(float duration, float moveRate)
    {
        if (IsInvoking("EndFrozen"))
        {
            CancelInvoke("EndFrozen");
        }
        Invoke("EndFrozen", duration);
        // The move rate is only stored here; GetFrozenBasicMoveRate hands it to whoever applies
        // the slow.
        frozenBasicMoveRate = moveRate;
        isFrozen = true;
    }

    // 取消玩家冻结状态
    private void EndFrozen()
    {
        isFrozen = false;
    }

    // 检查玩家冻结状态
    public bool CheckFrozen()
    {
        return isFrozen;
    }

    // 返回玩家冻结状态的基础移动速率
    public float GetFrozenBasicMoveRate()
    {
        return frozenBasicMoveRate;
    }

    // 服务器端网络同步玩家冻结状态的回调方法
    void OnFrozen(bool frozen)
    {
        isFrozen = frozen;
        if (isLocalPlayer)
        {
            SetHealthSliderEffectColor();
        }
    }

    // 设置玩家痉挛状态
    public void SetCramp(float duration, float turnLerpTime)
    {
        if (IsInvoking("EndCramp"))
        {
            CancelInvoke("EndCramp");
        }
        Invoke("EndCramp", duration);
        // The lerp time is stored for GetCrampTurnLerpTime and is overwritten by each new cramp.
        crampTurnLerpTime = turnLerpTime;
        isCramp = true;
    }

    // 取消玩家痉挛状态
    private void EndCramp()
    {
        isCramp = false;
    }

    // 检查玩家痉挛状态
    public bool CheckCramp()
    {
        return isCramp;
    }

    // 返回玩家痉挛状态的偏差插值
    public float GetCrampTurnLerpTime()
    {
        return crampTurnLerpTime;
    }

    // 服务器端网络同步玩家痉挛状态的回调方法
    void OnCramp(bool isCramped)
    {
        isCramp = isCramped;
        if (isLocalPlayer)
        {
            SetHealthSliderEffectColor();
        }
    }

    // 设置玩家诅咒状态
    public void SetCurse(float duration)
    {
        if (IsInvoking("EndCurse"))
        {
            CancelInvoke("EndCurse");
        }
        Invoke("EndCurse", duration);
        isCursed = true;
    }

    // 取消玩家诅咒状态
    private void EndCurse()
    {
        isCursed = false;
    }

    // 检查玩家诅咒状态
    public bool CheckCurse()
    {
        return isCursed;
    }

    // 服务器端网络同步玩家诅咒状态的回调方法
    void OnCursed(bool cursed)
    {
        isCursed = cursed;
        if (isLocalPlayer)
        {
            SetHealthSliderEffectColor();
        }
    }
    
    // 设置玩家出血状态
    public void SetBleeding(string owner, float duration, float rate, int damage)
    {
        if (IsInvoking("EndBleeding"))
        {
            CancelInvoke("EndBleeding");
        }
        // Bleeding runs two timers: this one ends the effect, and the repeating one below deals
        // damage.
        Invoke("EndBleeding", duration);
        
        if (IsInvoking("Bleeding"))
        {
            CancelInvoke("Bleeding");
        }
        // The first tick comes after one rate interval and then repeats every rate seconds, so a 3
        // second bleed at rate 1 hits at about 1, 2 and possibly 3 seconds, depending on which
        // timer fires first.
        InvokeRepeating("Bleeding", rate, rate);

        // The owner and damage are plain fields, not SyncVars, so they exist only on the instance
        // where SetBleeding was called.
        bleedingOwner = owner;
        bleedingDamage = damage;
        isBleeding = true;
    }

    // 取消玩家出血状态
    private void EndBleeding()
    {
        isBleeding = false;
        // Cancelling the repeating tick here stops damage from continuing after the flag has been
        // cleared.
        if (IsInvoking("Bleeding"))
        {
            CancelInvoke("Bleeding");
        }
    }

    // 检查玩家出血状态
    public bool CheckBleeding()
    {
        return isBleeding;
    }

    // 服务器端网络同步玩家出血状态的回调方法
    void OnBleeding(bool isBled)
    {
        isBleeding = isBled;
        if (isLocalPlayer)
        {
            SetHealthSliderEffectColor();
        }
    }

    // 玩家的出血扣血
    void Bleeding()
    {
        // For a player already dead, the repeating tick is cancelled, but this call still goes on
        // to TakeDamage below.
        if (playerHealth.CheckDead())
        {
            if (IsInvoking("Bleeding"))
            {
                CancelInvoke("Bleeding");
            }
        }

        // A true result from TakeDamage is treated as this tick having killed the player, which
        // credits a kill to the bleed's owner.
        if(playerHealth.TakeDamage(bleedingDamage))
        {
            // The owner is looked up by GameObject name, so it must match the attacker's object
            // name. If nothing is found, for example because the attacker has been destroyed, no
            // kill is credited.
            GameObject owner = GameObject.Find(bleedingOwner);
            if (owner != null)
            {
                PlayerScore ownerPlayerScore = owner.GetComponent<PlayerScore>();
                AIScore ownerAIScore = owner.GetComponent<AIScore>();
                // A PlayerScore takes precedence, and AIScore is used only when the owner has no
                // PlayerScore.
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
        // CancelInvoke with no arguments stops every pending Invoke on this component, including
        // all EndX timers and the bleed tick, before the flags are reset directly.
        CancelInvoke();
        EndStun();
        EndTremble();
        EndVenomous();
        EndFrozen();
        EndCramp();
        EndCurse();
        EndBleeding();
    }

    // 设置生命条的颜色
    void SetHealthSliderEffectColor()
    {
        Color color;
        
        // The checks set a priority when several effects are active. For example, frozen plus
        // venomous shows frozenColor, and regularColor appears only when none of the effects is
        // active.
        if (isFrozen)
        {
            color = frozenColor;
        }
        else if (isBleeding)
        {
            color = bleedingColor;
        }
        else if (isVenomous)
        {
            color = venomousColor;
        }
        else if (isCramp)
        {
            color = crampColor;
        }
        else if (isCursed)
        {
            color = curseColor;
        }
        else if (isTrembling)
        {
            color = trembleColor;
        }
        else
        {
            color = regularColor;
        }

        playerHealth.SetHealthSliderEffect(color);
    }
}
