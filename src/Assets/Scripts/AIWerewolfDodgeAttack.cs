/*
 * Runs a werewolf AI's dodge-attack skill in a networked game: once a target is handed in, it
 * checks on a timer whether to cast, sets the AI to casting, and triggers the dodge-attack
 * animation. Dodge pushes the body backward and DodgeAttack lunges it forward, then, on the
 * server, arms isDodgeAttack and switches the AI to attacking. While that flag is set and the
 * animator is still in the DodgeAttack state, collisions damage players or expire summons.
 * skillTimer is the cooldown shared by the check and the cast, and it only advances on the server.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWerewolfDodgeAttack : NetworkBehaviour
{
    public AudioClip dodgeAttackSound;  // 閃避攻擊聲音
    public float forwardForce;          // 前進力
    public float dodgeForce;            // 後退力
    public int dodgeAttackDamage;       // 閃避攻擊傷害數
    public float checkSkillInterval;    // 檢查施放技能間隔
    public float dodgeAttackAttackInterval;       // 閃避攻擊間隔
    public int castSkillProbability;    // 施放技能機率

    private AudioSource audioSource;                // 音效元件
    private NetworkAnimator networkAnimator;        // 網路動畫元件
    private Rigidbody rigBody;                      // 剛體
    private AIMotion aiMotion;                      // 移動元件
    private AIEffect aiEffect;                      // 效果元件
    private AISkill aiSkill;                        // 技能元件
    private AIWerewolfAttack aiWerewolfAttack;      // 一般攻擊元件
    /// <summary>
    /// Seconds since the last cast; compared against dodgeAttackAttackInterval and reset to zero
    /// when a cast starts.
    /// </summary>
    private float skillTimer;                       // 技能計時器
    /// <summary>
    /// Armed by DodgeAttack on the server; cleared on the first player hit or when a collision
    /// arrives after the animator has left the DodgeAttack state.
    /// </summary>
    private bool isDodgeAttack;                     // 是否為閃避攻擊
    private GameObject targetSpot;                  // 目標位置

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        rigBody = GetComponent<Rigidbody>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiWerewolfAttack = GetComponent<AIWerewolfAttack>();
        // Starting the timer at the full interval lets the first check cast without waiting a
        // cooldown.
        skillTimer = dodgeAttackAttackInterval;
        isDodgeAttack = false;
    }

    // 更新技能計時器
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    // 當碰撞時
    void OnCollisionEnter(Collision collision)
    {
        // 判斷不是伺服端時結束程式
        if (!isServer)
            return;

        // 判斷不是閃避攻擊動畫中時則跳離
        if (isDodgeAttack)
        {
            // Collisions count only while the animator still shows the lunge, so a late bump after
            // the animation ends disarms the flag instead of dealing damage.
            if (!CheckCurrentAnimatorState("DodgeAttack"))
            {
                isDodgeAttack = false;
                return;
            }
        }
        else
        {
            return;
        }

        // 判斷是否被暈眩
        if (aiEffect.CheckStun())
            return;

        // 判斷碰撞對象為玩家時
        if (collision.collider.CompareTag("Player"))
        {
            // Disarming before damage limits each lunge to one player hit; summons do not disarm
            // it, so one lunge can expire several of them.
            isDodgeAttack = false;
            DodgeAttackDamage(collision.gameObject);
        }
        // 判斷碰撞對象為召喚物時
        else if (collision.collider.CompareTag("Monster"))
        {
            CheckSummons(collision.gameObject);
        }
    }

    // 檢查施放閃避攻擊
    public void CheckCastDodgeAttack(GameObject spotGO)
    {
        // 設定目的位置
        targetSpot = spotGO;

        // The guard stops repeated calls from stacking extra repeating checks; later calls only
        // retarget targetSpot.
        if (!IsInvoking("CheckDodgeAttack"))
        {
            // 間格檢查閃避攻擊
            InvokeRepeating("CheckDodgeAttack", checkSkillInterval, checkSkillInterval);
        }
    }

    // 檢查閃避攻擊
    void CheckDodgeAttack()
    {
        // 如果死亡或為巡邏或技能攻擊栏位不相符時
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            // 如果為反覆呼叫時
            if (IsInvoking("CheckDodgeAttack"))
            {
                // 見檢查閃避攻擊取消
                CancelInvoke("CheckDodgeAttack");
            }
            // The repeating check stops once the AI is dead, patrolling or on another skill slot;
            // a later CheckCastDodgeAttack call restarts it.
            return;
        }

        // 如果為施法中或計時尚未到或被暈眩或隨機值不符合時
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < dodgeAttackAttackInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
        {
            // Random.Range(0, 10) yields an int from 0 to 9, so the cast goes ahead with chance
            // castSkillProbability/10; with 3, only 0, 1 and 2 pass, which is 30%.
            return;
        }

        // Casts only when the normal attack component reports a locked target and that target's
        // animator controller has one of the listed names.
        if (aiWerewolfAttack.GetTargetLocked() && CheckDodgeAttackTarget())
        {
            skillTimer = 0f;                                    // 技能計時器歸零
            aiMotion.StopNavMeshAgent();                        // 停止自動移動
            aiMotion.SetAIBehavior(AIBehavior.Cast);            // 設定施法
            Vector3 targetDirection = targetSpot.transform.position - transform.position;   // 攻擊方向

            // 如果沒有挫行時
            if (!aiEffect.CheckCramp())
            {
                // A cramped AI keeps its current facing, so the lunge goes along whatever
                // direction it already faces.
                transform.rotation = Quaternion.LookRotation(targetDirection);   // 朝著攻擊方向看
            }

            networkAnimator.SetTrigger("IsDodgeAttacking");     // 設定為閃避攻擊動畫
            aiMotion.SetMotionOrientation(true);                // 設定為跟隨滑鼠朝向

            // 有閃避攻擊結束呼叫的話
            if (IsInvoking("SetDodgeAttackOver"))
            {
                CancelInvoke("SetDodgeAttackOver");             // 取消呼叫設定
            }
            // Any pending end call is cancelled first, so only one is queued and orientation is
            // released 1.8 seconds after the latest cast.
            Invoke("SetDodgeAttackOver", 1.8f);                 // 設定閃避攻擊完結動畫
        }
    }

    // 閃避
    void Dodge()
    {
        networkAnimator.animator.ResetTrigger("IsDodgeAttacking");       // 設定不為閃避攻擊動畫
        // The force is along the negative facing, so the backward push depends on the rotation set
        // when the cast began.
        rigBody.AddForce(dodgeForce * -transform.forward);  // 往後閃避
    }

    // 閃避攻擊
    void DodgeAttack()
    {
        audioSource.clip = dodgeAttackSound;    // 設定撞擊聲音
        audioSource.Play();                     // 播放撞擊聲音

        // Sound and forward force run on every instance that reaches this method; only the flag
        // and behavior change are limited to the server.
        rigBody.AddForce(forwardForce * transform.forward);

        // 判斷不是伺服端時結束程式
        if (!isServer)
            return;

        isDodgeAttack = true;
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 檢查目標物
    void CheckSummons(GameObject checkObj)
    {
        // The first matching summon component wins; totems and the duplicate expire with no
        // argument, while the three guards are passed the CHANGE value.
        if (checkObj == null)
            return;

        // 判斷碰撞到目標物為閃電圖騰時
        if (checkObj.GetComponent<QuakeTotem>() != null)
            checkObj.GetComponent<QuakeTotem>().SetExpired();
        // 判斷碰撞到目標物為烈焰圖騰時
        else if (checkObj.GetComponent<FireTotem>() != null)
            checkObj.GetComponent<FireTotem>().SetExpired();
        // 判斷碰撞到目標物為暴雷圖騰時
        else if (checkObj.GetComponent<ShockTotem>() != null)
            checkObj.GetComponent<ShockTotem>().SetExpired();
        // 判斷碰撞到目標物為骷兵副本時
        else if (checkObj.GetComponent<JokerDuplication>() != null)
            checkObj.GetComponent<JokerDuplication>().SetExpired();
        // 判斷碰撞到目標物為植物守衛時
        else if (checkObj.GetComponent<PlantGuard>() != null)
            checkObj.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        // 判斷碰撞到目標物為森狼守護時
        else if (checkObj.GetComponent<WolfGuard>() != null)
            checkObj.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        // 判斷碰撞到目標物為熊衛時
        else if (checkObj.GetComponent<BearGuard>() != null)
            checkObj.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
    }

    // 閃避攻擊造成傷害
    void DodgeAttackDamage(GameObject takeDamagePlayer)
    {
        // 如果目標玩家處於治療狀態則跳離
        GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        // A target in a cure state takes no damage, and no hit-sound RPC is sent.
        if (gargoyleCure != null && gargoyleCure.CheckCure())
            return;
        AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();
        if (aiGargoyleCure != null && aiGargoyleCure.CheckCure())
            return;

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
        int newDamage = dodgeAttackDamage;

        // 如果目標玩家處於石化狀態時
        GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();
        // The evolve component, player version first, may replace the base damage; its result is
        // what TakeDamage receives.
        if (gargoyleEvolve != null)
            newDamage = gargoyleEvolve.CheckGetEvolveDamage(true, dodgeAttackDamage);
        else if (aiGargoyleEvolve != null)
        {
            newDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, dodgeAttackDamage);
        }

        // 判斷玩家因傷害死亡時
        if (playerHealth != null && playerHealth.TakeDamage(newDamage))
        {
            // A kill is credited only when TakeDamage returns true; a target with neither health
            // component takes no damage but still gets the hit-sound RPC.
            GetComponent<AIScore>().AddKill();
        }
        // 判斷Ai玩家因傷害死亡時
        else if (aiHealth != null && aiHealth.TakeDamage(newDamage))
        {
            GetComponent<AIScore>().AddKill();
        }

        // 播放受擊聲音
        RpcDodgeAttack(takeDamagePlayer.name);
    }

    // 播放受擊聲音(RPC版)
    // 參數1 遊戲物件名稱
    [ClientRpc]
    void RpcDodgeAttack(string name)
    {
        // Clients locate the target by name, so the sound plays on the first active object with
        // that name.
        GameObject hitObject = GameObject.Find(name);   // 找到該物件

        // 判斷沒找到該物件時結束程式
        if (hitObject == null)
            return;

        PlayerHealth playerHealth = hitObject.GetComponent<PlayerHealth>();
        AIHealth aiHealth = hitObject.GetComponent<AIHealth>();

        // 判斷為玩家時
        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        // 判斷為Ai玩家時
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    // 檢查現在動畫狀態
    bool CheckCurrentAnimatorState(string name)
    {
        // Checks only animator layer 0.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    // 檢查閃避攻擊目標者
    bool CheckDodgeAttackTarget()
    {
        Animator targetAnimator = targetSpot.GetComponent<Animator>();

        string targetName = targetAnimator.runtimeAnimatorController.name;
        // A target whose controller name is not in this list is never dodge-attacked, even when
        // locked.
        if (targetName == "Warrior" || targetName == "Assassin" || targetName == "Orge" ||
            targetName == "Demon" || targetName == "Cultist" || targetName == "Alchemist" ||
            targetName == "Werewolf" || targetName == "Gargoyle" || targetName == "Winter")
        {
            return true;
        }
        return false;
    }

    // 設定閃避攻擊設定結束
    void SetDodgeAttackOver()
    {
        // Ends the orientation override set when the cast began.
        aiMotion.SetMotionOrientation(false);
    }
}
