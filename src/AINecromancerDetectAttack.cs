/*
 * Forwards server-side trigger contacts with players and monsters to the parent's
 * AINecromancerAttack.SetAttack, which decides whether the object is the current target.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AINecromancerDetectAttack : NetworkBehaviour
{
    AINecromancerAttack aiNecromancerAttack;

    void Start()
    {
        aiNecromancerAttack = GetComponentInParent<AINecromancerAttack>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        // Other trigger volumes are skipped so only solid bodies count as contacts.
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
            aiNecromancerAttack.SetAttack(other.gameObject);
    }
}
