/*
 * Passes every non-trigger player or monster collider that stays in attack range to the parent's
 * SetAttack, on the server only; trigger colliders such as spawn areas are skipped. SetAttack
 * decides whether it is the current target.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIJokerDetectAttack : NetworkBehaviour
{
    /*
    공격 감지 범위

    AIJokerDetectAttack.cs
    */

    AIJokerAttack aiJokerAttack;

    void Start()
    {
        aiJokerAttack = GetComponentInParent<AIJokerAttack>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (other.isTrigger) // 리젠 영역 트리거 무시
        {
            return;
        }

        // Both tags lead to the same call.
        if (other.CompareTag("Player")) // 플레이어나 몬스터를 찾으면
        {
            aiJokerAttack.SetAttack(other.gameObject);
        }
        else if (other.CompareTag("Monster"))
        {
            aiJokerAttack.SetAttack(other.gameObject);
        }
    }

    void UNetVersion() { }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
    public override void OnDeserialize(NetworkReader reader, bool initialState) { }
}
