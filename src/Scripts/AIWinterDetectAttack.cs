/*
 * Forwards each non-trigger Player or Monster collider staying inside this trigger to the parent
 * AIWinterAttack's SetAttack, on the server only.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWinterDetectAttack : NetworkBehaviour
{
	private AIWinterAttack aiWinterAttack;

	private void Start()
	{
		aiWinterAttack = GetComponentInParent<AIWinterAttack>();
	}

	[ServerCallback]
	private void OnTriggerStay(Collider other)
	{
		if (!NetworkServer.active)
			return;

		if (other.isTrigger)
			return;

		if (other.CompareTag("Player") || other.CompareTag("Monster"))
			aiWinterAttack.SetAttack(other.gameObject);
	}
}
