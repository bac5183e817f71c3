/*
 * On the server, passes each non-trigger collider tagged Player or Monster staying inside this
 * child trigger to the parent's SetAttack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AICultistDetectAttack : NetworkBehaviour
{
	private AICultistAttack aiCultistAttack;
	void Start()
	{
		aiCultistAttack = GetComponentInParent<AICultistAttack> ();
	}
	[ServerCallback]
	void OnTriggerStay(Collider other)
	{
		if (!NetworkServer.active)
			return;
		if (other.isTrigger)
			return;
		if (other.CompareTag ("Player") || other.CompareTag ("Monster"))
			aiCultistAttack.SetAttack (other.gameObject);
	}
}
