/*
 * Routes colliders entering this trigger, on the server only, by type: skill triggers, coins and
 * crows go to the parent AIMotion, monsters go to the parent AIAlchemistAttack, and non-trigger
 * Player colliders staying inside are reported to it every physics step.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistSpot : NetworkBehaviour {
	private AIMotion aiMotion;

	private AIAlchemistAttack aiAlchemistAttack;

	void Start() {
		aiMotion = GetComponentInParent<AIMotion>();

		aiAlchemistAttack = GetComponentInParent<AIAlchemistAttack>();
	}

	[ServerCallback]
	void OnTriggerEnter(Collider other) {
		// The checks run in order, so an object matching several is reported once, by the first
		// match.
		if(other.GetComponent<SkillTrigger>() != null)
			aiMotion.SetSkillSpot(other.gameObject);

		else if(other.GetComponent<Coin>() != null)
			aiMotion.SetGoldSpot(other.gameObject);

		else if(other.GetComponent<Crow>() != null)
			aiMotion.SetPetSpot(other.gameObject);

		else if(other.CompareTag("Monster"))
			aiAlchemistAttack.SetSpot(other.gameObject);
	}

	[ServerCallback]
	void OnTriggerStay(Collider other) {
		if(other.isTrigger)
			return;

		if(other.CompareTag("Player"))
			aiAlchemistAttack.SetSpot(other.gameObject);
	}
}
