/*
 * Plays a warrior roar that strips cures from nearby players and makes them tremble. SetRoar fires
 * the animation trigger. Roar plays the effect and sound on every instance, and the local player's
 * instance finds players within roarRadius and asks the server, through CmdSetTremble, to apply
 * the tremble.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WarriorRoar : NetworkBehaviour 
{
	public AudioClip warriorRoarSound;
	public ParticleSystem roarEffect;
	public float roarRadius;
	public float trembleDuration;

	AudioSource audioSource;
	NetworkAnimator networkAnimator;

	public override void PreStartClient() 
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}

	public void SetRoar(float roarTm) 
	{
		// Only a time value of exactly zero starts the roar animation.
		if (roarTm == 0f) 
		{
			Animating();
		}
	}

	void Animating() 
	{
		networkAnimator.SetTrigger("IsRoaring");
	}

	void Roar() 
	{
		networkAnimator.animator.ResetTrigger("IsRoaring");
		networkAnimator.animator.ResetTrigger("IsAttacking");

		if (roarEffect.isStopped) 
		{
			roarEffect.Play();
		}

		audioSource.clip = warriorRoarSound;
		audioSource.Play();

		// Only the owning client scans for targets, so each roar sends one command per player
		// found.
		if (!isLocalPlayer) 
		{
			return;
		}
		
		Collider[] colliders = Physics.OverlapSphere(transform.position, roarRadius);
		for (int i = 0; i < colliders.Length; i++) 
		{
			if (colliders[i].gameObject != gameObject && colliders[i].CompareTag("Player")) 
			{
				CmdSetTremble(colliders[i].name);
			}
		}
	}

	[Command]
	void CmdSetTremble(string name) 
	{
		// The server looks the name up again and rechecks range itself rather than relying on the
		// client's scan.
		GameObject targetGO = GameObject.Find(name);
		if (targetGO == null || targetGO == gameObject || !targetGO.CompareTag("Player") || 
		    !CheckInRoarRange(targetGO)) 
		{
			return;
		}

		GargoyleCure gargoyleCure = targetGO.GetComponent<GargoyleCure>();
		AIGargoyleCure aiGargoyleCure = targetGO.GetComponent<AIGargoyleCure>();
		
		// Any cure on the target is removed before the tremble is applied.
		if (gargoyleCure != null) 
		{
			gargoyleCure.LoseCureServer();
		} else if (aiGargoyleCure != null) 
		{
			aiGargoyleCure.LoseCure();
		}

		PlayerEffect playerEffect = targetGO.GetComponent<PlayerEffect>();
		AIEffect aiEffect = targetGO.GetComponent<AIEffect>();
		
		if (playerEffect != null) 
		{
			playerEffect.SetTremble(trembleDuration);
		} else 
		{
			aiEffect.SetTremble(trembleDuration);
		}
	}

	bool CheckInRoarRange(GameObject target) 
	{
		Collider[] colliders = Physics.OverlapSphere(transform.position, roarRadius);
		for (int i = 0; i < colliders.Length; i++) 
		{
			if (colliders[i].gameObject == target) 
			{
				return true;
			}
		}
		return false;
	}
}
