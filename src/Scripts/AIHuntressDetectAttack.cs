/*
 * Forwards each non-trigger Player or Monster collider that stays inside this trigger to
 * AIHuntressAttack.SetAttack on the server every physics step; SetAttack itself ignores anything
 * but the current target.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Hunter detect attack range
public class AIHuntressDetectAttack : NetworkBehaviour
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

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
        {
            aiHuntressAttack.SetAttack(other.gameObject);
        }
    }
}
