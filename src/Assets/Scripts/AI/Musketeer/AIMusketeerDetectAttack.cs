/*
 * On the server, passes each non-trigger collider tagged Player or Monster that stays inside this
 * trigger to the parent's AIMusketeerAttack.SetAttack. This repeats every physics step for as long
 * as the collider stays.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMusketeerDetectAttack : NetworkBehaviour
{
    private AIMusketeerAttack aiMusketeerAttack;

    private void Start()
    {
        aiMusketeerAttack = GetComponentInParent<AIMusketeerAttack>();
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
        if (other.CompareTag("Player") || other.CompareTag("Monster"))
        {
            aiMusketeerAttack.SetAttack(other.gameObject);
        }
    }
}
