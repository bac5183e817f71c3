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
			GameObject obj = hit.collider.gameObject;

			if(obj == null)
				return;

			int damage = deadAimDamage;			

			GargoyleEvolve gargoyle = obj.GetComponent<GargoyleEvolve>();
			AIGargoyleEvolve aigargoyle = obj.GetComponent<AIGargoyleEvolve>();
			
			if(gargoyle != null)
			{
				damage = gargoyle.CheckGetEvolveDamage(false, deadAimDamage);
			}				
			else if(aigargoyle != null)
			{
				damage = aigargoyle.CheckGetEvolveDamage(false, deadAimDamage);
			}				

			PlayerHealth player = obj.GetComponent<PlayerHealth>();
			AIHealth aiplayer = obj.GetComponent<AIHealth>();

			if(player != null && player.TakeDamage(damage))
			{
				GetComponent<PlayerScore>().AddKill();
			}
			else if(aiplayer != null && aiplayer.TakeDamage(damage))
			{
				GetComponent<PlayerScore>().AddKill();
			}
			else if(obj.GetComponent<Arrow>() != null)
			{
				obj.GetComponent<Arrow>().SetExpired();
			}
			else if(obj.GetComponent<VenomousArrow>() != null)
			{
				obj.GetComponent<VenomousArrow>().SetExpired();
			}
			else if(obj.GetComponent<Dart>() != null)
			{
				obj.GetComponent<Dart>().SetExpired();
			}
			else if(obj.GetComponent<Sling>() != null)
			{
				obj.GetComponent<Sling>().SetExpired();
			}
			else if(obj.GetComponent<QuakeTotem>() != null)
			{
				obj.GetComponent<QuakeTotem>().SetExpired();
			}
			else if(obj.GetComponent<FireTotem>() != null)
			{
				obj.GetComponent<FireTotem>().SetExpired();
			}
			else if(obj.GetComponent<ShockTotem>() != null)
			{
				obj.GetComponent<ShockTotem>().SetExpired();
			}
			else if(obj.GetComponent<JokerDuplication>() != null)
			{
				obj.GetComponent<JokerDuplication>().SetExpired();
			}
			else if(obj.GetComponent<PlantGuard>() != null)
			{
				obj.GetComponent<PlantGuard>().SetExpired((int)PlantGuard.WeaponType.ARCHER);
			}
			else if(obj.GetComponent<WolfGuard>() != null)
			{
				obj.GetComponent<WolfGuard>().SetExpired((int)WolfGuard.WeaponType.ARCHER);
			}
			else if(obj.GetComponent<BearGuard>() != null)
			{
				obj.GetComponent<BearGuard>().SetExpired((int)BearGuard.WeaponType.ARCHER);
			}
			else if(obj.GetComponent<IceSpike>() != null)
			{
				obj.GetComponent<IceSpike>().SetExpired();
			}
		}
	}
}
