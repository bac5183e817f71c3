/*
 * The attack range of a bear guard. Each frame a solid Player collider stays inside, the server
 * passes it to the parent BearGuard's SetAttack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BearGuardDetectAttack : NetworkBehaviour
{
    // 父物体上的熊守卫组件
    private BearGuard bearGuard;

    // 初始化
    void Start()
    {
        bearGuard = GetComponentInParent<BearGuard>();
    }

    // 攻击范围内的玩家进行攻击
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }
        if (other.CompareTag("Player"))
        {
            bearGuard.SetAttack(other.gameObject);
        }
    }
}
