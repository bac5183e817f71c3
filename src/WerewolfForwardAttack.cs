/*
 * Runs the werewolf's charge attack: a forward rush that damages the first player it hits and
 * expires summoned objects in its path. SetForwardAttack fires a networked animation trigger when
 * its timer argument is exactly 0. ForwardAttack plays the sound, pushes the body along
 * transform.forward and, on the owning client only, sets isForwardAttack. While that flag is set
 * and the animator is still in the ForwardAttack state, OnCollisionEnter sends the hit object's
 * name to the server. The server re-checks state, stun and range before applying damage or expiry,
 * then tells every client to play the hit sound.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>狼人--衝撞</summary>
public class WerewolfForwardAttack : NetworkBehaviour
{
    /// <summary>衝撞音效</summary>
    public AudioClip forwardAttackSound;

    /// <summary>衝撞力道</summary>
    public float forwardForce;

    /// <summary>衝撞傷害</summary>
    public int forwardAttackDamage;

    // 音效
    private AudioSource audioSource;

    // 動畫控制元件
    private NetworkAnimator networkAnimator;

    // 剛體
    private Rigidbody rigBody;

    // 角色特效元件
    private PlayerEffect playerEffect;

    // 是否衝撞
    private bool isForwardAttack;

    /// <summary>
    /// 網路角色生成時初始化(比Awake早呼叫)
    /// </summary>
    public override void PreStartClient()
    {
        // 初始化音效元件
        audioSource = GetComponent<AudioSource>();

        // 初始化動畫控制元件
        networkAnimator = GetComponent<NetworkAnimator>();

        // 初始化剛體
        rigBody = GetComponent<Rigidbody>();

        // 初始化角色特效元件
        playerEffect = GetComponent<PlayerEffect>();

        // 初始化不衝撞
        isForwardAttack = false;
    }

    /// <summary>
    /// 同步碰到物件事件方法
    /// </summary>
    /// <param name="collision">碰撞</param>
    private void OnCollisionEnter(Collision collision)
    {
        // 若不是玩家操作角色
        if (!isLocalPlayer)
        {
            // Only the owning client's copy reports collisions, so one charge produces commands
            // from one machine rather than from every client that simulates this werewolf.
            return;
        }

        // 若有衝撞
        if (isForwardAttack)
        {
            // 若目前狀態不是衝撞
            if (!CheckCurrentAnimatorState("ForwardAttack"))
            {
                // 不衝撞
                isForwardAttack = false;

                // 結束此方法
                return;
            }
        }
        // 若沒有衝撞
        else
        {
            // 結束此方法
            return;
        }

        // 若被暈眩
        if (playerEffect.CheckStun())
        {
            // 則不做任何事(防止暈眩時還在撞人)
            return;
        }

        // 若碰到老鼠
        if (collision.collider.CompareTag("Player"))
        {
            // 不衝撞
            isForwardAttack = false;

            // Clearing the flag first limits a charge to one player hit, because later collisions
            // return early above. Summon hits do not clear it, so one charge can expire several
            // summons and still strike a player. The server looks the target up again with
            // GameObject.Find, so the name has to identify a single object in the scene.
            CmdForwardAttack(collision.collider.name);
        }
        // 若碰到異常狀態陷阱
        else if (collision.collider.CompareTag("Monster"))
        {
            // The server checks which summon component the object carries. Totems and duplicates
            // are expired with no argument, and the three guard types receive the CHANGE value. An
            // object with none of these components is left alone.
            CmdCheckSummons(collision.collider.name);
        }
    }

    /// <summary>
    /// 同步動畫控制事件方法
    /// </summary>
    private void Animating()
    {
        // NetworkAnimator.SetTrigger sends the trigger to the other copies of this character.
        // ForwardAttack resets it again so it cannot start a second charge.
        networkAnimator.SetTrigger("IsForwardAttacking");
    }

    /// <summary>
    /// 狼人衝撞
    /// </summary>
    private void ForwardAttack()
    {
        // 重置動畫觸發關閉衝撞
        networkAnimator.animator.ResetTrigger("IsForwardAttacking");

        // 將指定的音效指派給要播放的音效來源元件
        audioSource.clip = forwardAttackSound;

        // 播放音效
        audioSource.Play();

        // 給此角色向前的力道
        rigBody.AddForce(forwardForce * transform.forward);

        // 若是玩家操作角色
        if (isLocalPlayer)
        {
            // 衝撞
            isForwardAttack = true;
        }
    }

    /// <summary>
    /// 同步檢查異常狀態陷阱方法
    /// </summary>
    /// <param name="name">名稱</param>
    [Command]
    private void CmdCheckSummons(string name)
    {
        // 取得指定名稱的遊戲物件
        GameObject target = GameObject.Find(name);

        // 如果目標不存在，或伺服器確認不是衝撞中撞到的目標
        if (!CheckForwardAttackTarget(target))
        {
            // 則結束此方法
            return;
        }

        // 如果目標是地震圖騰
        if (target.GetComponent<QuakeTotem>() != null)
        {
            // 將過期設為真
            target.GetComponent<QuakeTotem>().SetExpired();
        }
        // 如果目標是火焰圖騰
        else if (target.GetComponent<FireTotem>() != null)
        {
            // 將過期設為真
            target.GetComponent<FireTotem>().SetExpired();
        }
        // 如果目標是電擊圖騰
        else if (target.GetComponent<ShockTotem>() != null)
        {
            // 將過期設為真
            target.GetComponent<ShockTotem>().SetExpired();
        }
        // 如果目標是分身
        else if (target.GetComponent<JokerDuplication>() != null)
        {
            // 將過期設為真
            target.GetComponent<JokerDuplication>().SetExpired();
        }
        // 如果目標是食人花陷阱
        else if (target.GetComponent<PlantGuard>() != null)
        {
            // 將過期設為真，並傳入參數1
            target.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        // 如果目標是大野狼陷阱
        else if (target.GetComponent<WolfGuard>() != null)
        {
            // 將過期設為真，並傳入參數1
            target.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        // 如果目標是陷阱獸陷阱
        else if (target.GetComponent<BearGuard>() != null)
        {
            // 將過期設為真，並傳入參數1
            target.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }

    /// <summary>
    /// 設定狼人衝撞方法
    /// </summary>
    /// <param name="forwardAttackTm">狼人衝撞計時器</param>
    public void SetForwardAttack(float forwardAttackTm)
    {
        // 若計時器結束
        if (forwardAttackTm == 0)
        {
            // 播放動畫
            Animating();
        }
    }

    /// <summary>
    /// 同步狼人衝撞方法
    /// </summary>
    /// <param name="name">名稱</param>
    [Command]
    private void CmdForwardAttack(string name)
    {
        // 取得被衝撞者
        GameObject target = GameObject.Find(name);

        // 如果被衝撞者不存在，或伺服器確認不是衝撞中撞到的目標
        if (!CheckForwardAttackTarget(target))
        {
            // 則結束此方法
            return;
        }

        // 取得被衝撞者的蛻變能力元件
        GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();

        // 取得被衝撞者的電腦蛻變能力元件
        AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();

        // 如果蛻變能力元件存在
        // 而且正在進行蛻變能力
        // 或電腦蛻變能力元件存在
        // 而且正在進行電腦蛻變能力
        // 則不做任何事(防止蛻變時還在被撞)
        if (gargoyleCure != null && gargoyleCure.CheckCure()
            || aiGargoyleCure != null && aiGargoyleCure.CheckCure())
        {
            // Returning here skips the damage, the kill credit and RpcForwardAttack, so a target
            // in its cure state gets no hit sound either. Damage starts at forwardAttackDamage and
            // is replaced by the evolve component's value only when the target has one. A kill is
            // credited to this werewolf's PlayerScore only when TakeDamage reports a death.
            return;
        }

        // 取得被衝撞者的生命元件
        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();

        // 取得被衝撞者的電腦生命元件
        AIHealth aiHealth = target.GetComponent<AIHealth>();

        // ==========
        // 加成運算
        // ==========
        // 取得攻擊力為攻擊者本身的攻擊力
        int damage = forwardAttackDamage;

        // 取得被衝撞者的蛻變能力元件
        GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();

        // 取得被衝撞者的電腦蛻變能力元件
        AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();

        // 若蛻變能力元件存在
        if (gargoyleEvolve != null)
        {
            // 取得加乘為1或2倍後的攻擊力
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, forwardAttackDamage);
        }
        // 否則電腦蛻變能力元件存在
        else if (aiGargoyleEvolve != null)
        {
            // 取得加乘為1或2倍後的攻擊力
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, forwardAttackDamage);
        }

        // 若生命元件存在而且TakeDamage(扣除血量)為真(死亡)
        if (playerHealth != null && playerHealth.TakeDamage(damage))
        {
            // 增加擊殺數
            GetComponent<PlayerScore>().AddKill();
        }
        // 否則若電腦生命元件存在而且TakeDamage(扣除血量)為真(死亡)
        else if (aiHealth != null && aiHealth.TakeDamage(damage))
        {
            // 增加擊殺數
            GetComponent<PlayerScore>().AddKill();
        }

        // 同步衝撞聲音
        RpcForwardAttack(name);
    }

    /// <summary>
    /// 顯示狼人衝撞方法
    /// </summary>
    /// <param name="name">名稱</param>
    [ClientRpc]
    private void RpcForwardAttack(string name)
    {
        // 取得被衝撞者
        GameObject target = GameObject.Find(name);

        // 如果被衝撞者不存在
        if (target == null)
        {
            // 則結束此方法
            return;
        }

        // 取得被衝撞者的生命元件
        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();

        // 取得被衝撞者的電腦生命元件
        AIHealth aiHealth = target.GetComponent<AIHealth>();

        // 若生命元件存在
        if (playerHealth != null)
        {
            // 播放受擊音效(本機端執行)
            playerHealth.PlayHitSound();
        }
        // 否則電腦生命元件存在
        else if (aiHealth != null)
        {
            // 播放受擊音效(本機端執行)
            aiHealth.PlayHitSound();
        }
    }

    /// <summary>
    /// 伺服器檢查衝撞目標方法(衝撞中、沒有被暈眩，而且目標在狼人普通攻擊的範圍內)
    /// </summary>
    /// <param name="target">目標</param>
    /// <returns>檢查結果</returns>
    private bool CheckForwardAttackTarget(GameObject target)
    {
        // Runs on the server's copy of this werewolf, so the client's own flag is not trusted. The
        // animator must be in the ForwardAttack state on layer 0 and the werewolf must not be
        // stunned. The target must also lie within the radius of the ordinary WerewolfAttack,
        // because no charge radius exists. The && operators short-circuit, so the range test only
        // runs when the first two conditions pass.
        return CheckCurrentAnimatorState("ForwardAttack") && !playerEffect.CheckStun()
            && AttackRange.InRadius(transform, target, GetComponent<WerewolfAttack>().GetAttackRadius());
    }

    /// <summary>
    /// 檢查目前動畫狀態方法
    /// </summary>
    /// <param name="name">名稱</param>
    /// <returns>檢查結果</returns>
    private bool CheckCurrentAnimatorState(string name)
    {
        // 若目前播放的動畫名稱等於參數名稱
        if (networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name))
        {
            // 傳回真
            return true;
        }
        // 如果目前播放的動畫名稱不等於參數名稱
        else
        {
            // 傳回假
            return false;
        }
    }
}
