/*
 * Tells the parent AIJokerAttack when a non-trigger player collider stays in or leaves the flee
 * range, on the server only. Staying calls SetFleeBegin on every physics step, and leaving calls
 * SetFleeOver; monsters never cause fleeing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIJokerDetectFlee : NetworkBehaviour
{
    /*
    도주 감지 범위

    AIJokerDetectFlee.cs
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

        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiJokerAttack.SetFleeBegin(other.gameObject);
        }
    }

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

        // SetFleeOver ignores players other than the current target.
        if (other.CompareTag("Player"))
        {
            aiJokerAttack.SetFleeOver(other.gameObject);
        }
    }

    void UNetVersion() { }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
    public override void OnDeserialize(NetworkReader reader, bool initialState) { }
}
