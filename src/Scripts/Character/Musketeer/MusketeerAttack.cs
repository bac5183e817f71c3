/*
 * Fires the musketeer's basic shot over the network. SetAttack(true) sets the attack trigger and
 * passes the current ammo count to the animator. GunShoot plays the sound and muzzle flash on
 * every instance, and only the local player's instance spends ammo and sends CmdGunShoot. On the
 * server, the command casts a ray from shootPoint and either damages the target or expires the
 * first matching summon or projectile. RpcGunShoot then spawns a timed impact effect on all
 * clients.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MusketeerAttack : NetworkBehaviour
{
	public GameObject gunFireImpactInstance;

	public AudioClip musketeerAttackSound;

	public ParticleSystem muzzleFireEffect;

	public Transform shootPoint;

	/// <summary>
	/// Maximum ray distance for the server-side hit test; a miss beyond it deals no damage and
	/// spawns no impact effect.
	/// </summary>
	public float attackRange;

	public float gunFireImpactDestroyDelay;

	public int attackDamage;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	private MusketeerReload musketeerReload;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		musketeerReload = GetComponent<MusketeerReload>();
	}

	private void GunShoot()
	{
		// Clearing the trigger here keeps a leftover IsAttacking from starting another shot after
		// this one.
		networkAnimator.animator.ResetTrigger("IsAttacking");

		audioSource.clip = musketeerAttackSound;		
		audioSource.Play();

		if (muzzleFireEffect.isStopped)
		{
			muzzleFireEffect.Play();
		}

		// Remote copies stop after the sound and flash, so ammo is spent and the shot is sent to
		// the server once, by the owning client.
		if (!isLocalPlayer)
		{
			return;
		}

		musketeerReload.ConsumeAmmo();

		CmdGunShoot();	
	}

	[Command]
	private void CmdGunShoot()
	{
		Ray ray = new Ray();
		ray.origin = shootPoint.transform.position;
		ray.direction = shootPoint.transform.forward;

		RaycastHit hit;

		// Only the first collider along the ray within attackRange is considered, and a miss sends
		// no RPC.
		if (Physics.Raycast(ray, out hit, attackRange))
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

            // Damage starts at attackDamage and is replaced by the value from the target's
            // GargoyleEvolve or AIGargoyleEvolve; the player version is checked first when both
            // exist.
            int playerAttackDamage = attackDamage;
            GargoyleEvolve gargoyleEvolve = hitObject.GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = hitObject.GetComponent<AIGargoyleEvolve>();

            if (gargoyleEvolve != null)
            {
                playerAttackDamage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
            }
            else if (aiGargoyleEvolve != null)
            {
                playerAttackDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
            }

            // A player takes damage unless its WarriorBlock reports blocking against this
            // shooter's position or its GargoyleCure reports a cure. If either stops it, the chain
            // goes on to the AI and summon checks for the same object. A true result from
            // TakeDamage adds a kill to this shooter's PlayerScore. Objects with no usable health
            // have the first listed projectile, totem, duplicate, guard or ice spike component
            // expired, with guards given the CHANGE summon code.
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

			// The impact effect is sent for every hit, whether or not damage was dealt.
			RpcGunShoot(hit.point);
		}
	}

	[ClientRpc]
	private void RpcGunShoot(Vector3 point)
	{
		// Each client spawns its own copy, oriented like the muzzle, and destroys it after
		// gunFireImpactDestroyDelay seconds.
		GameObject gunFireImpact = Instantiate(gunFireImpactInstance, point, shootPoint.rotation) as GameObject;
		Destroy(gunFireImpact, gunFireImpactDestroyDelay);
	}

	private void Animating()
	{
		networkAnimator.SetTrigger("IsAttacking");
		networkAnimator.animator.SetInteger("Ammo", musketeerReload.GetAmmo());
	}

	public void SetAttack(bool isAttacking)
	{
		// False does nothing; the controller calls this every frame, so only frames with an attack
		// request set the trigger.
		if (isAttacking)
		{
			Animating();
		}
	}
}
