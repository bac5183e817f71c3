/*
 * Drives a networked guard that chases, attacks and expires on the server, with effects mirrored
 * to clients by RPCs. A child trigger offers targets through SetSpot, and the guard keeps the
 * nearest living one, which Update steers the NavMeshAgent toward each frame. SetAttack faces the
 * target, fires the attack animation and starts CheckLock polling, which halts the agent while the
 * target is within attackRadius. PlantGuardHit plays the attack sound and, on the server, damages
 * Player-tagged colliders in a cone, crediting kills to the owner. Expiry comes from the lifeTime
 * timer or SetExpired and runs the death RPC once, which disables physics and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class PlantGuard : NetworkBehaviour
{
	public enum WeaponType { ARCHER = 1 }
	public AudioClip plantGuardAttackSound;
	public AudioClip plantGuardDieSound;
	/// <summary>
	/// Seconds until the server calls PlantGuardLifeOut, scheduled once in PreStartClient.
	/// </summary>
	public float lifeTime = 0;
	public float destroyDelay = 0;
	public float lockCheckInterval = 0;
	/// <summary>
	/// Used both as the lock distance in CheckLock and as the OverlapSphere radius in
	/// PlantGuardHit.
	/// </summary>
	public float attackRadius = 0;
	/// <summary>
	/// Full cone width in degrees; PlantGuardHit accepts targets within half of it either side of
	/// forward, so 90 allows 45 each way.
	/// </summary>
	public float attackAngle = 0;
	public int attackDamage = 0;

	AudioSource audioSource;
	NetworkAnimator networkAnimator;
	Rigidbody rigBody;
	NavMeshAgent navMeshAgent;
	/// <summary>
	/// Objects with this name are never spotted, attacked or hit, and they receive kill credit in
	/// CheckAddKill.
	/// </summary>
	string owner;
	/// <summary>
	/// Captured at start so SetMotionAttack can switch between it and the fixed attack speed of
	/// 1.0.
	/// </summary>
	float defaultSpeed;
	/// <summary>
	/// Starts at 1; at zero or below the guard counts as dead and SetExpired ignores further calls.
	/// </summary>
	int expireCount;
	/// <summary>
	/// Records whether Stop was issued, so Stop and Resume are each sent only when the state
	/// changes.
	/// </summary>
	bool isNavMeshAgentStopped;
	bool isTargetLocked;

	/// <summary>
	/// Current chase target; the two cached effect components below let Update drop it once it
	/// dies.
	/// </summary>
	GameObject playerSpot;
	PlayerEffect playerSpotEffect;
	AIEffect aiSpotEffect;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		rigBody = GetComponent<Rigidbody> ();
		navMeshAgent = GetComponent<NavMeshAgent> ();
		defaultSpeed = navMeshAgent.speed;
		expireCount = 1;
		isNavMeshAgentStopped = false;
		isTargetLocked = false;
		// Only the server owns the lifetime, so only it schedules the expiry.
		if (isServer == true)
			Invoke ("PlantGuardLifeOut", lifeTime);
	}

	[ServerCallback]
	void Update ()
	{
		if (NetworkServer.active == false)
			return;
		// Runs before the expiry check, so speed is cut while the Attack state plays and restored
		// afterwards.
		SetMotionAttack (CheckCurrentAnimatorState ("Attack"));
		if (isTargetLocked == true)
			StopNavMeshAgent ();
		else
			ResumeNavMeshAgent ();
		// After expiry, only the speed and stop or resume handling above still runs.
		if (expireCount <= 0)
			return;
		// A dead target is dropped; otherwise the destination is refreshed every frame so a moving
		// target is followed.
		if (playerSpotEffect != null && playerSpotEffect.CheckDead () == true) {
			playerSpot = null;
		} else if (aiSpotEffect != null && aiSpotEffect.CheckDead () == true) {
			playerSpot = null;
		} else if (playerSpot != null) {
			navMeshAgent.SetDestination (playerSpot.transform.position);
		}
		// The move animation plays only while the agent is still beyond its stopping distance and
		// not halted by a lock.
		bool isMove = (navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance) && isNavMeshAgentStopped == false;
		Animating (isMove);
	}

	void OnCollisionEnter (Collision collision)
	{
		if (collision.collider.CompareTag ("Player") == true) {
			if (collision.collider.GetComponent<NavMeshAgent> () == null) {
				// High drag on the guard's own body keeps a Player-tagged object without a
				// NavMeshAgent from shoving it.
				rigBody.drag = 50.0f;
				if (IsInvoking ("ResetRestrictDrag") == false)
					Invoke ("ResetRestrictDrag", 1.0f);
			}
		}
	}

	void OnCollisionStay (Collision collisionInfo)
	{
		if (collisionInfo.collider.CompareTag ("Player") == true) {
			if (IsInvoking ("ResetRestrictDrag") == true)
				CancelInvoke ("ResetRestrictDrag");
			// Restarting the timer every contact frame keeps the high drag until one second after
			// the last frame of contact.
			Invoke ("ResetRestrictDrag", 1.0f);
		}
	}

	void OnCollisionExit (Collision collisionInfo)
	{
		if (collisionInfo.collider.CompareTag ("Player") == true) {
			rigBody.drag = 0.5f;
		}
	}

	void ResetRestrictDrag ()
	{
		rigBody.drag = 0.5f;
	}

	void OnTriggerStay (Collider other)
	{
	}

	public void SetSpot (GameObject spotGO)
	{
		if (spotGO.name == owner)
			return;
		PlayerEffect playerEffect = spotGO.GetComponent<PlayerEffect> ();
		AIEffect aiEffect = spotGO.GetComponent<AIEffect> ();
		if (playerEffect != null && playerEffect.CheckDead () == true)
			return;
		else if (aiEffect != null && aiEffect.CheckDead () == true)
			return;
		// Replace an existing target only with a strictly closer one, comparing squared distances:
		// a current target 5 units away (25) loses to a new one 3 units away (9).
		if (playerSpot != spotGO) {
			if (playerSpot == null) {
				playerSpot = spotGO;
				playerSpotEffect = playerEffect;
				aiSpotEffect = aiEffect;
			} else {
				Vector3 currentSpotDir = playerSpot.transform.position - transform.position;
				Vector3 newSpotDir = spotGO.transform.position - transform.position;
				if (newSpotDir.sqrMagnitude < currentSpotDir.sqrMagnitude) {
					playerSpot = spotGO;
					playerSpotEffect = playerEffect;
					aiSpotEffect = aiEffect;
				}
			}
		}
	}

	public void SetAttack (GameObject attackGO)
	{
		if (attackGO.name == owner)
			return;		
		if (attackGO == playerSpot) {
			// Polling starts once and stops itself in CheckLock when the target is gone or out of
			// range.
			if (IsInvoking ("CheckLock") == false)
				InvokeRepeating ("CheckLock", 0.0f, lockCheckInterval);
			// Attacking only from Idle or Move keeps repeated trigger-stay calls from re-firing
			// the attack; turning first aims the hit cone at the target.
			if (CheckCurrentAnimatorState ("Idle") == true
			    || CheckCurrentAnimatorState ("Move") == true) {
				Vector3 dir = attackGO.transform.position - transform.position;
				transform.rotation = Quaternion.LookRotation (dir);
				AnimatingAttack ();
				SetMotionAttack (true);
			}
		}
	}

	public void SetIdle (GameObject exitGO)
	{
		if (exitGO == playerSpot) {
			playerSpot = null;
		}
	}

	public void SetOwner (string name)
	{
		owner = name;
	}

	public string GetOwner ()
	{
		return owner;
	}

	/// <summary>
	/// The early return makes the death RPC and the death animation fire only once, even if the
	/// count keeps dropping.
	/// </summary>
	public void SetExpired (int count)
	{
		if (expireCount <= 0)
			return;
		expireCount -= count;
		if (expireCount <= 0) {
			RpcPlantGuardExpired ();
			AnimatingDie ();
		}
	}

	public bool GetExpired ()
	{
		return expireCount <= 0;
	}

	/// <summary>
	/// Runs on every client, the host included; it cancels the pending lifetime call so it cannot
	/// expire the guard a second time.
	/// </summary>
	[ClientRpc]
	private void RpcPlantGuardExpired ()
	{
		GetComponent<CapsuleCollider> ().enabled = false;
		GetComponent<Rigidbody> ().detectCollisions = false;
		GetComponent<Rigidbody> ().isKinematic = true;
		StopNavMeshAgent ();
		GetComponent<NavMeshAgent> ().enabled = false;
		if (IsInvoking ("DieSound") == true)
			CancelInvoke ("DieSound");
		Invoke ("DieSound", 0.1f);
		if (IsInvoking ("PlantGuardLifeOut") == true)
			CancelInvoke ("PlantGuardLifeOut");
		Destroy (gameObject, destroyDelay);
	}

	void DieSound ()
	{
		audioSource.clip = plantGuardDieSound;
		audioSource.Play ();
	}

	void PlantGuardHit ()
	{
		// Clearing the trigger keeps a leftover attack request from starting the attack again.
		networkAnimator.animator.ResetTrigger ("IsAttacking");
		if (expireCount <= 0)
			return;
		audioSource.clip = plantGuardAttackSound;
		audioSource.Play ();
		// The sound plays on every instance, but damage and kill credit are applied only on the
		// server.
		if (isServer == false)
			return;
		Collider[] colliders = Physics.OverlapSphere (transform.position, attackRadius);
		for (int i = 0; i < colliders.Length; i++) {
			if (colliders [i].gameObject != gameObject && colliders [i].gameObject.name != owner) {
				Vector3 targetDir = colliders [i].transform.position - transform.position;
				// Keeps targets within the radius and inside the forward cone, excluding the guard
				// itself and its owner.
				if (Vector3.Angle (transform.forward, targetDir) < attackAngle / 2.0f && colliders [i].CompareTag ("Player")) {
					GargoyleCure gargoyleCure = colliders [i].GetComponent<GargoyleCure> ();
					AIGargoyleCure aiGargoyleCure = colliders [i].GetComponent<AIGargoyleCure> ();
					// Targets whose cure check returns true are skipped entirely, with no damage
					// and no hit sound.
					if ((gargoyleCure != null && gargoyleCure.CheckCure () == true)
					    || (aiGargoyleCure != null && aiGargoyleCure.CheckCure () == true))
						continue;
					PlayerHealth playerHealth = colliders [i].GetComponent<PlayerHealth> ();
					AIHealth aiHealth = colliders [i].GetComponent<AIHealth> ();
					int damage = attackDamage;
					GargoyleEvolve gargoyleEvolve = colliders [i].GetComponent<GargoyleEvolve> ();
					AIGargoyleEvolve aiGargoyleEvolve = colliders [i].GetComponent<AIGargoyleEvolve> ();

					// An evolve component may replace the base damage with its own value.
					if (gargoyleEvolve != null) {
						damage = gargoyleEvolve.CheckGetEvolveDamage (true, attackDamage);
					} else if (aiGargoyleEvolve != null) {
						damage = aiGargoyleEvolve.CheckGetEvolveDamage (true, attackDamage);
					}

					if (playerHealth != null && playerHealth.TakeDamage (damage) == true) {
						CheckAddKill ();
					} else if (aiHealth != null && aiHealth.TakeDamage (damage) == true) {
						CheckAddKill ();
					}
					// Clients resolve the target by name with GameObject.Find, so the sound plays
					// only where that name matches.
					RpcPlantGuardHit (colliders [i].name);
				}
			}
		}
	}

	[ClientRpc]
	void RpcPlantGuardHit (string name)
	{
		GameObject go = GameObject.Find (name);
		if (go == null)
			return;
		PlayerHealth playerHealth = go.GetComponent<PlayerHealth> ();
		AIHealth aiHealth = go.GetComponent<AIHealth> ();
		if (playerHealth != null) {
			playerHealth.PlayHitSound ();
		} else if (aiHealth != null) {
			aiHealth.PlayHitSound ();
		}
	}

	/// <summary>
	/// Locks while the target is inside attackRadius; once it leaves range or is gone, the lock
	/// clears and polling stops until SetAttack restarts it.
	/// </summary>
	void CheckLock ()
	{
		if (playerSpot == null) {
			isTargetLocked = false;
			if (IsInvoking ("CheckLock") == true)
				CancelInvoke ("CheckLock");
			return;
		}
		if ((playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius) {
			isTargetLocked = true;
		} else {
			isTargetLocked = false;
			if (IsInvoking ("CheckLock") == true)
				CancelInvoke ("CheckLock");
		}
	}

	void CheckAddKill ()
	{
		if (!string.IsNullOrEmpty (owner)) {
			GameObject ownerGO = GameObject.Find (owner);
			if (ownerGO == null)
				return;
			PlayerScore playerScore = ownerGO.GetComponent<PlayerScore> ();
			AIScore aiScore = ownerGO.GetComponent<AIScore> ();
			if (playerScore != null) {
				playerScore.AddKill ();
			} else if (aiScore != null) {
				aiScore.AddKill ();
			}
		}
	}

	/// <summary>
	/// Broadcasting the name lets the GameObject.Find lookups by name resolve to the same object on
	/// every client.
	/// </summary>
	public void SetUniqueName (string name)
	{
		RpcSetUniqueName (name);
	}

	[ClientRpc]
	void RpcSetUniqueName (string name)
	{
		transform.name = name;
	}

	/// <summary>
	/// Exact comparisons make the switch one-way per state: a default of 3.5 drops to 1.0 during
	/// the attack and returns to 3.5 afterwards.
	/// </summary>
	void SetMotionAttack (bool isAttack)
	{
		if (isAttack == true) {
			if (navMeshAgent.speed == defaultSpeed)
				navMeshAgent.speed = 1.0f;
		} else {
			if (navMeshAgent.speed == 1.0f)
				navMeshAgent.speed = defaultSpeed;
		}
	}

	/// <summary>
	/// Checks only animator layer 0.
	/// </summary>
	bool CheckCurrentAnimatorState (string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}

	void StopNavMeshAgent ()
	{
		// Skips agents that are already stopped or disabled, or on an inactive object.
		if (isNavMeshAgentStopped == false && navMeshAgent.enabled == true && gameObject.activeSelf == true) {
			navMeshAgent.Stop ();
			isNavMeshAgentStopped = true;
		}
	}

	void ResumeNavMeshAgent ()
	{
		if (isNavMeshAgentStopped == true && navMeshAgent.enabled == true && gameObject.activeSelf == true) {
			navMeshAgent.Resume ();
			isNavMeshAgentStopped = false;
		}
	}

	void Animating (bool isMove)
	{
		networkAnimator.animator.SetBool ("IsMoving", isMove);
	}

	void AnimatingAttack ()
	{
		networkAnimator.SetTrigger ("IsAttacking");
	}

	void AnimatingDie ()
	{
		networkAnimator.SetTrigger ("IsDying");
	}

	void PlantGuardLifeOut ()
	{
		SetExpired (1);
	}
}
