using UnityEngine;
using UnityEngine.Networking;

public class AIDemonDetectAttack : NetworkBehaviour
{
    private AIDemonAttack aiDemonAttack;

    private void Start()
    {
        aiDemonAttack = GetComponentInParent<AIDemonAttack>();
    }

    [ServerCallback]
    private void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;

        if (other.isTrigger == true) // This object can not attack to fireNovaeffect because fireNovaeffect is a trigger.
            return;

        // Fires on every physics step while the collider stays inside, so SetAttack is called
        // repeatedly with the same target.
        if (other.CompareTag("Player") || other.CompareTag("Monster"))
            aiDemonAttack.SetAttack(other.gameObject);
    }
}
