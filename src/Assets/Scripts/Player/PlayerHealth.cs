/*
 * Holds a player's health on the server and syncs it to clients through a SyncVar whose hook
 * redraws the health bar fill. TakeDamage and AddHealth change the value. The lethal hit clamps it
 * to 0 and runs Die, which clears effects, triggers the dying animation, spawns a coin drop and
 * tells every client to stop motion and disable collision. While the animator is in the Cure
 * state, Update heals cureHeals once per second.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class PlayerHealth : NetworkBehaviour
{
    // 玩家的最大生命值
    public int maxHealth;
    // 玩家被击中时的音效
    public AudioClip hitSound;
    // 玩家的生命条
    public Image healthSliderImage;
    // 玩家死亡时掉落的金币
    public GameObject coinPrefab;
    // 玩家死亡时掉落的金币数量
    public int coinGold;
    // 石像鬼石化治疗时每秒恢复的生命值
    public int cureHeals;
    // 玩家的音效组件
    AudioSource audioSource;
    // 玩家的网络动画组件
    NetworkAnimator networkAnimator;
    // 玩家的状态组件
    PlayerEffect playerEffect;
    // 玩家的移动组件
    PlayerMotion playerMotion;

    // 玩家当前的生命值
    [SyncVar(hook = "OnChangeHealth")]
    int health;
    // 石化治疗的计时
    float cureTimer;

    // 玩家预启动
    public override void PreStartClient()
    {
        // 音效组件初始化
        audioSource = GetComponent<AudioSource>();
        // 网络动画组件初始化
        networkAnimator = GetComponent<NetworkAnimator>();
        // 状态组件初始化
        playerEffect = GetComponent<PlayerEffect>();
        // 移动组件初始化
        playerMotion = GetComponent<PlayerMotion>();

        // 玩家生命值初始化
        health = maxHealth;
    }

    // 服务器端在石化治疗（"Cure"动画）中每秒恢复生命
    [ServerCallback]
    void Update()
    {
        // Leaving the Cure state resets the timer, so a new cure waits a full second before its
        // first heal.
        if (!networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName("Cure"))
        {
            cureTimer = 0;
            return;
        }

        cureTimer += Time.deltaTime;
        if (cureTimer >= 1)
        {
            // Subtracting 1 instead of zeroing keeps the leftover time: 0.98 plus a 0.05 frame
            // gives 1.03, which heals once and leaves 0.03.
            cureTimer -= 1;
            AddHealth(cureHeals);
        }
    }

    // 服务器端扣血，只有致死的那一击返回真
    public bool TakeDamage(int damage)
    {
        // A dead player takes no damage, so Die and its coin drop run once per death, and any
        // later hit returns false.
        if (CheckDead())
        {
            return false;
        }

        health -= damage;
        if (health <= 0)
        {
            health = 0;
            Die();
            return true;
        }

        return false;
    }

    // 服务器端加血，不超过最大生命值
    public void AddHealth(int value)
    {
        if (CheckDead())
        {
            return;
        }

        // Example: 95 health plus 10, with maxHealth 100, gives 100.
        health = Mathf.Min(health + value, maxHealth);
    }

    // 检查玩家是否死亡
    public bool CheckDead()
    {
        return health <= 0;
    }

    // 检查玩家是否满血
    public bool CheckHealthFull()
    {
        return health >= maxHealth;
    }

    // 返回玩家当前的生命值
    public int GetHealth()
    {
        return health;
    }

    // 返回玩家当前生命值占最大生命值的比例
    public float GetHealthScale()
    {
        return (float)health / maxHealth;
    }

    // 播放被击中的音效
    public void PlayHitSound()
    {
        audioSource.clip = hitSound;
        audioSource.Play();
    }

    // 设置生命条的颜色
    public void SetHealthSliderEffect(Color color)
    {
        healthSliderImage.color = color;
    }

    // 网络同步玩家生命值的回调方法
    void OnChangeHealth(int currentHealth)
    {
        // With a hook, UNET does not assign the synced value on clients itself, so the hook stores
        // it before the bar reads the ratio.
        health = currentHealth;
        healthSliderImage.fillAmount = GetHealthScale();
    }

    // 服务器端玩家死亡：清除所有状态，播放死亡动画，掉落金币
    void Die()
    {
        playerEffect.ClearEffects();
        playerEffect.SetDead(true);
        networkAnimator.SetTrigger("IsDying");

        GameObject coin = Instantiate(coinPrefab, transform.position, Quaternion.identity);
        NetworkServer.Spawn(coin);
        coin.GetComponent<Coin>().SetCoin(coinGold);

        RpcDie();
    }

    // 所有客户端上的玩家死亡：停止移动，关闭碰撞
    [ClientRpc]
    void RpcDie()
    {
        playerMotion.SetMotion(false, Vector3.zero);
        playerEffect.SetDead(true);
        playerEffect.ClearSkills();

        GetComponent<CapsuleCollider>().enabled = false;
        GetComponent<Rigidbody>().detectCollisions = false;
        GetComponent<Rigidbody>().isKinematic = true;
    }
}
