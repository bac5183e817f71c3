/*
 * Sorts objects entering the parent warrior's sensing trigger into targets, on the server only.
 * Skill triggers, coins and crows become movement spots on AIMotion, and Monster-tagged objects
 * become attack spots. Solid Player colliders are reported to AIWarriorAttack on every physics
 * step while they stay inside.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorSpot : NetworkBehaviour {
	private AIMotion aiMotion;
	private AIWarriorAttack aiWarriorAttack;

	// 開始執行
	private void Start () {
		aiMotion = GetComponentInParent<AIMotion>();
		aiWarriorAttack = GetComponentInParent<AIWarriorAttack>();
	}

	// 碰撞檢測
	[ServerCallback]
	private void OnTriggerEnter (Collider other) {
		if (!NetworkServer.active) {
			return;
		}

		// The branches are checked in order, so an object with several of these components is
		// reported only under the first match. This handler does not filter out trigger colliders.
		if (other.GetComponent<SkillTrigger> () != null) {
			aiMotion.SetSkillSpot (other.gameObject);
		} else if (other.GetComponent<Coin> () != null) {
			aiMotion.SetGoldSpot (other.gameObject);
		} else if (other.GetComponent<Crow> () != null) {
			aiMotion.SetPetSpot (other.gameObject);
		} else if (other.CompareTag ("Monster")) {
			aiWarriorAttack.SetSpot (other.gameObject);
		}
	}

	// 碰撞檢測
	[ServerCallback]
	private void OnTriggerStay (Collider other) {
		if (!NetworkServer.active) {
			return;
		}

		// Only non-trigger Player colliders are refreshed while they remain inside.
		if (other.isTrigger) {
			return;
		}

		if (other.CompareTag ("Player")) {
			aiWarriorAttack.SetSpot (other.gameObject);
		}
	}
}
