/*
 * Performs a networked melee cone attack for this character. SetAttack fires an animation trigger.
 * GargoyleHit clears that trigger and plays the swing sound on every instance. On the local player
 * only, it scans for tagged colliders inside the cone and sends each one's name to the server. The
 * server finds each target by name, checks the cone again, then either expires a summon or applies
 * damage. Damage follows the cure and evolve checks, and RpcGargoyleHit then plays the hit sound.
 * Every method uses components cached in PreStartClient.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GargoyleAttack : NetworkBehaviour {

	public AudioClip gargoyleAttackSound;
	public int attackDamage;
	public float attackRadius;
	/// <summary>
	/// This is the full cone width in degrees, and every test compares against half of it. For
	/// example, 90 accepts targets up to 45 degrees off forward.
	/// </summary>
	public float attackAngle;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private PlayerEffect playerEffect;

	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		playerEffect = GetComponent<PlayerEffect> ();
	}

	void Animating() {
		networkAnimator.SetTrigger ("IsAttacking");
	}

	void GargoyleHit() {
		// Clears the trigger so a trigger that was set but never consumed cannot start a second
		// swing.
		networkAnimator.animator.ResetTrigger ("IsAttacking");
		if (playerEffect.CheckDead ()) {
			return;
		}
		audioSource.clip = gargoyleAttackSound;
		audioSource.Play ();
		// The sound plays on every instance, but only the owning client looks for targets, so each
		// hit is reported to the server once.
		if (!isLocalPlayer) {
			return;
		}
		Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);
		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject != gameObject) {
				Vector3 directionToTarget = colliders [i].transform.position - transform.position;
				// The direction keeps its vertical component, so height differences also widen the
				// angle.
				if (Vector3.Angle (transform.forward, directionToTarget) < attackAngle / 2) {
					if (colliders [i].CompareTag ("Player")) {
						// Only the object name crosses the network, so lookups depend on names
						// being unique in the scene.
						CmdGargoyleHit (colliders [i].name);
					} else if (colliders [i].CompareTag ("Monster")) {
						CmdCheckSummons (colliders [i].name);
					}
				}
			}
		}
	}

	[Command]
	void CmdCheckSummons(string name) {
		// The server repeats the range and cone test with its own positions, so a reported name
		// outside the cone does nothing.
		GameObject guard = GameObject.Find (name);
		if (guard == null || !CheckTargetInArc (guard)) {
			return;
		}
		// Only the first matching component in this order is expired. The guard types also receive
		// the CHANGE reason.
		if (guard.GetComponent<QuakeTotem> () != null) {
			guard.GetComponent<QuakeTotem> ().SetExpired ();
		} else if (guard.GetComponent<FireTotem> () != null) {
			guard.GetComponent<FireTotem> ().SetExpired ();
		} else if (guard.GetComponent<ShockTotem> () != null) {
			guard.GetComponent<ShockTotem> ().SetExpired ();
		} else if (guard.GetComponent<JokerDuplication> () != null) {
			guard.GetComponent<JokerDuplication> ().SetExpired ();
		} else if (guard.GetComponent<PlantGuard> () != null) {
			guard.GetComponent<PlantGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		} else if (guard.GetComponent<WolfGuard> () != null) {
			guard.GetComponent<WolfGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		} else if (guard.GetComponent<BearGuard> () != null) {
			guard.GetComponent<BearGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		}
	}

	public void SetAttack(bool isAttacking) {
		if (isAttacking) {
			Animating ();
		}
	}

	[Command]
	void CmdGargoyleHit(string name) {
		GameObject target = GameObject.Find (name);
		if (target == null || !CheckTargetInArc (target)) {
			return;
		}
		GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure> ();
		AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure> ();
		// Because && binds tighter than ||, either kind of cure component can block the hit. A
		// blocked hit deals no damage and sends no hit RPC, but CheckCure itself plays the cure
		// sound.
		if (gargoyleCure != null && gargoyleCure.CheckCure () || aiGargoyleCure != null && aiGargoyleCure.CheckCure ()) {
			return;
		}
		int damage = attackDamage;
		GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve> ();
		AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve> ();
		// A player evolve component takes precedence over an AI one when both are present.
		if (gargoyleEvolve != null) {
			damage = gargoyleEvolve.CheckGetEvolveDamage (true, attackDamage);
		} else if (aiGargoyleEvolve != null) {
			damage = aiGargoyleEvolve.CheckGetEvolveDamage (true, attackDamage);
		}
		PlayerHealth playerHealth = target.GetComponent<PlayerHealth> ();
		AIHealth aiHealth = target.GetComponent<AIHealth> ();
		// A true result from TakeDamage credits a kill to this attacker's PlayerScore.
		if (playerHealth != null && playerHealth.TakeDamage (damage)) {
			GetComponent<PlayerScore> ().AddKill ();
		} else if (aiHealth != null && aiHealth.TakeDamage (damage)) {
			GetComponent<PlayerScore> ().AddKill ();
		}
		// The hit sound RPC is sent even when the target has neither health component.
		RpcGargoyleHit (name);
	}

	[ClientRpc]
	void RpcGargoyleHit(string name) {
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

	/// <summary>
	/// Returns true only when the target is not this object, owns a collider inside the radius, and
	/// its transform lies within the half angle.
	/// </summary>
	bool CheckTargetInArc(GameObject target) {
		if (target == gameObject) {
			return false;
		}
		Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);
		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject == target) {
				Vector3 directionToTarget = colliders [i].transform.position - transform.position;
				if (Vector3.Angle (transform.forward, directionToTarget) < attackAngle / 2) {
					return true;
				}
			}
		}
		return false;
	}

	public float GetAttackRadius() {
		return attackRadius;
	}

	/// <summary>
	/// Runs the same tests as GargoyleHit but sends no commands. It returns on the first Player or
	/// Monster in the cone.
	/// </summary>
	public bool CheckTargetAttack() {
		Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);
		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject != gameObject) {
				Vector3 directionToTarget = colliders [i].transform.position - transform.position;
				if (Vector3.Angle (transform.forward, directionToTarget) < attackAngle / 2) {
					if (colliders [i].CompareTag ("Player") || colliders [i].CompareTag ("Monster")) {
						return true;
					}
				}
			}
		}
		return false;
	}
}
