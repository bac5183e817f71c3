/*
 * Runs the musketeer's burst skill as a series of shots counted in currentBurst. SetBurst(0)
 * resets the count and turns the IsBursting animator flag on. Each Burst call plays the sound and
 * muzzle flash, and on the local player it also sends CmdBurst and counts the shot. The server
 * resolves hits with burstRange and burstDamage under the same rules as the basic attack, and
 * RpcBurst shows the impact on every client. Animating is rescheduled after each shot, so
 * IsBursting turns off once maxBurst shots are reached and burstOverDelay seconds pass with no
 * further shot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MusketeerBurst : NetworkBehaviour
{
	public GameObject gunFireImpactInstance;

	public AudioClip musketeerBurstSound;

	public ParticleSystem muzzleFireEffect;

	public Transform shootPoint;

	public float burstRange;

	public float gunFireImpactDestroyDelay;

	public float burstOverDelay;

	public int burstDamage;

	public int maxBurst;

	private AudioSource audioSource;

	private Animator animator;

	/// <summary>
	/// Shots fired in the current burst; it is increased only on the local player's instance and
	/// reset by SetBurst.
	/// </summary>
	private int currentBurst;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		animator = GetComponent<Animator>();

		currentBurst = 0;
	}

	private void Animating()
    {
		// Example with maxBurst 3: at count 0 the flag turns on, at 1 or 2 nothing changes, and
		// from 3 on the flag turns off.
		if (currentBurst == 0)
		{
			animator.SetBool("IsBursting", true);
		}
		else if (currentBurst >= maxBurst)
		{
			animator.SetBool("IsBursting", false);
		}
	}

	private void Burst()
    {
		audioSource.clip = musketeerBurstSound;
		audioSource.Play();
		muzzleFireEffect.Play();

		// Other instances only play the effects; the owning client alone sends the shot and counts
		// it.
		if (!isLocalPlayer)
		{
			return;
		}

		CmdBurst();

		currentBurst++;

		// Cancelling first leaves a single pending Animating call, so the delay always restarts
		// from the latest shot.
		if (IsInvoking("Animating"))
		{
			CancelInvoke("Animating");
		}
		Invoke("Animating", burstOverDelay);

		// After the last allowed shot, any pending IsAttacking trigger is cleared on this
		// animator.
		if (currentBurst >= maxBurst)
		{
			animator.ResetTrigger("IsAttacking");
		}
    }

	[Command]
	private void CmdBurst()
	{
		Ray ray = new Ray();
		ray.origin = shootPoint.transform.position;
		ray.direction = shootPoint.transform.forward;

		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, burstRange))
		{
			GameObject hitObject = hit.collider.gameObject;

			if (hitObject == null)
			{
				return;
			}

			PlayerHealth playerHealth = hitObject.GetComponent<PlayerHealth>();
			AIHealth aiHealth = hitObject.GetComponent<AIHealth>();
			WarriorBlock block = hitObject.GetComponent<WarriorBlock>();

			GargoyleCure gargoyleCure = hitObject.GetComponent<GargoyleCure>();
			AIGargoyleCure aiGargoyleCure = hitObject.GetComponent<AIGargoyleCure>();

			// Same rules as the basic shot: an evolve component may replace burstDamage, a block
			// or cure skips the damage branch, and objects with no usable health have the first
			// matching summon or projectile expired.
			int playerAttackDamage = burstDamage;
			GargoyleEvolve gargoyleEvolve = hitObject.GetComponent<GargoyleEvolve>();
			AIGargoyleEvolve aiGargoyleEvolve = hitObject.GetComponent<AIGargoyleEvolve>();

			if (gargoyleEvolve != null)
			{
				playerAttackDamage = gargoyleEvolve.CheckGetEvolveDamage(true, burstDamage);
			}
			else if (aiGargoyleEvolve != null)
			{
				playerAttackDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, burstDamage);
			}

			if (playerHealth != null &&
				(block == null || !block.CheckBlocking(transform.position)) &&
				(gargoyleCure == null || !gargoyleCure.CheckCure()))
			{
				if (playerHealth.TakeDamage(playerAttackDamage))
				{
					GetComponent<PlayerScore>().AddKill();
				}
			}
			else if (aiHealth != null &&
				(block == null || !block.CheckBlocking(transform.position)) &&
				(aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
			{
				if (aiHealth.TakeDamage(playerAttackDamage))
				{
					GetComponent<PlayerScore>().AddKill();
				}
			}
			else if (hitObject.GetComponent<Arrow>() != null)
            {
				hitObject.GetComponent<Arrow>().SetExpired();
            }
			else if (hitObject.GetComponent<VenomousArrow>() != null)
			{
				hitObject.GetComponent<VenomousArrow>().SetExpired();
			}
			else if (hitObject.GetComponent<Dart>() != null)
			{
				hitObject.GetComponent<Dart>().SetExpired();
			}
			else if (hitObject.GetComponent<Sling>() != null)
			{
				hitObject.GetComponent<Sling>().SetExpired();
			}
			else if (hitObject.GetComponent<QuakeTotem>() != null)
			{
				hitObject.GetComponent<QuakeTotem>().SetExpired();
			}
			else if (hitObject.GetComponent<FireTotem>() != null)
			{
				hitObject.GetComponent<FireTotem>().SetExpired();
			}
			else if (hitObject.GetComponent<ShockTotem>() != null)
			{
				hitObject.GetComponent<ShockTotem>().SetExpired();
			}
			else if (hitObject.GetComponent<JokerDuplication>() != null)
			{
				hitObject.GetComponent<JokerDuplication>().SetExpired();
			}
			else if (hitObject.GetComponent<PlantGuard>() != null)
			{
				hitObject.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
			}
			else if (hitObject.GetComponent<WolfGuard>() != null)
			{
				hitObject.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
			}
			else if (hitObject.GetComponent<BearGuard>() != null)
			{
				hitObject.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
			}
			else if (hitObject.GetComponent<IceSpike>() != null)
			{
				hitObject.GetComponent<IceSpike>().SetExpired();
			}

			// The impact is shown for every hit within burstRange, including blocked ones.
			RpcBurst(hit.point);
		}
	}

	[ClientRpc]
	private void RpcBurst(Vector3 point)
	{
		GameObject gunFireImpact = Instantiate(gunFireImpactInstance, point, shootPoint.rotation) as GameObject;
		Destroy(gunFireImpact, gunFireImpactDestroyDelay);
	}

	public void SetBurst(float burstTm)
	{
		// Only an exact zero starts a burst. The controller sets skillTimer to 0 on the frame the
		// slot-two skill fires and adds frame time afterwards, so this runs once per use.
		if (burstTm == 0)
		{
			currentBurst = 0;
			Animating();
		}
	}
}
