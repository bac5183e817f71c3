/*
 * The attack range of an AI alchemist. On the server, each frame a non-trigger Player or Monster
 * collider stays inside, it is passed to the parent AIAlchemistAttack's SetAttack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistDetectAttack : NetworkBehaviour
{
    // AI 炼金术士攻击组件（父物体上）
    private AIAlchemistAttack aiAlchemistAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiAlchemistAttack = GetComponentInParent<AIAlchemistAttack>();
    }

    // 停留在攻击范围内的玩家或怪物交给 AIAlchemistAttack 判断是否攻击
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

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
        {
            aiAlchemistAttack.SetAttack(other.gameObject);
        }
    }
}
