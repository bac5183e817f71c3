/*
 * Handles a thrown stone whose hits are judged only on the server, and only on its first
 * collision, since isExpired is set at once. Players and AI that neither block nor have a gargoyle
 * cure active take damage, and RpcCollisionEnter plays their hit sound and removes the stone on
 * each client. Totems expire and the stone drops; summons expire and the stone is destroyed. Any
 * other contact makes it drop through RpcUseGravity. The renderer is switched on shortly after
 * spawn, and lifeTime destroys the stone in any case.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Sling : NetworkBehaviour
{
    // 投石的伤害值
    public int hitDamage;
    // 投石存在的时间
    public float lifeTime;

    // 投石的刚体组件
    private Rigidbody rigbody;
    // 投出石头的对象名称，用于计算击杀数
    private string owner;
    // 投石是否失效
    private bool isExpired;

    // 投石预启动
    public override void PreStartClient()
    {
        rigbody = GetComponent<Rigidbody>();
        isExpired = false;

        // EnableRenderer turns the mesh renderer on 0.03 seconds after spawn. lifeTime is the
        // upper bound on the stone's existence on every instance.
        Invoke("EnableRenderer", 0.03f);
        Destroy(gameObject, lifeTime);
    }

    // 投石碰撞判定，只在服务器端执行
    void OnCollisionEnter(Collision collision)
    {
        if (!isServer)
            return;

        if (isExpired)
            return;

        // Expiring before any checks means only the first contact can do anything, even one that
        // ends in a drop.
        isExpired = true;
        PlayerHealth playerHealth = collision.collider.GetComponent<PlayerHealth>();
        AIHealth aiHealth = collision.collider.GetComponent<AIHealth>();
        WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
        GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
        // The gargoyle evolve adjustment passes true here, as Dart does, while DarkBall and the
        // trap pass false.
        int damage = hitDamage;
        GargoyleEvolve gargoyleEvolve = collision.collider.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = collision.collider.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);
        else if (aiGargoyleEvolve != null)
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);

        // When a player blocks at the stone's position or has a cure active, this branch fails.
        // With no totem or summon component on the player, the chain reaches the final else and
        // the stone drops instead of being destroyed.
        if (playerHealth != null
            && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
            && (gargoyleCure == null || !gargoyleCure.CheckCure()))
        {
            // The owner is not excluded from damage, but hitting oneself is never credited as a
            // kill.
            if (playerHealth.TakeDamage(damage) && collision.collider.name != owner)
                CheckAddKill();

            RpcCollisionEnter(collision.collider.name);
        }
        else if (aiHealth != null
            && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
            && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
        {
            if (aiHealth.TakeDamage(damage) && collision.collider.name != owner)
                CheckAddKill();

            RpcCollisionEnter(collision.collider.name);
        }
        else if (collision.collider.GetComponent<QuakeTotem>() != null)
        {
            collision.collider.GetComponent<QuakeTotem>().SetExpired();
            // Against a totem the stone only falls, and it stays until lifeTime destroys it.
            RpcUseGravity();
        }
        else if (collision.collider.GetComponent<FireTotem>() != null)
        {
            collision.collider.GetComponent<FireTotem>().SetExpired();
            RpcUseGravity();
        }
        else if (collision.collider.GetComponent<ShockTotem>() != null)
        {
            collision.collider.GetComponent<ShockTotem>().SetExpired();
            RpcUseGravity();
        }
        else if (collision.collider.GetComponent<JokerDuplication>() != null)
        {
            collision.collider.GetComponent<JokerDuplication>().SetExpired();
            // Summons destroy the stone at once on the server instead of letting it fall.
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<PlantGuard>() != null)
        {
            collision.collider.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<WolfGuard>() != null)
        {
            collision.collider.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<BearGuard>() != null)
        {
            collision.collider.GetComponent<BearGuard>().SetExpired(2);
            Destroy(gameObject);
        }
        else
        {
            RpcUseGravity();
        }
    }

    // 设置投石的发射者，只在服务器端调用
    public void SetOwner(string name)
    {
        owner = name;
    }

    // 给发射者增加击杀数
    void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject != null)
            {
                PlayerScore playerScore = ownerObject.GetComponent<PlayerScore>();
                AIScore aiScore = ownerObject.GetComponent<AIScore>();
                if (playerScore != null)
                    playerScore.AddKill();
                else if (aiScore != null)
                    aiScore.AddKill();
            }
        }
    }

    // 客户端播放命中音效并销毁投石
    [ClientRpc]
    void RpcCollisionEnter(string name)
    {
        // If no object has that name, this returns before Destroy, leaving the stone to its
        // lifetime timer.
        GameObject targetObject = GameObject.Find(name);
        if (targetObject == null)
            return;

        PlayerHealth playerHealth = targetObject.GetComponent<PlayerHealth>();
        AIHealth aiHealth = targetObject.GetComponent<AIHealth>();
        if (playerHealth != null)
            playerHealth.PlayHitSound();
        else if (aiHealth != null)
            aiHealth.PlayHitSound();

        Destroy(gameObject);
    }

    // 客户端让投石受重力掉落
    [ClientRpc]
    void RpcUseGravity()
    {
        // Gravity is switched on in each client's copy, so the spent stone falls.
        rigbody.useGravity = true;
    }

    // 设置投石失效并掉落
    public void SetExpired()
    {
        // Lets other code disable the stone. Because OnCollisionEnter checks isExpired first, the
        // stone can no longer hit.
        isExpired = true;
        RpcUseGravity();
    }

    // 延迟显示投石模型
    void EnableRenderer()
    {
        GetComponentInChildren<MeshRenderer>().enabled = true;
    }
}
