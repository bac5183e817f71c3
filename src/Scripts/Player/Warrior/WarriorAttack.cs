/*
 * Handles the warrior player's melee swing. SetAttack fires the networked attack animation, and
 * Hit plays the swing sound on every instance. On the owning client, Hit finds targets in a sphere
 * and a forward cone and sends commands naming them. The server checks each named target again
 * against its own position and facing with CheckTargetInAttackRange. It then expires a summon or
 * applies damage and credits kills, and a ClientRpc plays the victim's hit sound.
 * CheckTargetAttack and GetAttackRadius let other code ask whether a swing would land.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WarriorAttack : NetworkBehaviour {
	public AudioClip warriorAttackSound; // 戰士攻擊音效
	public int attackDamage; // 攻擊傷害
	public float attackRadius; // 攻擊範圍
	public float attackAngle; // 攻擊角度

	private AudioSource audioSource; // 音效播放元件
	private NetworkAnimator networkAnimator; // 同步物件動畫元件
	private PlayerEffect playerEffect; // 玩家效果控制元件

	// 在Client更新前呼叫
	public override void PreStartClient () {
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		playerEffect = GetComponent<PlayerEffect> ();
	}

	// 設定攻擊
	public void SetAttack (bool isAttacking) {
		// A false value does nothing; it does not cancel a trigger already set.
		if (isAttacking) {
			Animating ();
		}
	}

	// 攻擊動畫
	private void Animating () {
		networkAnimator.SetTrigger ("IsAttacking");
	}

	// 命中
	private void Hit () {
		networkAnimator.animator.ResetTrigger ("IsAttacking"); // 收回攻擊事件

		// A dead warrior's swing neither plays a sound nor hits.
		if (playerEffect.CheckDead ()) {
			return;
		}

		audioSource.clip = warriorAttackSound; // 更換音效
		audioSource.Play (); // 播放音效

		// Only the owning client looks for targets, so each swing sends one set of commands
		// instead of one per client.
		if (!isLocalPlayer) {
			return;
		}

		Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);

		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject != gameObject) { // 且扔碰撞不為施放者
				// The vector keeps its vertical part, so height differences widen the angle. With
				// attackAngle 120, a target level with the warrior must lie within 60° of forward.
				Vector3 direction = colliders [i].transform.position - transform.position; // 施放者與碰撞者的向量

				if (Vector3.Angle (transform.forward, direction) < attackAngle / 2.0f) { // 在攻擊角度內
					if (colliders [i].CompareTag ("Player")) {
						// Targets are sent by GameObject name, so the server resolves them by
						// name; one command goes out per matching collider.
						CmdHit (colliders [i].name); // 命中玩家
					} else if (colliders [i].CompareTag ("Monster")) {
						CmdCheckSummons (colliders [i].name); // 檢查召喚物
					}
				}
			}
		}
	}

	// 檢查召喚物
	[Command]
	private void CmdCheckSummons (string name) {
		// The server repeats the range and cone test with its own copy of this warrior's transform
		// before acting on the named object.
		if (!CheckTargetInAttackRange (name, "Monster")) {
			return;
		}

		GameObject target = GameObject.Find (name);

		if (target == null) {
			return;
		}

		// Only the first matching summon type is expired; guard summons are passed the CHANGE
		// reason code.
		if (target.GetComponent<QuakeTotem> () != null) {
			target.GetComponent<QuakeTotem> ().SetExpired ();
		} else if (target.GetComponent<FireTotem> () != null) {
			target.GetComponent<FireTotem> ().SetExpired ();
		} else if (target.GetComponent<ShockTotem> () != null) {
			target.GetComponent<ShockTotem> ().SetExpired ();
		} else if (target.GetComponent<JokerDuplication> () != null) {
			target.GetComponent<JokerDuplication> ().SetExpired ();
		} else if (target.GetComponent<PlantGuard> () != null) {
			target.GetComponent<PlantGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		} else if (target.GetComponent<WolfGuard> () != null) {
			target.GetComponent<WolfGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		} else if (target.GetComponent<BearGuard> () != null) {
			target.GetComponent<BearGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		}
	}

	// 命中
	[Command]
	private void CmdHit (string name) {
		if (!CheckTargetInAttackRange (name, "Player")) {
			return;
		}

		GameObject target = GameObject.Find (name);

		if (target == null) {
			return;
		}

		GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure> ();
		AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure> ();

		// 如果治療者已被治療
		if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure())) {
			return;
		}

		// Starts from the base damage; an evolved gargoyle target returns its own adjusted value.
		int hitDamage = attackDamage;
		GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve> ();
		AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve> ();

		// 取得進化石像攻擊傷害
		if (gargoyleEvolve != null) {
			hitDamage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		} else if (aiGargoyleEvolve != null) {
			hitDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		}

		PlayerHealth playerHealth = target.GetComponent<PlayerHealth> ();
		AIHealth aiHealth = target.GetComponent<AIHealth> ();

		// 如果死亡增加殺敵數
		if (playerHealth != null && playerHealth.TakeDamage (hitDamage)) {
			GetComponent<PlayerScore> ().AddKill ();
		} else if (aiHealth != null && aiHealth.TakeDamage (hitDamage)) {
			GetComponent<PlayerScore> ().AddKill ();
		}

		// Sent whether or not the hit killed the target.
		RpcHit (name); // 發送命中訊息
	}

	// 在所有Client上執行
	[ClientRpc]
	private void RpcHit (string name) {
		// Each client resolves the target by name on its own.
		GameObject target = GameObject.Find (name);

		if (target == null) {
			return;
		}

		PlayerHealth playerHealth = target.GetComponent<PlayerHealth> ();
		AIHealth aiHealth = target.GetComponent<AIHealth> ();

		if (playerHealth != null) {
			playerHealth.PlayHitSound ();
		} else if (aiHealth != null) {
			aiHealth.PlayHitSound ();
		}
	}

	// 檢查指定目標是否在攻擊範圍與角度內
	private bool CheckTargetInAttackRange (string name, string tag) {
		// Succeeds only if a collider has exactly this name and tag, is not the caster, and lies
		// in the cone. It uses the same unflattened angle as Hit.
		Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);

		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject != gameObject && colliders [i].name == name && colliders [i].CompareTag (tag)) {
				Vector3 direction = colliders [i].transform.position - transform.position; // 施放者與碰撞者的向量

				if (Vector3.Angle (transform.forward, direction) < attackAngle / 2.0f) { // 在攻擊角度內
					return true;
				}
			}
		}

		return false;
	}

	// 取得攻擊範圍
	public float GetAttackRadius () {
		return attackRadius;
	}

	// 檢查攻擊目標
	public bool CheckTargetAttack () {
		// Unlike Hit, this only reports whether any Player or Monster collider is in the cone; it
		// sends nothing and changes nothing.
		Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);

		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject != gameObject) { // 且扔碰撞不為施放者
				Vector3 direction = colliders [i].transform.position - transform.position; // 施放者與碰撞者的向量

				if (Vector3.Angle (transform.forward, direction) < attackAngle / 2.0f) { // 在攻擊角度內
					if (colliders [i].CompareTag ("Player") || colliders [i].CompareTag ("Monster")) {
						return true;
					}
				}
			}
		}

		return false;
	}
}
