/*
 * Drives the cure animation state and answers attackers about it. SetCure feeds the idle time into
 * the Animator and switches IsCuring based on health and the current state. On the server,
 * CheckCure tells GargoyleAttack whether a hit is absorbed and plays the cure sound on clients.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GargoyleCure : NetworkBehaviour {

	public AudioClip cureHitSound;

	private NetworkAnimator networkAnimator;
	private AudioSource audioSource;
	private PlayerHealth playerHealth;
	private PlayerEffect playerEffect;
	private int lastCureBeginHealth;

	public override void PreStartClient() {
		networkAnimator = GetComponent<NetworkAnimator> ();
		audioSource = GetComponent<AudioSource> ();
		playerHealth = GetComponent<PlayerHealth> ();
		playerEffect = GetComponent<PlayerEffect> ();
		lastCureBeginHealth = 0;
	}

	public void SetCure(float idleTime) {
		Animating (idleTime);
	}

	void Animating(float idleTime) {
		networkAnimator.animator.SetFloat ("IdleTime", idleTime);
		// IsCuring is switched off at full health while in Cure, and switched on when damaged
		// while Idle. Other combinations leave it unchanged.
		if (playerHealth.CheckHealthFull () && CheckCurrentAnimatorState ("Cure")) {
			networkAnimator.animator.SetBool ("IsCuring", false);
		} else if (!playerHealth.CheckHealthFull () && CheckCurrentAnimatorState ("Idle")) {
			networkAnimator.animator.SetBool ("IsCuring", true);
		}
	}

	public bool CheckCure() {
		// A return of true sends an RPC, so calling this has a side effect.
		if (CheckCurrentAnimatorState ("Cure") && !playerEffect.CheckStun ()) {
			RpcPlayCureHitSound ();
			return true;
		}
		return false;
	}

	bool CheckCurrentAnimatorState(string name) {
		return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}

	[ClientRpc]
	void RpcPlayCureHitSound() {
		audioSource.clip = cureHitSound;
		audioSource.Play ();
	}

	public void LoseCureServer() {
		RpcLoseCureServer ();
	}

	[ClientRpc]
	void RpcLoseCureServer() {
		// Only the owning client's instance clears the flag.
		if (isLocalPlayer) {
			networkAnimator.animator.SetBool ("IsCuring", false);
		}
	}

	/// <summary>
	/// Returns true only when health is below full and equals the value recorded on the previous
	/// call. For example, after 80 is recorded, a call at 80 returns true; a drop to 70 returns
	/// false once, then true on the next call.
	/// </summary>
	public bool CheckCureBegin() {
		if (playerHealth.CheckHealthFull ()) {
			lastCureBeginHealth = 0;
			return false;
		}
		if (lastCureBeginHealth != playerHealth.GetHealth ()) {
			lastCureBeginHealth = playerHealth.GetHealth ();
			return false;
		}
		return true;
	}

	public bool CheckManualCureBegin() {
		return !playerHealth.CheckHealthFull ();
	}
}
