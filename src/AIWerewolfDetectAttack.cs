/*
 * Forwards each non-trigger Player or Monster collider staying in this child trigger to the
 * parent's SetAttack, on the server only, every physics step.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWerewolfDetectAttack : NetworkBehaviour 
{
	AIWerewolfAttack aiWerewolfAttack;

	void Start() 
	{
		aiWerewolfAttack = GetComponentInParent<AIWerewolfAttack>();
	}
	
	[ServerCallback]
	void OnTriggerStay(Collider other) 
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
			aiWerewolfAttack.SetAttack(other.gameObject);
		}
	}
}
