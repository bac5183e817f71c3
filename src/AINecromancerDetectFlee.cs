/*
 * Puts the necromancer robot into and out of fleeing, driven by physics callbacks on its detection
 * volume. The volume sits on a child object, and the attack component it reports to is found on a
 * parent. Entries and exits run only on the server. Other trigger volumes are ignored, so only a
 * player's solid collider counts.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AINecromancerDetectFlee : NetworkBehaviour
{
    // AI 死灵法师攻击组件（父物体上）
    AINecromancerAttack aiNecromancerAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiNecromancerAttack = GetComponentInParent<AINecromancerAttack>();
    }

    // 玩家靠近时开始逃跑
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        // A player's non-trigger collider reports every physics step while it stays inside, so the
        // attack component is told about the same player again and again.
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiNecromancerAttack.SetFleeBegin(other.gameObject);
    }

    // 玩家离开时结束逃跑
    [ServerCallback]
    void OnTriggerExit(Collider other)
    {
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiNecromancerAttack.SetFleeOver(other.gameObject);
    }
}
