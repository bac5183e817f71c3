/*
 * Runs a totem that, on the server, shakes its surroundings every quakeInterval seconds and
 * expires itself after lifeTime. Each Quake finds non-trigger colliders tagged Player within
 * quakeRadius and skips the owner, dead targets and those under a gargoyle cure. It then applies
 * tremble and damage, credits kills, and has every client play the target's hit sound. Projectiles
 * that hit the totem also call SetExpired. SetExpired acts only once, broadcasting
 * RpcQuakeTotemExpired, which disables the collider, stops the timers, plays the death sound and
 * destroys the totem.
 */
using UnityEngine;
using UnityEngine.Networking;

public class QuakeTotem : NetworkBehaviour
{
    // 图腾消失的音效
    public AudioClip quakeTotemDieSound;

    // 图腾的存在时间
    public float lifeTime;
    // 图腾消失后延迟销毁的时间
    public float destroyDelay;
    // 震荡的间隔
    public float quakeInterval;
    // 震荡的半径
    public float quakeRadius;
    // 震荡的伤害
    public int quakeDamage;
    // 震荡状态的持续时间
    public float trembleDuration;

    // 图腾的音效组件
    private AudioSource audioSource;
    // 图腾主人的名称
    private string owner;
    // 图腾是否已消失
    private bool isExpired;

    // 图腾预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        isExpired = false;

        if (isServer)
        {
            Invoke("QuakeTotemLifeOut", lifeTime);
            // The first quake comes one full interval after placement. For example, quakeInterval
            // 2 and lifeTime 7 give quakes at 2, 4 and 6 seconds before expiry.
            InvokeRepeating("Quake", quakeInterval, quakeInterval);
        }
    }

    // 震荡范围内除主人以外的玩家和机器人：震荡状态并造成伤害
    private void Quake()
    {
        Collider[] list = Physics.OverlapSphere(transform.position, quakeRadius);
        for (int i = 0; i < list.Length; i++)
        {
            // Only colliders tagged Player are considered, and the owner is matched by object
            // name.
            if (list[i].isTrigger || !list[i].CompareTag("Player") || list[i].name == owner)
            {
                continue;
            }

            // 死去的目标不理会
            PlayerEffect playerEffect = list[i].GetComponent<PlayerEffect>();
            AIEffect aiEffect = list[i].GetComponent<AIEffect>();
            if ((playerEffect != null && playerEffect.CheckDead()) || (aiEffect != null && aiEffect.CheckDead()))
            {
                continue;
            }

            // 石像鬼治疗中不受影响
            GargoyleCure gargoyleCure = list[i].GetComponent<GargoyleCure>();
            AIGargoyleCure aiGargoyleCure = list[i].GetComponent<AIGargoyleCure>();
            if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
            {
                continue;
            }

            // 震荡状态
            if (playerEffect != null)
            {
                // Tremble is set before damage, so it is applied even when the hit then kills.
                playerEffect.SetTremble(trembleDuration);
            }
            else if (aiEffect != null)
            {
                aiEffect.SetTremble(trembleDuration);
            }

            PlayerHealth playerHealth = list[i].GetComponent<PlayerHealth>();
            AIHealth aiHealth = list[i].GetComponent<AIHealth>();

            // As in DarkBall, evolve damage is requested with false.
            int damage = quakeDamage;

            // 石像鬼进化后的魔法伤害
            GargoyleEvolve gargoyleEvolve = list[i].GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = list[i].GetComponent<AIGargoyleEvolve>();
            if (gargoyleEvolve != null)
            {
                damage = gargoyleEvolve.CheckGetEvolveDamage(false, quakeDamage);
            }
            else if (aiGargoyleEvolve != null)
            {
                damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, quakeDamage);
            }

            // 击杀计分
            if (playerHealth != null && playerHealth.TakeDamage(damage))
            {
                CheckAddKill();
            }
            else if (aiHealth != null && aiHealth.TakeDamage(damage))
            {
                CheckAddKill();
            }
            // The hit sound is broadcast for every target that reaches this point, whether or not
            // it died or has a health component.
            RpcQuakeTotemHit(list[i].name);
        }
    }

    // 在所有客户端播放被击中的音效
    [ClientRpc]
    private void RpcQuakeTotemHit(string name)
    {
        // Targets are looked up by name on each client, so the sound plays only where an object
        // with that name exists.
        GameObject target = GameObject.Find(name);
        if (target == null)
        {
            return;
        }

        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();
        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    // 给主人增加击杀数
    private void CheckAddKill()
    {
        if (!string.IsNullOrEmpty(owner))
        {
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject == null)
            {
                return;
            }
            PlayerScore playerScore = ownerObject.GetComponent<PlayerScore>();
            AIScore aiScore = ownerObject.GetComponent<AIScore>();
            if (playerScore != null)
            {
                playerScore.AddKill();
            }
            else if (aiScore != null)
            {
                aiScore.AddKill();
            }
        }
    }

    // 设置主人的名称
    public void SetOwner(string name)
    {
        owner = name;
    }

    // 返回主人的名称
    public string GetOwner()
    {
        return owner;
    }

    // 设置唯一的名称
    public void SetUniqueName(string name)
    {
        // The name is applied through an RPC so every client's copy is renamed, keeping lookups by
        // name the same on all clients.
        RpcSetUniqueName(name);
    }

    // 在所有客户端设置唯一的名称
    [ClientRpc]
    private void RpcSetUniqueName(string name)
    {
        transform.name = name;
    }

    // 图腾被击中或存在时间结束时消失
    public void SetExpired()
    {
        // Repeated calls, whether from several projectiles or the lifetime timer, do nothing after
        // the first.
        if (isExpired)
        {
            return;
        }

        isExpired = true;
        RpcQuakeTotemExpired();
    }

    // 检查图腾是否已消失
    public bool GetExpired()
    {
        return isExpired;
    }

    // 图腾消失后停止震荡、关闭碰撞并销毁
    [ClientRpc]
    private void RpcQuakeTotemExpired()
    {
        // Disabling the collider stops further overlaps and projectile hits on this totem while it
        // waits to be destroyed.
        GetComponent<CapsuleCollider>().enabled = false;

        // The timers exist only where PreStartClient started them, which is the server. On a host,
        // this cancels the running quakes and the pending lifetime call.
        if (IsInvoking("Quake"))
        {
            CancelInvoke("Quake");
        }
        if (IsInvoking("QuakeTotemLifeOut"))
        {
            CancelInvoke("QuakeTotemLifeOut");
        }

        audioSource.clip = quakeTotemDieSound;
        audioSource.Play();

        // destroyDelay leaves time for the death sound to play.
        Destroy(gameObject, destroyDelay);
    }

    // 存在时间结束
    private void QuakeTotemLifeOut()
    {
        SetExpired();
    }
}
