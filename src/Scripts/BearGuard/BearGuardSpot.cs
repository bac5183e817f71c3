/*
 * The detection range of a bear guard. Each frame a solid Player collider stays inside, the server
 * passes it to the parent BearGuard's SetSpot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BearGuardSpot : NetworkBehaviour
{
    // 父物体上的熊守卫组件
    private BearGuard bearGuard;

    // 初始化
    void Start()
    {
        bearGuard = GetComponentInParent<BearGuard>();
    }

    // 侦测范围内的玩家设为目标
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }
        if (other.CompareTag("Player"))
        {
            bearGuard.SetSpot(other.gameObject);
        }
    }
}
