/*
 * Makes this sphere trigger the wizard's flee zone. Its radius becomes the flee minimum distance.
 * A solid Player body inside it starts fleeing, and one leaving it lets Attack resume.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWizardDetectFlee : NetworkBehaviour 
{
    AIWizardAttack aiWizardAttack;

    void Start()
    {
        aiWizardAttack = GetComponentInParent<AIWizardAttack>();
        // Start needs a SphereCollider on this object and an AIWizardAttack on it or a parent.
        aiWizardAttack.SetFleeMinDistance(GetComponent<SphereCollider>().radius);
    }

    // by AI's detector
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiWizardAttack.SetFleeBegin(other.gameObject);
    }

    [ServerCallback]
    void OnTriggerExit(Collider other)
    {
        if (!NetworkServer.active)
            return;
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiWizardAttack.SetFleeOver(other.gameObject);
    }
}
