/*
 * Lets an AI warrior counter incoming spell projectiles. CheckCastCounter checks the warrior's
 * state, then its distance and facing, then a raycast along the projectile's path, and if all pass
 * it moves the AI into Cast and fires the networked IsCountering trigger. Counter resets that
 * trigger, plays the counter sound and, on the server, returns the AI to Attack. While the Counter
 * animation plays, CheckCounter reports whether an attack from a given point lands in the counter
 * cone.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorCounter : NetworkBehaviour {
	public AudioClip warriorCounterSound; // 戰士反擊音效
	public AudioClip warriorCounterItSound; // 戰士反擊音效
	public float counterAngle; // 反擊角度
	public float counterCheckRange; // 反擊檢測距離
	public float counterMinDistance; // 反擊檢測最低距離
	public float counterInterval; // 反擊施放間隔

	private AudioSource audioSource; // 音效播放元件
	private NetworkAnimator networkAnimator; // 同步物件動畫元件
	private AIMotion aiMotion; // AI移動控制元件
	private AIEffect aiEffect; // AI效果控制元件
	private AISkill aiSkill; // AI技能控制元件
	private float skillTimer; // 技能計時

	// 在Client更新前呼叫
	public override void PreStartClient () {
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		aiMotion = GetComponent<AIMotion> ();
		aiEffect = GetComponent<AIEffect> ();
		aiSkill = GetComponent<AISkill> ();
		// Starting the timer at the full interval lets the first counter fire without waiting out
		// a cooldown; Update adds elapsed time only on the server.
		skillTimer = counterInterval;
	}

	// 更新Server
	[ServerCallback]
	private void Update () {
		if (!NetworkServer.active) {
			return;
		}

		skillTimer += Time.deltaTime;
	}

	// 檢查施放反擊
	public void CheckCastCounter (GameObject counterGO) {
		// Any one of these blocks the cast: dead, active skill slot not two, behavior other than
		// Attack, cooldown not elapsed, trembling, stunned, or already in the Counter state.
		if (aiEffect.CheckDead () || aiSkill.GetSkillSlot () != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior () != AIBehavior.Attack || skillTimer < counterInterval || aiEffect.CheckTremble () || aiEffect.CheckStun () || CheckCurrentAnimatorState ("Counter")) {
			return;
		}

		Vector3 direction = counterGO.transform.position - transform.position; // 施放者與怪物的向量
		// Flattened so a height difference changes neither the distance test nor the angle test.
		direction.y = 0.0f;

		// Comparing squared lengths avoids a square root, and projectiles nearer than
		// counterMinDistance are ignored. With counterAngle 90, the projectile must lie within 45°
		// of forward.
		if (direction.sqrMagnitude >= counterMinDistance * counterMinDistance && Vector3.Angle (transform.forward, direction) < counterAngle / 2.0f) { // 如果在檢測距離外且在反擊角度內
			Ray ray = new Ray ();
			ray.origin = counterGO.transform.position;
			ray.direction = counterGO.transform.forward;
			RaycastHit hit;

			// The ray starts at the projectile and follows its own heading, so the counter starts
			// only if the first collider it meets within counterCheckRange belongs to this
			// warrior.
			if (Physics.Raycast (ray, out hit, counterCheckRange) && hit.collider.gameObject == gameObject) { // 如果射線內有物件
				skillTimer = 0.0f;
				aiMotion.StopNavMeshAgent ();
				aiMotion.SetAIBehavior (AIBehavior.Cast);
				networkAnimator.SetTrigger ("IsCountering");
			}
		}
	}

	// 反擊
	private void Counter () {
		networkAnimator.animator.ResetTrigger ("IsCountering"); // 收回反擊事件
		audioSource.clip = warriorCounterSound; // 更換音效
		audioSource.Play(); // 播放音效

		if (!isServer) {
			return;
		}

		// Only the server moves the AI from Cast back to Attack; other instances only reset the
		// trigger and play the sound.
		aiMotion.SetAIBehavior (AIBehavior.Attack);
	}

	// 檢查是否反擊普攻
	public bool CheckCounter (Vector3 attackPoint) {
		// Returns true only while layer 0 is in the Counter state and the attack point lies within
		// half of counterAngle of forward on the horizontal plane.
		if (CheckCurrentAnimatorState ("Counter")) {
			Vector3 direction = attackPoint - transform.position; // 施放者與玩家的向量
			direction.y = 0.0f;

			if (Vector3.Angle (transform.forward, direction) < counterAngle / 2.0f) { // 在反擊角度內
				RpcPlayCounterItSound ();
				return true;
			}
		}

		return false;
	}

	// 檢查動畫狀態
	private bool CheckCurrentAnimatorState (string name) {
		return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}

	// 在Client播放CounterIt聲
	[ClientRpc]
	private void RpcPlayCounterItSound () {
		audioSource.clip = warriorCounterItSound; // 更換音效
		audioSource.Play(); // 播放音效
	}
}
