/*
 * On the server, each physics step in which a non-trigger collider tagged Player or Monster stays
 * inside this trigger passes that object to the parent's AIOrgeAttack, found in Start.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIOrgeDetectRangeAttack : NetworkBehaviour
{
    // AI 食人魔攻击组件（父物体上）
    private AIOrgeAttack aiOrgeAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiOrgeAttack = GetComponentInParent<AIOrgeAttack>();
    }

    // 停留在投石范围内的玩家或怪物交给 AIOrgeAttack 判断是否投石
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
            aiOrgeAttack.SetRangeAttack(other.gameObject);
        }
    }
}
