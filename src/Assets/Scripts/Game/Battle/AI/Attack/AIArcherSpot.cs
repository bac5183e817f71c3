/*
 * This is the detection range of an AI archer, run on the server. On entry it sorts objects by
 * component: skill triggers, coins and crows go to the parent AIMotion, and Monster-tagged objects
 * go to AIArcherAttack as targets. Players are reported as targets on every frame they stay
 * inside.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherSpot : NetworkBehaviour
{
    // AI 移动组件（父物体上）
    private AIMotion aiMotion;
    // AI 弓箭手攻击组件（父物体上）
    private AIArcherAttack aiArcherAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiArcherAttack = GetComponentInParent<AIArcherAttack>();
    }

    // 进入侦察范围：技能点、金币、宠物交给 AIMotion，怪物交给 AIArcherAttack
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The checks form an else-if chain, so an object carrying several of these components is
        // reported once, for the first match in this order.
        if (other.GetComponent<SkillTrigger>() != null)
        {
            aiMotion.SetSkillSpot(other.gameObject);
        }
        else if (other.GetComponent<Coin>() != null)
        {
            aiMotion.SetGoldSpot(other.gameObject);
        }
        else if (other.GetComponent<Crow>() != null)
        {
            aiMotion.SetPetSpot(other.gameObject);
        }
        else if (other.CompareTag("Monster"))
        {
            aiArcherAttack.SetSpot(other.gameObject);
        }
    }

    // 停留在侦察范围内的玩家成为目标
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiArcherAttack.SetSpot(other.gameObject);
        }
    }
}
