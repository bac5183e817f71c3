/*
 * Passes any non-trigger Player or Monster collider inside this trigger to the parent's
 * AIAssassinAttack as an attack target, on the server only.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAssassinDetectAttack : NetworkBehaviour
{    
    private AIAssassinAttack aiAssassinAttack;
    
    void Start()
    {
        aiAssassinAttack = GetComponentInParent<AIAssassinAttack>();        
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Skips other trigger volumes so only solid bodies count.
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
        {
            aiAssassinAttack.SetAttack(other.gameObject);
        }
    }    
}
