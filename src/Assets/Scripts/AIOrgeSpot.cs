/*
 * Sorts what an ogre robot's sight sphere meets between the parent's AIMotion and AIOrgeAttack, on
 * the server. On entry, the first matching kind wins: skill triggers, coins and crows become spots
 * for AIMotion, and objects tagged Monster go to SetSpot. While colliders stay, each physics step
 * passes non-trigger Player bodies to SetSpot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIOrgeSpot : NetworkBehaviour
{
    // AI 移动组件（父物体上）
    private AIMotion aiMotion;
    // AI 食人魔攻击组件（父物体上）
    private AIOrgeAttack aiOrgeAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiOrgeAttack = GetComponentInParent<AIOrgeAttack>();
    }

    // 进入侦察范围：技能点、金币、宠物交给 AIMotion，怪物交给 AIOrgeAttack
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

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
            aiOrgeAttack.SetSpot(other.gameObject);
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

        // Trigger colliders are skipped so only bodies count.
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiOrgeAttack.SetSpot(other.gameObject);
        }
    }
}
