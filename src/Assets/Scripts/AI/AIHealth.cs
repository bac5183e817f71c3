/*
 * Keeps a robot's health on the server: OnStartServer fills it to maxHealth, and TakeDamage lowers
 * it; on the killing blow, Death clears the robot's effects, stops its movement, triggers the die
 * animation and spawns a coin worth coinGold. Death also calls RpcDeath, which turns off the
 * body's collider and physics on clients. While the animator is in the Cure state, Update heals
 * cureHeals once per full second. The Check methods and GetHealthScale read the synced health.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIHealth : NetworkBehaviour
{
    // 机器人受击时的音效
    public AudioClip hitSound;
    // 机器人的最大生命值
    public int maxHealth = 100;
    // 机器人死亡时掉落的金币
    public GameObject coinPrefab;
    // 掉落金币的金额
    public int coinGold;
    // 石像鬼石化治疗时每秒恢复的生命值
    public int cureHeals;

    // 机器人的音效组件
    AudioSource audioSource;
    // 机器人的网络动画组件
    NetworkAnimator networkAnimator;
    // 机器人的移动组件
    AIMotion aiMotion;
    // 机器人的状态组件
    AIEffect aiEffect;

    // 机器人当前的生命值
    [SyncVar]
    int health;
    // 石化治疗的计时
    float cureTimer;

    // 机器人预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
    }

    // 服务器端生命值初始化
    public override void OnStartServer()
    {
        health = maxHealth;
    }

    // 服务器端在石化治疗（"Cure"动画）中每秒恢复生命
    [ServerCallback]
    void Update()
    {
        if (!networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName("Cure"))
        {
            cureTimer = 0;
            return;
        }

        cureTimer += Time.deltaTime;
        if (cureTimer >= 1)
        {
            // Subtracting keeps the leftover: a timer at 0.98 that gains 0.05 heals and keeps
            // 0.03.
            cureTimer -= 1;
            AddHealth(cureHeals);
        }
    }

    // 机器人受到伤害，只有致死的一击返回真
    public bool TakeDamage(int damage)
    {
        if (CheckDead())
        {
            return false;
        }

        // For example, health 30 and damage 45 give -15, which is clamped to 0, runs Death and
        // returns true; later hits return false.
        health -= damage;
        if (health > 0)
        {
            return false;
        }

        health = 0;
        Death();
        return true;
    }

    // 机器人恢复生命值
    public void AddHealth(int value)
    {
        if (CheckDead())
        {
            return;
        }

        // The result is capped: 95 + 10 gives 100.
        health = Mathf.Min(health + value, maxHealth);
    }

    // 检查机器人是否死亡
    public bool CheckDead()
    {
        return health <= 0;
    }

    // 检查机器人生命值是否已满
    public bool CheckHealthFull()
    {
        return health >= maxHealth;
    }

    // 返回机器人当前生命值的比例（0到1）
    public float GetHealthScale()
    {
        // The float cast avoids integer division: 37 / 100 gives 0.37.
        return (float)health / maxHealth;
    }

    // 播放机器人受击音效
    public void PlayHitSound()
    {
        audioSource.clip = hitSound;
        audioSource.Play();
    }

    // 机器人死亡：清除状态，停止移动，播放死亡动画并掉落金币
    void Death()
    {
        aiEffect.ClearEffects();
        aiEffect.SetDead(true);
        aiEffect.ClearSkills();
        aiMotion.StopNavMeshAgent();
        networkAnimator.SetTrigger("IsDying");
        RpcDeath();

        GameObject coin = Instantiate(coinPrefab, transform.position, Quaternion.identity) as GameObject;
        coin.GetComponent<Coin>().SetCoin(coinGold);
        NetworkServer.Spawn(coin);
    }

    // 各端关闭机器人尸体的碰撞，避免自己捡起掉落的金币
    [ClientRpc]
    void RpcDeath()
    {
        GetComponent<CapsuleCollider>().enabled = false;
        GetComponent<Rigidbody>().detectCollisions = false;
        GetComponent<Rigidbody>().isKinematic = true;
    }
}
