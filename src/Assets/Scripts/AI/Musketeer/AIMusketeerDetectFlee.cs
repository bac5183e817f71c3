/*
 * Uses this object's sphere trigger as the flee zone for the parent's AIMusketeerAttack. At Start
 * the sphere's radius becomes the flee minimum distance. On the server, each non-trigger Player
 * collider inside the sphere calls SetFleeBegin every physics step, and leaving calls SetFleeOver.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMusketeerDetectFlee : NetworkBehaviour
{
    private AIMusketeerAttack aiMusketeerAttack;

    private void Start()
    {
        aiMusketeerAttack = GetComponentInParent<AIMusketeerAttack>();
        // A SphereCollider is required on this object; radius is the collider's local value,
        // without transform scaling.
        aiMusketeerAttack.SetFleeMinDistance(GetComponent<SphereCollider>().radius);
    }

    [ServerCallback]
    private void OnTriggerStay(Collider other)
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
            aiMusketeerAttack.SetFleeBegin(other.gameObject);
        }
    }

    [ServerCallback]
    private void OnTriggerExit(Collider other)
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
            aiMusketeerAttack.SetFleeOver(other.gameObject);
        }
    }
}
