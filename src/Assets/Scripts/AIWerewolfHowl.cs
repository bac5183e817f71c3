/*
 * Runs a werewolf AI's howl skill: a repeating check casts it when the target is within howlRadius
 * and the cooldown has passed. Howl plays the effect and sound, then, on the server, finds
 * Player-tagged colliders inside the radius other than itself and sends each a client RPC. Each
 * client then pulls that object's Rigidbody toward the werewolf. skillTimer is the cooldown, and
 * only the server advances it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWerewolfHowl : NetworkBehaviour
{
    public AudioClip werewolfHowlSound;     // 狼人吼叫聲音
    public ParticleSystem howlEffect;       // 吼叫特效
    public float howlRadius;                // 吼叫半徑
    public float pullForce;                 // 拖引力量
    public float checkSkillInterval;        // 檢查施放技能間隔
    public float howlInterval;              // 吼叫間隔
    public int castSkillProbability;        // 施放技能機率

    private AudioSource audioSource;            // 音效元件
    private NetworkAnimator networkAnimator;    // 網路動畫元件
    private AIMotion aiMotion;                  // 移動元件
    private AIEffect aiEffect;                  // 效果元件
    private AISkill aiSkill;                    // 技能元件
    private float skillTimer;                   // 技能計時器
    private GameObject targetSpot;              // 目標位置

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // Starting at the full interval allows a howl on the first qualifying check.
        skillTimer = howlInterval;
    }

    // 更新技能計時器
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    // 檢查施放吼叫函式
    public void CheckCastHowl(GameObject spotGO)
    {
        // 設定目的位置
        targetSpot = spotGO;

        // Guards against stacking repeating checks; later calls only replace targetSpot.
        if (!IsInvoking("CheckHowl"))
        {
            // 間格檢查吼叫
            InvokeRepeating("CheckHowl", checkSkillInterval, checkSkillInterval);
        }
    }

    // 檢查吼叫
    void CheckHowl()
    {
        // 如果死亡或為巡邏或技能攻擊栏位不相符時
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            // 如果為反覆呼叫時
            if (IsInvoking("CheckHowl"))
            {
                // 見檢查吼叫取消
                CancelInvoke("CheckHowl");
            }
            // Stops the repeat while dead, patrolling or on another skill slot; calling
            // CheckCastHowl restarts it.
            return;
        }

        // 如果為施法中或計時尚未到或被暈眩或隨機值不符合時
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < howlInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
        {
            // Casts with chance castSkillProbability/10, since Random.Range(0, 10) returns the
            // integers 0 to 9.
            return;
        }

        float sqrDistance = Vector3.SqrMagnitude(targetSpot.transform.position - transform.position);
        // Squared distances avoid a square root: with howlRadius 6 the limit is 36, so a target 5
        // units away (25) triggers the howl.
        if (sqrDistance < howlRadius * howlRadius)
        {
            skillTimer = 0f;                            // 技能計時器歸零
            aiMotion.StopNavMeshAgent();                // 停止自動移動
            aiMotion.SetAIBehavior(AIBehavior.Cast);    // 設定施法
            networkAnimator.SetTrigger("IsHowling");    // 設定為吼叫動畫
        }
    }

    // 狼人吼叫
    void Howl()
    {
        networkAnimator.animator.ResetTrigger("IsHowling");     // 設定不為吼叫動畫
        // Clearing the attack trigger as well keeps a queued normal attack from playing after the
        // howl.
        networkAnimator.animator.ResetTrigger("IsAttacking");   // 設定不為攻擊動畫
        if (howlEffect.isStopped)
            howlEffect.Play();                      // 播放特效
        audioSource.clip = werewolfHowlSound;       // 設定吼叫聲音
        audioSource.Play();                         // 播放吼叫聲音

        // 判斷不是伺服端時結束程式
        if (!isServer)
            return;

        // Each collider is tested separately, so an object with several Player-tagged colliders in
        // range is sent one RPC per collider.
        Collider[] cols = Physics.OverlapSphere(transform.position, howlRadius);

        // 對範圍中的物件做出拖引
        for(int i = 0; i < cols.Length; i++)
        {
            // 如果不是自身且為玩家物件時
            if (cols[i].gameObject != gameObject && cols[i].CompareTag("Player"))
            {
                RpcSetHowl(cols[i].name);
            }
        }
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 設定玩家為吼叫狀態(RPC版)
    // 參數1 玩家遊戲物件名稱
    [ClientRpc]
    void RpcSetHowl(string name)
    {
        GameObject target = GameObject.Find(name);  // 找到該物件

        // 判斷沒找到該物件時結束程式
        if (target == null)
            return;

        Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();        // 取得目標剛體

        if (targetRigidbody != null)
        {
            Vector3 howlSpotDirection = transform.position - target.transform.position;    // 施法點方向
            // The direction is normalized, so the pull has magnitude pullForce at any distance,
            // aimed at the werewolf's position on that client.
            targetRigidbody.AddForce(pullForce * howlSpotDirection.normalized);     // 往施法點拉近
        }
    }
}
