/*
 * Runs a werewolf AI's forward-charge skill across a network: after a target is supplied, a
 * repeating timed check casts the charge when a raycast toward the target hits it directly. A
 * successful cast resets the cooldown, sets the AI to casting, and triggers the charge animation.
 * ForwardAttack then applies a forward force and, on the server, arms isForwardAttack. Collisions
 * while armed and still in the ForwardAttack animator state damage players or expire summons.
 * skillTimer is the cooldown shared by Update, the check and the cast, and only the server
 * advances it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWerewolfForwardAttack : NetworkBehaviour
{
    public AudioClip forwardAttackSound;    // 前衝攻擊聲音
    public float forwardForce;              // 前衝力量
    public int forwardAttackDamage;         // 前衝攻擊傷害數
    public float checkSkillInterval;        // 檢查施放技能間隔
    public float forwardAttackCheckOffset;  // 前衝攻擊檢查偏移量
    public float forwardAttackCheckRange;   // 前衝攻擊檢查範圍
    public float forwardAttackInterval;     // 前衝攻擊間隔
    public int castSkillProbability;        // 施放技能機率

    private AudioSource audioSource;            // 音效元件
    private NetworkAnimator networkAnimator;    // 網路動畫元件
    private Rigidbody rigBody;                  // 剛體
    private AIMotion aiMotion;                  // 移動元件
    private AIEffect aiEffect;                  // 效果元件
    private AISkill aiSkill;                    // 技能元件
    /// <summary>
    /// Seconds since the last charge; reset to zero when a charge is cast.
    /// </summary>
    private float skillTimer;                   // 技能計時器
    /// <summary>
    /// Set by ForwardAttack on the server; cleared on a player hit or when a collision comes after
    /// the ForwardAttack animator state has ended.
    /// </summary>
    private bool isForwardAttack;               // 是否為前衝攻擊
    private GameObject targetSpot;              // 目標位置

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        rigBody = GetComponent<Rigidbody>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // Starting at the full interval lets the very first check cast at once.
        skillTimer = forwardAttackInterval;
        isForwardAttack = false;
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

        // 判斷不是前衝攻擊動畫中時則跳離
        if (isForwardAttack)
        {
            // Only collisions during the charge animation count; later ones just disarm the flag.
            if (!CheckCurrentAnimatorState("ForwardAttack"))
            {
                isForwardAttack = false;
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

        // 判斷碰撞物件為玩家時
        if (collision.collider.CompareTag("Player"))
        {
            // Clearing first means one player hit per charge, while summons hit during the same
            // charge are each expired.
            isForwardAttack = false;
            ForwardAttackDamage(collision.gameObject);
        }
        // 判斷碰撞物件為召喚物時
        else if (collision.collider.CompareTag("Monster"))
        {
            CheckSummons(collision.gameObject);
        }
    }

    // 檢查施放前突攻擊函式
    public void CheckCastForwardAttack(GameObject spotGO)
    {
        // 設定目的位置
        targetSpot = spotGO;

        // Prevents duplicate repeating checks; repeated calls only update targetSpot.
        if (!IsInvoking("CheckForwardAttack"))
        {
            // 間格檢查前衝攻擊
            InvokeRepeating("CheckForwardAttack", checkSkillInterval, checkSkillInterval);
        }
    }

    // 檢查前衝攻擊
    void CheckForwardAttack()
    {
        // 如果死亡或為巡邏或技能攻擊栏位不相符或目標已不存在時
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol || targetSpot == null)
        {
            // 如果為反覆呼叫時
            if (IsInvoking("CheckForwardAttack"))
            {
                // 見檢查前衝攻擊取消
                CancelInvoke("CheckForwardAttack");
            }
            // The repeat is cancelled when dead, patrolling, on another slot or targetless;
            // CheckCastForwardAttack starts it again.
            return;
        }

        // 如果為施法中或計時尚未到或被暈眩或隨機值不符合時
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < forwardAttackInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
        {
            // Random.Range(0, 10) gives 0 to 9, so a probability of 4 lets the values 0 to 3
            // through, a 40% chance per check.
            return;
        }

        Vector3 directionVector = targetSpot.transform.position - transform.position;   // 目標方向
        Vector3 directionOffsetVector = directionVector.normalized * forwardAttackCheckOffset;  // 目標方向偏移量
        // The ray starts forwardAttackCheckOffset units toward the target; with offset 1 and a
        // target 5 units along +x, it starts 1 unit out and forwardAttackCheckRange is measured
        // from there.
        Vector3 RayOrigin = transform.position + directionOffsetVector;                 // 檢查偏移位置
        Ray raycast = new Ray();    // 射線
        raycast.origin = RayOrigin;         // 射線初始位置
        raycast.direction = directionVector;    // 射線方向
        RaycastHit hit;            // 射線碰撞物件

        // 如果射線碰撞到指定檢查對象時
        if (Physics.Raycast(raycast, out hit, forwardAttackCheckRange) && targetSpot != null && hit.collider.gameObject == targetSpot)
        {
            skillTimer = 0f;                                    // 技能計時器歸零
            aiMotion.StopNavMeshAgent();                        // 停止自動移動
            aiMotion.SetAIBehavior(AIBehavior.Cast);            // 設定施法

            // 如果沒有挫行時
            if (!aiEffect.CheckCramp())
            {
                // A cramped AI skips turning, so the charge follows its existing facing.
                transform.rotation = Quaternion.LookRotation(directionVector);// 朝著目標方向看
            }

            networkAnimator.SetTrigger("IsForwardAttacking");     // 設定為攻擊動畫
            aiMotion.SetMotionOrientation(true);     // 設定為跟隨滑鼠朝向

            // 有前衝攻擊結束呼叫的話
            if (IsInvoking("SetForwardAttackOver"))
            {
                CancelInvoke("SetForwardAttackOver");    // 取消呼叫設定
            }
            // Only one end call stays pending; orientation is released 0.8 seconds after the
            // latest cast.
            Invoke("SetForwardAttackOver", 0.8f);    // 設定前衝攻擊完結動畫
        }
    }

    // 前衝攻擊
    void ForwardAttack()
    {
        // Resetting the trigger prevents a leftover trigger from replaying the charge animation.
        networkAnimator.animator.ResetTrigger("IsForwardAttacking");    // 設定不為攻擊動畫
        audioSource.clip = forwardAttackSound;  // 設定撞擊聲音
        audioSource.Play();                     // 播放撞擊聲音

        // The force is applied on every instance that runs this method; only the flag and behavior
        // changes are restricted to the server.
        rigBody.AddForce(forwardForce * transform.forward); // 往前衝撞

        // 判斷不是伺服端時結束程式
        if (!isServer)
            return;

        isForwardAttack = true;
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 檢查目標物
    void CheckSummons(GameObject checkObj)
    {
        // The first matching summon component decides; the three guards are passed the CHANGE
        // value, and the other types take no argument.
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

    // 前衝攻擊造成傷害
    void ForwardAttackDamage(GameObject takeDamagePlayer)
    {
        // 如果目標玩家處於治療狀態則跳離
        GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        // A curing target is skipped entirely, with no damage and no hit-sound RPC.
        if (gargoyleCure != null && gargoyleCure.CheckCure())
            return;
        AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();
        if (aiGargoyleCure != null && aiGargoyleCure.CheckCure())
            return;

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
        int newDamage = forwardAttackDamage;

        // 如果目標玩家處於石化狀態時
        GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();
        // The player evolve component takes priority over the AI one, and its returned value
        // replaces the base damage.
        if (gargoyleEvolve != null)
            newDamage = gargoyleEvolve.CheckGetEvolveDamage(true, forwardAttackDamage);
        else if (aiGargoyleEvolve != null)
        {
            newDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, forwardAttackDamage);
        }
        
        // 判斷玩家因傷害死亡時
        if (playerHealth != null && playerHealth.TakeDamage(newDamage))
        {
            // AIScore counts a kill only when TakeDamage returns true.
            GetComponent<AIScore>().AddKill();
        }
        // 判斷Ai玩家因傷害死亡時
        else if (aiHealth != null && aiHealth.TakeDamage(newDamage))
        {
            GetComponent<AIScore>().AddKill();
        }

        // 播放受擊聲音
        RpcForwardAttack(takeDamagePlayer.name);
    }

    // 播放受擊聲音(RPC版)
    // 參數1 遊戲物件名稱
    [ClientRpc]
    void RpcForwardAttack(string name)
    {
        // Name lookup on each client; when several objects share a name, the first active one
        // found is used.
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
        // Reads animator layer 0 only.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    // 設定前衝攻擊設定結束
    void SetForwardAttackOver()
    {
        // Releases the orientation override turned on at cast time.
        aiMotion.SetMotionOrientation(false);
    }
}
