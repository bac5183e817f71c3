/*
 * A trigger volume under an AI archer reports solid Player colliders to the parent AIArcherAttack
 * on the server. Each frame one stays inside, it calls SetFleeBegin; when one leaves, it calls
 * SetFleeOver.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherDetectFlee : NetworkBehaviour
{
    // AI 弓箭手攻击组件（父物体上）
    private AIArcherAttack aiArcherAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiArcherAttack = GetComponentInParent<AIArcherAttack>();
    }

    // 玩家靠近时开始逃跑
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Other trigger volumes are ignored, so only non-trigger colliders count as a body in
        // range.
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiArcherAttack.SetFleeBegin(other.gameObject);
        }
    }

    // 玩家离开时结束逃跑
    [ServerCallback]
    void OnTriggerExit(Collider other)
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
            aiArcherAttack.SetFleeOver(other.gameObject);
        }
    }
}
