/*
 * Runs the fire nova skill. SetFireNova fires the animation trigger when the controller passes a
 * timer of 0. FireNova plays the effect and sound on every client, but only the local player's
 * copy sends CmdFireNova. On the server, that command finds colliders within fireNovaRadius. It
 * damages players or AI that are not blocking and pushes them through an RPC. Other objects it
 * hits, such as projectiles, totems or summons, are set to expire.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DemonFireNova : NetworkBehaviour {
	public AudioClip demonFireNovaSound;
	public ParticleSystem fireNovaEffect;
	public float fireNovaRadius;
	public float fireNovaForce;
	public int fireNovaDamage;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;

	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}
	public void SetFireNova(float fireNovaTm) {
		// This exact comparison depends on the controller assigning 0.0f on the cast frame.
		if (fireNovaTm == 0) {
			Animating();
		}
	}
	void Animating() {
		networkAnimator.SetTrigger("IsFireNovaing");
	}
	void FireNova() {
		// Resetting both triggers keeps a queued attack from playing after the nova.
		networkAnimator.animator.ResetTrigger("IsFireNovaing");
		networkAnimator.animator.ResetTrigger("IsAttacking");
		if (fireNovaEffect.isStopped) {
			fireNovaEffect.Play();
		}
		audioSource.clip = demonFireNovaSound;
		audioSource.Play();
		// Only the owning client issues the command, so the damage is applied once.
		if (!isLocalPlayer) {
			return;
		}
		CmdFireNova();
	}
	[Command]
	void CmdFireNova() {
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, fireNovaRadius);

		for (int i = 0; i < hitColliders.Length; i++) {
			if (hitColliders[i].gameObject != gameObject) {
				GameObject hitColliderObject = hitColliders[i].gameObject;
				if (hitColliderObject == null) {
					continue;
				}
				PlayerHealth playerHealth = hitColliderObject.GetComponent<PlayerHealth>();
				AIHealth aiHealth = hitColliderObject.GetComponent<AIHealth>();
				// Gargoyle evolve components can change the damage; the player variant is checked
				// before the AI one.
				int enemyDamage = fireNovaDamage;
				GargoyleEvolve gargoyleEvolve = hitColliderObject.GetComponent<GargoyleEvolve>();
				AIGargoyleEvolve aiGargoyleEvolve = hitColliderObject.GetComponent<AIGargoyleEvolve>();
				if (gargoyleEvolve != null) {
					enemyDamage = gargoyleEvolve.CheckGetEvolveDamage(false, fireNovaDamage);
				} else if (aiGargoyleEvolve != null) {
					enemyDamage = aiGargoyleEvolve.CheckGetEvolveDamage(false, fireNovaDamage);
				}
				if (playerHealth != null) {
					// The push is sent even when the damage is then blocked.
					RpcAddExplosionForce(hitColliderObject.name);
					WarriorBlock warriorBlock = hitColliderObject.GetComponent<WarriorBlock>();
					// Damage is skipped when the target's WarriorBlock reports blocking against
					// the caster's position.
					if (warriorBlock == null || (warriorBlock != null && !warriorBlock.CheckBlocking(transform.position))) {
						// A true result from TakeDamage counts as a kill for the caster.
						if (playerHealth.TakeDamage(enemyDamage)) {
							// Kill count
							GetComponent<PlayerScore>().AddKill();
						}
					}
				} else if (aiHealth != null) {
					RpcAddExplosionForce(hitColliderObject.name);
					WarriorBlock warriorBlock = hitColliderObject.GetComponent<WarriorBlock>();
					if (warriorBlock == null || (warriorBlock != null && !warriorBlock.CheckBlocking(transform.position))) {
						if (aiHealth.TakeDamage(enemyDamage)) {
							// Kill count
							GetComponent<PlayerScore>().AddKill();
						}
					}
				} else if (hitColliderObject.GetComponent<Arrow>() != null) {
					// Objects without health stop at the first matching component in this chain.
					hitColliderObject.GetComponent<Arrow>().SetExpired();
				} else if (hitColliderObject.GetComponent<VenomousArrow>() != null) {
					hitColliderObject.GetComponent<VenomousArrow>().SetExpired();
				} else if (hitColliderObject.GetComponent<Dart>() != null) {
					hitColliderObject.GetComponent<Dart>().SetExpired();
				} else if (hitColliderObject.GetComponent<Sling>() != null) {
					hitColliderObject.GetComponent<Sling>().SetExpired();
				} else if (hitColliderObject.GetComponent<QuakeTotem>() != null) {
					hitColliderObject.GetComponent<QuakeTotem>().SetExpired();
				} else if (hitColliderObject.GetComponent<FireTotem>() != null) {
					hitColliderObject.GetComponent<FireTotem>().SetExpired();
				} else if (hitColliderObject.GetComponent<ShockTotem>() != null) {
					hitColliderObject.GetComponent<ShockTotem>().SetExpired();
				} else if (hitColliderObject.GetComponent<Bomb>() != null) {
					hitColliderObject.GetComponent<Bomb>().SetExpired();
				} else if (hitColliderObject.GetComponent<JokerDuplication>() != null) {
					hitColliderObject.GetComponent<JokerDuplication>().SetExpired();
				} else if (hitColliderObject.GetComponent<PlantGuard>() != null) {
					// Summoned guards are expired with the CHANGE value rather than without
					// arguments.
					hitColliderObject.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
				} else if (hitColliderObject.GetComponent<WolfGuard>() != null) {
					hitColliderObject.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
				} else if (hitColliderObject.GetComponent<BearGuard>() != null) {
					hitColliderObject.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
				} else if (hitColliderObject.GetComponent<IceSpike>() != null) {
					hitColliderObject.GetComponent<IceSpike>().SetExpired();
				}
			}
		}
	}
	[ClientRpc]
	void RpcAddExplosionForce(string name) {
		// Each client looks the target up by name; if it is not found, nothing happens.
		GameObject target = GameObject.Find(name);

		if (target == null) {
			return;
		}
		Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
		if (targetRigidbody != null) {
			// Objects with a NavMeshAgent get half the force. The explosion is centred on the
			// caster with the nova radius.
			targetRigidbody.AddExplosionForce(target.GetComponent<NavMeshAgent>() == null ? fireNovaForce : fireNovaForce / 2, transform.position, fireNovaRadius);
		}
	}
}
