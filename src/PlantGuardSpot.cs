/*
 * Server-side relay from a child trigger to the parent PlantGuard: non-trigger Player-tagged
 * colliders inside it are offered as chase targets through SetSpot, and one that leaves is cleared
 * through SetIdle.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlantGuardSpot : NetworkBehaviour
{
	PlantGuard plantGuard;

	// Use this for initialization
	void Start ()
	{
		plantGuard = GetComponentInParent<PlantGuard> ();
	}

	[ServerCallback]
	void OnTriggerStay (Collider other)
	{
		if (NetworkServer.active == false)
			return;
		if (other.isTrigger == true)
			return;
		if (other.CompareTag ("Player") == true) {
			plantGuard.SetSpot (other.gameObject);
		}
	}

	[ServerCallback]
	void OnTriggerExit (Collider other)
	{
		if (NetworkServer.active == false)
			return;
		if (other.isTrigger == true)
			return;
		if (other.CompareTag ("Player") == true) {
			plantGuard.SetIdle (other.gameObject);
		}
	}
}
