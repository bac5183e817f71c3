using UnityEngine;
using UnityEngine.Networking;

public class DragonFire : NetworkBehaviour
{
    // 龙焰的伤害值
    public int hitDamage;
    // 龙焰存在的时间
    public float lifeTime;

    // 龙焰预启动
    public override void PreStartClient()
    {
        Destroy(gameObject, lifeTime);
    }

    // 龙焰碰撞判定，只在服务器端执行
    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
            return;

        if (other.isTrigger)
            return;

        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        AIHealth aiHealth = other.GetComponent<AIHealth>();
        WarriorBlock block = other.GetComponent<WarriorBlock>();
        GargoyleCure gargoyleCure = other.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = other.GetComponent<AIGargoyleCure>();
        int damage = hitDamage;
        GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
        else if (aiGargoyleEvolve != null)
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);

        if (playerHealth != null)
        {
            if ((block == null || !block.CheckBlocking(transform.position)) && (gargoyleCure == null || !gargoyleCure.CheckCure()))
                playerHealth.TakeDamage(damage);
        }
        else if (aiHealth != null)
        {
            if ((block == null || !block.CheckBlocking(transform.position)) && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
                aiHealth.TakeDamage(damage);
        }
        else
        {
            return;
        }

        Destroy(gameObject);
    }
}
