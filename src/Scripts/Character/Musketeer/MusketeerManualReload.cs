/*
 * Runs the slot-one manual reload. SetManualReload(0) sets the IsReloading trigger unless ammo is
 * already full. ManualReload clears the pending reload and attack triggers on every instance, and
 * only the local player refills ammo through MusketeerReload and plays the reload sound.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MusketeerManualReload : NetworkBehaviour
{
	public AudioClip manualReloadSound;

	private NetworkAnimator networkAnimator;

	private AudioSource audioSource;

	private MusketeerReload musketeerReload;

	public override void PreStartClient()
	{
		networkAnimator = GetComponent<NetworkAnimator>();
		audioSource = GetComponent<AudioSource>();
		musketeerReload = GetComponent<MusketeerReload>();
	}

	private void ManualReload()
	{
		networkAnimator.animator.ResetTrigger("IsReloading");

		networkAnimator.animator.ResetTrigger("IsAttacking");

		if (!isLocalPlayer)
		{
			return;
		}

		musketeerReload.ReloadAmmo();
		
		audioSource.clip = manualReloadSound;
		audioSource.Play();
	}

	private void Animating()
	{
		networkAnimator.SetTrigger("IsReloading");
	}

	public void SetManualReload(float reloadTm)
	{
		if (reloadTm == 0f && !musketeerReload.CheckAmmoFull())
		{
			Animating();
		}
	}
}
