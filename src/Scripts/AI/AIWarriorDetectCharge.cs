/*
 * On the server, passes the first contact of any non-trigger collider with this child trigger to
 * the parent's AIWarriorCharge.ChargeCollide.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorDetectCharge : NetworkBehaviour {
	private AIWarriorCharge aiWarriorCharge;

	// 開始執行
	private void Start () {
		aiWarriorCharge = GetComponentInParent<AIWarriorCharge>();
	}

	// 碰撞檢測
	[ServerCallback]
	private void OnTriggerEnter (Collider other) {
		if (!NetworkServer.active) {
			return;
		}

		// Other trigger volumes are ignored, so only solid bodies end a charge.
		if (other.isTrigger) {
			return;
		}

		aiWarriorCharge.ChargeCollide (other.gameObject);
	}
}
