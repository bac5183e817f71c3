/*
 * A server-run turret totem. On the server it schedules its own expiry after lifeTime and casts
 * every spellInterval. Each cast scans spellRadius for the nearest solid Player-tagged collider
 * that is not the owner, not dead and not a cloaked assassin, then fires a FireTotemSpell at it
 * horizontally, credited to the owner. SetExpired runs once and tells every client to disable the
 * collider, cancel both timers, play the death sound and destroy the totem after destroyDelay.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireTotem : NetworkBehaviour
{
    // 图腾消失的音效
    public AudioClip fireTotemDieSound;

    // 图腾的存在时间
    public float lifeTime;
    // 图腾消失后延迟销毁的时间
    public float destroyDelay;
    // 火焰法术的预制体
    public GameObject fireTotemSpell;
    // 火焰法术的发射点
    public Transform shootPoint;
    // 发射火焰法术的间隔
    public float spellInterval;
    // 寻找目标的半径
    public float spellRadius;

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
            Invoke("FireTotemLifeOut", lifeTime);
            // The first cast waits one full interval after spawning, then repeats at that
            // interval.
            InvokeRepeating("CastSpell", spellInterval, spellInterval);
        }
    }

    // 向范围内最近的敌人发射火焰法术
    private void CastSpell()
    {
        GameObject target = null;
        // Distances are kept as squared magnitudes, which order targets the same way as real
        // distances without a square root.
        float targetDistance = 0f;

        Collider[] list = Physics.OverlapSphere(transform.position, spellRadius);
        for (int i = 0; i < list.Length; i++)
        {
            // Owners are recorded by object name, so matching the collider's name skips the
            // summoner.
            if (list[i].isTrigger || !list[i].CompareTag("Player") || list[i].name == owner)
            {
                continue;
            }

            // 死去的目标不理会
            PlayerEffect playerEffect = list[i].GetComponent<PlayerEffect>();
            AIEffect aiEffect = list[i].GetComponent<AIEffect>();
            // A target may be a player or an AI, so both effect components are checked.
            if ((playerEffect != null && playerEffect.CheckDead()) || (aiEffect != null && aiEffect.CheckDead()))
            {
                continue;
            }

            // 隐身的刺客不理会
            AssassinCloak assassinCloak = list[i].GetComponent<AssassinCloak>();
            AIAssassinCloak aiAssassinCloak = list[i].GetComponent<AIAssassinCloak>();
            if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
            {
                continue;
            }

            // 保留最近的目标
            float distance = (list[i].transform.position - transform.position).sqrMagnitude;
            // Example: squared distances of 25, 9 and 16 keep the second collider; on a tie the
            // earlier one stays.
            if (target == null || distance < targetDistance)
            {
                target = list[i].gameObject;
                targetDistance = distance;
            }
        }

        // If nothing qualifies this tick, no spell is spawned.
        if (target == null)
        {
            return;
        }

        // 从发射点水平飞向目标
        Vector3 direction = target.transform.position - shootPoint.position;
        // Zeroing y keeps the spell level even when the target stands higher or lower than the
        // shoot point.
        direction.y = 0f;

        GameObject spell = Instantiate(fireTotemSpell, shootPoint.position, Quaternion.LookRotation(direction)) as GameObject;
        spell.GetComponent<FireTotemSpell>().SetOwner(owner);
        NetworkServer.Spawn(spell);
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

        isExpired = true;
        RpcFireTotemExpired();
    }

    // 检查图腾是否已消失
    public bool GetExpired()
    {
        return isExpired;
    }

    // 图腾消失后停止发射、关闭碰撞并销毁
    [ClientRpc]
    private void RpcFireTotemExpired()
    {
        GetComponent<CapsuleCollider>().enabled = false;

        if (IsInvoking("CastSpell"))
        {
            CancelInvoke("CastSpell");
        }
        if (IsInvoking("FireTotemLifeOut"))
        {
            CancelInvoke("FireTotemLifeOut");
        }

        audioSource.clip = fireTotemDieSound;
        audioSource.Play();

        Destroy(gameObject, destroyDelay);
    }

    // 存在时间结束
    private void FireTotemLifeOut()
    {
        SetExpired();
    }
}
