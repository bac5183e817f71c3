/*
 * A server-run area totem. On the server it schedules expiry after lifeTime and shocks every
 * shockInterval. Each shock applies a cramp to every solid Player-tagged collider within
 * shockRadius, except the owner, dead targets and gargoyles that are curing. The cramp goes
 * through PlayerEffect for players and AIEffect for bots. SetExpired runs once and tells clients
 * to disable the collider, cancel both timers, play the death sound and destroy the totem after
 * destroyDelay.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ShockTotem : NetworkBehaviour
{
    // 图腾消失的音效
    public AudioClip shockTotemDieSound;

    // 图腾的存在时间
    public float lifeTime;
    // 图腾消失后延迟销毁的时间
    public float destroyDelay;
    // 电击的间隔
    public float shockInterval;
    // 电击的半径
    public float shockRadius;
    // 痉挛状态的持续时间
    public float crampDuration;
    // 痉挛状态的转向插值时间
    public float crampTurnLerpTime;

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
            Invoke("ShockTotemLifeOut", lifeTime);
            // The first shock comes one interval after spawning, and each tick hits every
            // qualifying target, not only the nearest.
            InvokeRepeating("Shock", shockInterval, shockInterval);
        }
    }

    // 电击范围内除主人以外的玩家和机器人：痉挛状态
    private void Shock()
    {
        Collider[] list = Physics.OverlapSphere(transform.position, shockRadius);
        for (int i = 0; i < list.Length; i++)
        {
            // Owners are recorded by object name, so the name match spares the summoner.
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

            // 痉挛状态
            if (playerEffect != null)
            {
                playerEffect.SetCramp(crampDuration, crampTurnLerpTime);
            }
            else if (aiEffect != null)
            {
                aiEffect.SetCramp(crampDuration, crampTurnLerpTime);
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
        if (isExpired)
        {
            return;
        }

        // The flag is set before the RPC, so a second call from either caller returns early.
        isExpired = true;
        RpcShockTotemExpired();
    }

    // 检查图腾是否已消失
    public bool GetExpired()
    {
        return isExpired;
    }

    // 图腾消失后停止电击、关闭碰撞并销毁
    [ClientRpc]
    private void RpcShockTotemExpired()
    {
        GetComponent<CapsuleCollider>().enabled = false;

        // Clients never started these timers, so on clients the IsInvoking checks are false and
        // only the server actually cancels.
        if (IsInvoking("Shock"))
        {
            CancelInvoke("Shock");
        }
        if (IsInvoking("ShockTotemLifeOut"))
        {
            CancelInvoke("ShockTotemLifeOut");
        }

        audioSource.clip = shockTotemDieSound;
        audioSource.Play();

        Destroy(gameObject, destroyDelay);
    }

    // 存在时间结束
    private void ShockTotemLifeOut()
    {
        SetExpired();
    }
}
