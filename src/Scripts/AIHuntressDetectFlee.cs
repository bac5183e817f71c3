/*
 * Turns the huntress's attack into flight while a player stays inside this trigger, and back into
 * attack when it leaves, by passing non-trigger Player colliders to SetFleeBegin and SetFleeOver
 * on the server. Monster targets never cause a flee, since only the Player tag is forwarded.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Hunter detect flee range
public class AIHuntressDetectFlee : NetworkBehaviour
{
    private AIHuntressAttack aiHuntressAttack;

    void Start()
    {
        aiHuntressAttack = GetComponentInParent<AIHuntressAttack>();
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
            aiHuntressAttack.SetFleeBegin(other.gameObject);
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

        if (other.CompareTag("Player"))
        {
            aiHuntressAttack.SetFleeOver(other.gameObject);
        }
    }
}
