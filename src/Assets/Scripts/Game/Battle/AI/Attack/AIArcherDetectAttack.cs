/*
 * On the server, each physics step in which a non-trigger collider tagged Player or Monster stays
 * inside this trigger hands that object to the parent's AIArcherAttack, found in Start.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherDetectAttack : NetworkBehaviour
{
    // AI 弓箭手攻击组件（父物体上）
    private AIArcherAttack aiArcherAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiArcherAttack = GetComponentInParent<AIArcherAttack>();
    }

    // 停留在攻击范围内的玩家或怪物交给 AIArcherAttack 判断是否射击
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
            aiArcherAttack.SetAttack(other.gameObject);
        }
    }
}
