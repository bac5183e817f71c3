/*
 * Passes each solid Player- or Monster-tagged body staying in this trigger to the parent
 * AIWizardAttack.SetAttack, on the server only.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWizardDetectAttack : NetworkBehaviour 
{
    AIWizardAttack aiWizardAttack;

    void Start()
    {
        aiWizardAttack = GetComponentInParent<AIWizardAttack>();
    }

    // by AI's body's firm collision trigger
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;
        // Trigger colliders such as other detectors are skipped, so only bodies count.
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
            aiWizardAttack.SetAttack(other.gameObject);
    }
}
