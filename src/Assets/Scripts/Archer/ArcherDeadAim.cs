/*
 * Handles the archer's dead-aim skill, a hitscan shot instead of a spawned projectile. SetDeadAim
 * fires the animator trigger when its timer argument is zero. DeadAim plays the sound and particle
 * effect on every instance, and only the local player's copy asks the server to resolve the hit.
 * The server casts one ray from the effect's transform. It then either damages a health component
 * and credits the kill, or expires the first summon or projectile type it matches.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ArcherDeadAim : NetworkBehaviour
{
	public AudioClip archerDeadAimSound;
	public ParticleSystem deadAimEffect;
	public float deadAimRange;
	public int deadAimDamage;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;

	/// <summary>
	/// Caches components before the client starts, so DeadAim and Animating can use them without
	/// lookups.
	/// </summary>
	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}

	private void Animating()
	{		
		networkAnimator.SetTrigger("IsDeadAiming");
	}

	/// <summary>
	/// Only an exact zero starts the animation, so any positive remaining time does nothing.
	/// </summary>
	public void SetDeadAim(float deadAimTm)
	{
		if(deadAimTm == 0)
			Animating();
	}

	private void DeadAim()
	{
		// Clears the trigger so a trigger set earlier does not replay the animation once this shot
		// has run.
		networkAnimator.animator.ResetTrigger("IsDeadAiming");

		audioSource.clip = archerDeadAimSound;
		audioSource.Play();

		if(deadAimEffect.isStopped)
			deadAimEffect.Play();

		if(!isLocalPlayer)
			return;

		// Remote copies stop before this call, so each dead-aim shot sends one command, from the
		// owning client.
		CmdDeadAim();
	}

	/// <summary>
	/// Runs on the server. The ray starts at the effect's position and goes along its forward axis,
	/// up to deadAimRange units.
	/// </summary>
	[Command]
	private void CmdDeadAim()
	{
		RaycastHit hit;
		Ray ray = new Ray(deadAimEffect.transform.position, deadAimEffect.transform.forward);
		
		if(Physics.Raycast(ray, out hit, deadAimRange))
		{
			GameObject hitObject = hit.collider.gameObject;

			if(hitObject == null)
				return;

			int damage = deadAimDamage;			

			GargoyleEvolve gargoyleEvolve = hitObject.GetComponent<GargoyleEvolve>();
			AIGargoyleEvolve aiGargoyleEvolve = hitObject.GetComponent<AIGargoyleEvolve>();
			
			// Passes false, where Arrow passes true, so a gargoyle can scale hitscan damage apart
			// from arrow damage.
			if(gargoyleEvolve != null)
			{
				damage = gargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);
			}				
			else if(aiGargoyleEvolve != null)
			{
				damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);
			}				

			PlayerHealth playerHealth = hitObject.GetComponent<PlayerHealth>();
			AIHealth aiHealth = hitObject.GetComponent<AIHealth>();

			// A health hit only ends the chain when TakeDamage returns true. A non-lethal hit on a
			// player goes on to test the later components of the same object.
			if(playerHealth != null && playerHealth.TakeDamage(damage))
			{
				GetComponent<PlayerScore>().AddKill();
			}
			else if(aiHealth != null && aiHealth.TakeDamage(damage))
			{
				GetComponent<PlayerScore>().AddKill();
			}
			else if(hitObject.GetComponent<Arrow>() != null)
			{
				hitObject.GetComponent<Arrow>().SetExpired();
			}
			else if(hitObject.GetComponent<VenomousArrow>() != null)
			{
				hitObject.GetComponent<VenomousArrow>().SetExpired();
			}
			else if(hitObject.GetComponent<Dart>() != null)
			{
				hitObject.GetComponent<Dart>().SetExpired();
			}
			else if(hitObject.GetComponent<Sling>() != null)
			{
				hitObject.GetComponent<Sling>().SetExpired();
			}
			else if(hitObject.GetComponent<QuakeTotem>() != null)
			{
				hitObject.GetComponent<QuakeTotem>().SetExpired();
			}
			else if(hitObject.GetComponent<FireTotem>() != null)
			{
				hitObject.GetComponent<FireTotem>().SetExpired();
			}
			else if(hitObject.GetComponent<ShockTotem>() != null)
			{
				hitObject.GetComponent<ShockTotem>().SetExpired();
			}
			else if(hitObject.GetComponent<JokerDuplication>() != null)
			{
				hitObject.GetComponent<JokerDuplication>().SetExpired();
			}
			else if(hitObject.GetComponent<PlantGuard>() != null)
			{
				// Guards get the ARCHER weapon type as their expiry argument.
				hitObject.GetComponent<PlantGuard>().SetExpired((int)PlantGuard.WeaponType.ARCHER);
			}
			else if(hitObject.GetComponent<WolfGuard>() != null)
			{
				hitObject.GetComponent<WolfGuard>().SetExpired((int)WolfGuard.WeaponType.ARCHER);
			}
			else if(hitObject.GetComponent<BearGuard>() != null)
			{
				hitObject.GetComponent<BearGuard>().SetExpired((int)BearGuard.WeaponType.ARCHER);
			}
			else if(hitObject.GetComponent<IceSpike>() != null)
			{
				hitObject.GetComponent<IceSpike>().SetExpired();
			}
		}
	}
}
