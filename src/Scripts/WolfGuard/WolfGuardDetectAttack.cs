/*
 * Passes each non-trigger Player collider staying in this child trigger to the parent WolfGuard's
 * SetAttack, on the server only.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class WolfGuardDetectAttack : NetworkBehaviour
{
    private WolfGuard wolfGuard;

    // Use this for initialization
    void Start()
    {
        wolfGuard = GetComponentInParent<WolfGuard>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }
        if (other.CompareTag("Player"))
        {
            wolfGuard.SetAttack(other.gameObject);
        }
    }
}
