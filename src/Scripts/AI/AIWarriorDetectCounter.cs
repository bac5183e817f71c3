/*
 * On the server, hands each entering projectile of the six listed spell types to the parent's
 * AIWarriorCounter.CheckCastCounter.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorDetectCounter : NetworkBehaviour {
	private AIWarriorCounter aiWarriorCounter;

	// 開始執行
	private void Start () {
		aiWarriorCounter = GetComponentInParent<AIWarriorCounter>();
	}

	// 碰撞檢測
	[ServerCallback]
	private void OnTriggerEnter (Collider other) {
		if (!NetworkServer.active) {
			return;
		}

		// Unlike the attack and charge detectors, this one accepts only trigger colliders.
		if (!other.isTrigger) {
			return;
		}

		// Any other trigger, or a trigger with none of these components, is ignored.
		if (other.GetComponent<FireBolt> () != null
			|| other.GetComponent<FireBall> () != null
			|| other.GetComponent<DarkBall> () != null
			|| other.GetComponent<FireTotemSpell> () != null
			|| other.GetComponent<WizBall> () != null
			|| other.GetComponent<DragonFire> () != null) {
			aiWarriorCounter.CheckCastCounter (other.gameObject);
		}
	}
}
