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

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}

	private void Animating()
	{		
		networkAnimator.SetTrigger("IsDeadAiming");
	}

	public void SetDeadAim(float deadAimTm)
	{
		if(deadAimTm == 0)
			Animating();
	}

	private void DeadAim()
	{
		networkAnimator.animator.ResetTrigger("IsDeadAiming");

		audioSource.clip = archerDeadAimSound;
		audioSource.Play();

		if(deadAimEffect.isStopped)
			deadAimEffect.Play();

		if(!isLocalPlayer)
			return;

		CmdDeadAim();
	}

	[Command]
	private void CmdDeadAim()
	{
		RaycastHit hit;
		Ray ray = new Ray(deadAimEffect.transform.position, deadAimEffect.transform.forward);
		
		if(Physics.Raycast(ray, out hit, deadAimRange))
		{
			GameObject target = hit.collider.gameObject;

			if(target == null)
				return;

			int damage = deadAimDamage;			

			GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
			AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();
			
			if(gargoyleEvolve != null)
			{
				damage = gargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);
			}				
			else if(aiGargoyleEvolve != null)
			{
				damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, deadAimDamage);
			}				

			PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
			AIHealth aiHealth = target.GetComponent<AIHealth>();

			if(playerHealth != null && playerHealth.TakeDamage(damage))
			{
				GetComponent<PlayerScore>().AddKill();
			}
			else if(aiHealth != null && aiHealth.TakeDamage(damage))
			{
				GetComponent<PlayerScore>().AddKill();
			}
			else if(target.GetComponent<Arrow>() != null)
			{
				target.GetComponent<Arrow>().SetExpired();
			}
			else if(target.GetComponent<VenomousArrow>() != null)
			{
				target.GetComponent<VenomousArrow>().SetExpired();
			}
			else if(target.GetComponent<Dart>() != null)
			{
				target.GetComponent<Dart>().SetExpired();
			}
			else if(target.GetComponent<Sling>() != null)
			{
				target.GetComponent<Sling>().SetExpired();
			}
			else if(target.GetComponent<QuakeTotem>() != null)
			{
				target.GetComponent<QuakeTotem>().SetExpired();
			}
			else if(target.GetComponent<FireTotem>() != null)
			{
				target.GetComponent<FireTotem>().SetExpired();
			}
			else if(target.GetComponent<ShockTotem>() != null)
			{
				target.GetComponent<ShockTotem>().SetExpired();
			}
			else if(target.GetComponent<JokerDuplication>() != null)
			{
				target.GetComponent<JokerDuplication>().SetExpired();
			}
			else if(target.GetComponent<PlantGuard>() != null)
			{
				target.GetComponent<PlantGuard>().SetExpired((int)PlantGuard.WeaponType.ARCHER);
			}
			else if(target.GetComponent<WolfGuard>() != null)
			{
				target.GetComponent<WolfGuard>().SetExpired((int)WolfGuard.WeaponType.ARCHER);
			}
			else if(target.GetComponent<BearGuard>() != null)
			{
				target.GetComponent<BearGuard>().SetExpired((int)BearGuard.WeaponType.ARCHER);
			}
			else if(target.GetComponent<IceSpike>() != null)
			{
				target.GetComponent<IceSpike>().SetExpired();
			}
		}
	}
}
