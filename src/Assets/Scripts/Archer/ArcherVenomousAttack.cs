/*
 * Fires a single venomous arrow. The trigger is set when the timer reaches zero, and the local
 * player's command has the server spawn the arrow, set its owner and velocity, and replicate it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ArcherVenomousAttack : NetworkBehaviour
{
	public AudioClip archerAttackSound;
	public GameObject venomousArrowInstance;
	public Transform shootPoint;
	public float venomousAttackForce;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;

	public override void PreStartClient()
	{		
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}

	private void VenomousShoot()
	{
		networkAnimator.animator.ResetTrigger("IsVenomousAttacking");

		audioSource.clip = archerAttackSound;
		audioSource.Play();
				
		// Each instance plays the sound, but only the owner sends the command, so one arrow spawns
		// per shot.
		if(isLocalPlayer)
			CmdVenomousShoot();
	}

	[Command]
	private void CmdVenomousShoot()
	{
		GameObject venomousArrowObj = Instantiate(venomousArrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
		venomousArrowObj.GetComponent<VenomousArrow>().SetOwner(transform.name);
		
		Rigidbody venomArrowBody = venomousArrowObj.GetComponent<Rigidbody>();
		// Velocity follows shootPoint.forward, scaled by venomousAttackForce.
		venomArrowBody.velocity = venomousAttackForce * shootPoint.forward;
			
		NetworkServer.Spawn(venomousArrowObj);
	}

	private void Animating()
	{		
		networkAnimator.SetTrigger("IsVenomousAttacking");
	}

	public void SetVenomousAttack(float venomousAtkTm)
	{
		if(venomousAtkTm == 0)
			Animating();
	}
}
