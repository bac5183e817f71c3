/*
 * A thrown bottle that swaps between poison and heal every switchRate seconds once it touches
 * something solid. On the server, it applies its current effect to the first player or AI unit it
 * touches. Targets with an active gargoyle cure are passed over. RpcCollisionEnter then plays the
 * matching sound, hides the bottle, stops the swapping and destroys it. RpcAnimating keeps the
 * animator in step with the server's state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Potion : NetworkBehaviour
{
	public AudioClip potionSound;
	public AudioClip poisonSound;
	public float destroyDelay;
	public float switchRate;
	public float lifeTime;
	public int poisonDamage;
	public int potionHeals;
	private Animator animator;
	private AudioSource audioSource;
	private string owner;
	[SyncVar] float calcForce;
	private bool isExpired;
	private bool isPoison;
	
	public override void PreStartClient()
	{
		animator = GetComponent<Animator>();
		audioSource = GetComponent<AudioSource>();
		GetComponent<Rigidbody>().AddTorque(transform.right);
		GetComponent<Rigidbody>().velocity = calcForce * transform.forward;
		isExpired = false;
		// Starts as poison. Only the server flips it, and clients see the state through
		// RpcAnimating.
		isPoison = true;
		Destroy(gameObject, lifeTime);
	}
	
	private void OnTriggerEnter(Collider other)
	{
		// Trigger colliders are ignored, so only solid contact counts.
		if (other.isTrigger) return;
		if (!IsInvoking("SwitchPotion"))
		{
			// The swap timer starts on every instance at the first solid contact, floors included.
			// On clients, SwitchPotion just returns.
			InvokeRepeating("SwitchPotion", switchRate, switchRate);
		}
		if (!isServer) return;
		if (isExpired) return;
		GargoyleCure gargoyleCure = other.GetComponent<GargoyleCure>();
		AIGargoyleCure aiGargoyleCure = other.GetComponent<AIGargoyleCure>();
		// A target with an active cure is skipped without expiring the potion, so the potion can
		// still affect something else.
		if ((gargoyleCure != null && gargoyleCure.CheckCure()) || 
		    (aiGargoyleCure != null && aiGargoyleCure.CheckCure())) return;
		PlayerHealth playerHP = other.GetComponent<PlayerHealth>();
		AIHealth aiHP = other.GetComponent<AIHealth>();
		if (playerHP != null)
		{
			isExpired = true;
			if (isPoison)
			{
				// The thrower takes half poison damage, rounded down, and a kill is never credited
				// for hitting them.
				if (playerHP.TakeDamage(other.name == owner ? poisonDamage / 2 : poisonDamage))
				{
					if (other.name != owner)
					{
						CheckAddKill();
					}
				}
			}
			else
			{
				playerHP.AddHealth(potionHeals);
			}
			RpcCollisionEnter(isPoison);
		}
		else if (aiHP != null)
		{
			isExpired = true;
			if (isPoison)
			{
				if (aiHP.TakeDamage(poisonDamage))
				{
					if (other.name != owner)
					{
						CheckAddKill();
					}
				}
			}
			else
			{
				aiHP.AddHealth(potionHeals);
			}
			RpcCollisionEnter(isPoison);
		}
	}
	
	[ClientRpc]
	private void RpcCollisionEnter(bool isPoisoned)
	{
		audioSource.clip = (!isPoisoned ? potionSound : poisonSound);
		audioSource.Play();
		GetComponent<CapsuleCollider>().enabled = false;
		GetComponent<SphereCollider>().enabled = false;
		GetComponent<MeshRenderer>().enabled = false;
		if (IsInvoking("SwitchPotion"))
		{
			CancelInvoke("SwitchPotion");
		}
		Destroy(gameObject, destroyDelay);
	}
	
	public void SetOwner(string name, float force)
	{
		owner = name;
		calcForce = force;
	}
	
	private void SwitchPotion()
	{
		if (!isServer) return;
		isPoison = !isPoison;
		RpcAnimating(isPoison);
	}
	
	[ClientRpc]
	private void RpcAnimating(bool isPoisoned)
	{
		// IsPotion is true while the bottle heals.
		animator.SetBool("IsPotion", !isPoisoned);
	}
	
	private void CheckAddKill()
	{
		if (owner != string.Empty)
		{
			GameObject ownerGO = GameObject.Find(owner);
			if (ownerGO != null)
			{
				PlayerScore playerScore = ownerGO.GetComponent<PlayerScore>();
				AIScore aiScore = ownerGO.GetComponent<AIScore>();
				if (playerScore != null)
				{
					playerScore.AddKill();
				}
				else if (aiScore != null)
				{
					aiScore.AddKill();
				}
			}
		}
	}
}
