/*
 * Forwards every non-trigger Player or Monster collider that stays inside this child trigger to
 * the parent's AIWarriorAttack.SetAttack, once per physics step, on the server only.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorDetectAttack : NetworkBehaviour {
	private AIWarriorAttack aiWarriorAttack;

	// 開始執行
	private void Start () {
		aiWarriorAttack = GetComponentInParent<AIWarriorAttack>();
	}

	// 碰撞檢測
	[ServerCallback]
	private void OnTriggerStay (Collider other) {
		if (!NetworkServer.active) {
			return;
		}

		// Skipping other triggers means only solid bodies count as attack targets.
		if (other.isTrigger) {
			return;
		}

		if (other.CompareTag ("Player") || other.CompareTag ("Monster")) {
			aiWarriorAttack.SetAttack (other.gameObject);
		}
	}
}
