/*
 * Runs the werewolf's howl, which pulls nearby players toward it. SetHowl fires a networked
 * trigger when its timer is exactly 0. Howl then starts the particle effect if it is stopped and
 * plays the sound on each copy where it runs. Only on the owning client does it search an
 * OverlapSphere of howlRadius and send a command for every other collider tagged Player. The
 * server repeats the radius check, and the RPC pushes the target toward this werewolf on every
 * client.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>狼人--吼叫</summary>
public class WerewolfHowl : NetworkBehaviour
{
    /// <summary>狼人吼叫音效</summary>
    public AudioClip werewolfHowlSound;

    /// <summary>吼叫特效</summary>
    public ParticleSystem howlEffect;

    /// <summary>吼叫半徑</summary>
    public float howlRadius;

    /// <summary>拉拉力道</summary>
    public float pullForce;

    // 音效
    private AudioSource audioSource;

    // 動畫控制元件
    private NetworkAnimator networkAnimator;

    /// <summary>
    /// 網路角色生成時初始化(比Awake早呼叫)
    /// </summary>
    public override void PreStartClient()
    {
        // 初始化音效元件
        audioSource = GetComponent<AudioSource>();

        // 初始化動畫控制元件
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    /// <summary>
    /// 設定吼叫方法
    /// </summary>
    /// <param name="howlTm">吼叫計時器</param>
    public void SetHowl(float howlTm)
    {
        // 若計時器結束
        if (howlTm == 0)
        {
            // 播放動畫
            Animating();
        }
    }

    /// <summary>
    /// 同步動畫控制事件方法
    /// </summary>
    private void Animating()
    {
        // Howl resets this trigger along with IsAttacking, so a queued attack trigger does not
        // play out after the howl.
        networkAnimator.SetTrigger("IsHowling");
    }

    /// <summary>
    /// 狼人吼叫方法
    /// </summary>
    private void Howl()
    {
        // 重置動畫觸發關閉吼叫
        networkAnimator.animator.ResetTrigger("IsHowling");
        // 重置動畫觸發關閉攻擊
        networkAnimator.animator.ResetTrigger("IsAttacking");

        // 若吼叫特效已停止
        if (howlEffect.isStopped)
        {
            // 播放吼叫特效
            howlEffect.Play();
        }

        // 將指定的音效指派給要播放的音效來源元件
        audioSource.clip = werewolfHowlSound;

        // 播放音效
        audioSource.Play();

        // 若不是玩家操作角色
        if (!isLocalPlayer)
        {
            // 則結束此方法
            return;
        }

        // 宣告範圍內碰撞到的物件陣列
        Collider[] hits;

        // 取得範圍內碰撞到的物件
        hits = Physics.OverlapSphere(transform.position, howlRadius);

        // 掃描範圍內碰撞到的物件
        for (int i = 0; i < hits.Length; i++)
        {
            // 如果範圍內碰撞到的物件不是自己
            // 而且物件標籤是玩家操作角色
            if (hits[i].gameObject != gameObject
                && hits[i].CompareTag("Player"))
            {
                // 執行吼叫
                CmdSetHowl(hits[i].name);
            }
        }
    }

    /// <summary>
    /// 同步狼人吼叫方法
    /// </summary>
    /// <param name="name">名稱</param>
    [Command]
    private void CmdSetHowl(string name)
    {
        // 若伺服器確認拉拉者不存在或不在吼叫範圍內
        if (!AttackRange.InRadius(transform, GameObject.Find(name), howlRadius))
        {
            // 則結束此方法
            return;
        }

        // Each client then adds force to its own copy of the target. For example, with the
        // werewolf at (0,0,0), a target at (3,0,4) and pullForce 10, direction is (-3,0,-4). That
        // normalizes to (-0.6,0,-0.8), giving a force of (-6,0,-8) toward the werewolf. AddForce
        // uses the default ForceMode.Force here, so the pull acts over a single physics step.
        RpcSetHowl(name);
    }

    /// <summary>
    /// 顯示狼人吼叫方法
    /// </summary>
    /// <param name="name">名稱</param>
    [ClientRpc]
    private void RpcSetHowl(string name)
    {
        // 取得拉拉者
        GameObject target = GameObject.Find(name);

        // 如果拉拉者不存在
        if (target == null)
        {
            // 則結束此方法
            return;
        }

        // 取得拉拉者的剛體
        Rigidbody rigBody = target.GetComponent<Rigidbody>();

        // 若拉拉者的剛體存在
        if (rigBody != null)
        {
            // 取得自己的位置減去拉拉者的位置向量
            Vector3 direction = transform.position - target.transform.position;

            // 給拉拉者方向向量(已歸一化)乘上拉拉力道的力道(往自己拉近)
            rigBody.AddForce(pullForce * direction.normalized);
        }
    }
}
