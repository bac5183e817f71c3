/*
 * Plays the archer's multi-shot. The local player's copy sends one command. The server then spawns
 * one network arrow per shoot point, each tagged with the shooter's name.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ArcherMultiAttack : NetworkBehaviour
{
	public AudioClip archerAttackSound;
	public GameObject arrowInstance;
	public Transform[] shootPoints;
	public float multiAttackForce;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	
	public override void PreStartClient()
	{		
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}

	private void MultiShoot()
	{
		networkAnimator.animator.ResetTrigger("IsMultiAttacking");		

		audioSource.clip = archerAttackSound;
		audioSource.Play();
				
		if(isLocalPlayer)
			CmdMultiShoot();
	}

	[Command]
	private void CmdMultiShoot()
	{	
		for(int i = 0; i < shootPoints.Length; i++)
		{
			// The arrow faces along the point's right axis but flies along its forward axis, at
			// multiAttackForce units per second.
			GameObject arrowObj = Instantiate(arrowInstance, shootPoints[i].position, Quaternion.LookRotation(shootPoints[i].right)) as GameObject;
			// The owner name lets Arrow credit this player with a kill and skip damage credit
			// against itself.
			arrowObj.GetComponent<Arrow>().SetOwner(transform.name);
			
			Rigidbody arrowBody = arrowObj.GetComponent<Rigidbody>();
			arrowBody.velocity = multiAttackForce * shootPoints[i].forward;			
	
			// Spawning after the velocity is set gives clients an arrow already moving.
			NetworkServer.Spawn(arrowObj);
		}
	}

	private void Animating()
	{		
		networkAnimator.SetTrigger("IsMultiAttacking");
	}

	public void SetMultiAttack(float multiAtkTm)
	{
		if(multiAtkTm == 0)
			Animating();
	}
}
