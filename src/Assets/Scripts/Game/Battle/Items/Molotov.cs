/*
 * A thrown firebomb that flies with a synced force and becomes a burning area at its first
 * collision on the server. From then on it damages whatever is in a sphere on a timer. The server
 * handles collision, damage and kill credit. RpcCollisionEnter hides the bottle, starts the fire
 * visuals and sounds on clients, and schedules SetBurnEnd to stop the damage and destroy the
 * object.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Molotov : NetworkBehaviour
{
	public ParticleSystem molotovEffect;
	public ParticleSystem burnEffect;
	public AudioClip molotovHitSound;
	public AudioClip molotovBurnSound;
	public float lifeTime;
	public float destroyDelay;
	public float burnRate;
	public float burnRadius;
	public int burnDamage;
	private AudioSource audioSource;
	private string owner;
	/// <summary>
	/// SyncVar, so every client reads the thrower's force in PreStartClient and gives the bottle
	/// the same starting velocity.
	/// </summary>
	[SyncVar] float calcForce;
	private bool isExpired;
	
	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		GetComponent<Rigidbody>().AddTorque(transform.right);
		GetComponent<Rigidbody>().velocity = calcForce * transform.forward;
		isExpired = false;
		Destroy(gameObject, lifeTime);
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		if (!isServer) return;
		// Only the first collision starts the burn. Later hits are ignored.
		if (isExpired) return;
		isExpired = true;
		if (!IsInvoking("CheckBurnTargets"))
		{
			// The first damage tick comes 0.3 s after impact, then one every burnRate seconds.
			InvokeRepeating("CheckBurnTargets", 0.3f, burnRate);
		}
		RpcCollisionEnter();
	}
	
	[ClientRpc]
	private void RpcCollisionEnter()
	{
		audioSource.clip = molotovHitSound;
		audioSource.Play();
		if (!IsInvoking("SetBurnSound"))
		{
			Invoke("SetBurnSound", 0.7f);
		}
		GetComponent<MeshRenderer>().enabled = false;
		GetComponent<CapsuleCollider>().enabled = false;
		transform.rotation = Quaternion.identity;
		GetComponent<Rigidbody>().isKinematic = true;
		if (!IsInvoking("SetBurnEnd"))
		{
			// The burn ends one second after the fire particle system's duration.
			Invoke("SetBurnEnd", burnEffect.duration + 1);
		}
		if (molotovEffect.isPlaying)
		{
			molotovEffect.Stop();
		}
		if (!burnEffect.gameObject.activeSelf)
		{
			burnEffect.gameObject.SetActive(true);
		}
	}
	
	public void SetOwner(string name, float force)
	{
		owner = name;
		calcForce = force;
	}
	
	/// <summary>
	/// Each collider in the sphere is handled once per tick, so an object with several colliders is
	/// hit once for each. A player who threw the bomb takes half damage, with integer division, so
	/// 5 becomes 2. AI units take full damage, and the three guard summons are expired instead. A
	/// kill is credited when TakeDamage returns true, but never for the thrower.
	/// </summary>
	private void CheckBurnTargets()
	{
		Collider[] colliders = Physics.OverlapSphere(transform.position, burnRadius);
		for (int i = 0; i < colliders.Length; i++)
		{
			PlayerHealth playerHP = colliders[i].GetComponent<PlayerHealth>();
			AIHealth aiHP = colliders[i].GetComponent<AIHealth>();
			if (playerHP != null)
			{
				if (playerHP.TakeDamage(colliders[i].name == owner ? burnDamage / 2 : burnDamage))
				{
					if (colliders[i].name != owner)
					{
						CheckAddKill();
					}
				}
			}
			else if (aiHP != null)
			{
				if (aiHP.TakeDamage(burnDamage))
				{
					if (colliders[i].name != owner)
					{
						CheckAddKill();
					}
				}
			}
			else if (colliders[i].GetComponent<PlantGuard>() != null)
			{
				colliders[i].GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
			}
			else if (colliders[i].GetComponent<WolfGuard>() != null)
			{
				colliders[i].GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
			}
			else if (colliders[i].GetComponent<BearGuard>() != null)
			{
				colliders[i].GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
			}
		}
	}
	
	/// <summary>
	/// Finds the thrower by name and credits a player score first, or an AI score if there is none.
	/// </summary>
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
	
	private void SetBurnEnd()
	{
		if (IsInvoking("CheckBurnTargets"))
		{
			CancelInvoke("CheckBurnTargets");
		}
		if (audioSource.isPlaying)
		{
			audioSource.Stop();
		}
		Destroy(gameObject, destroyDelay);
	}
	
	/// <summary>
	/// Swaps the hit clip for the looping burn clip.
	/// </summary>
	private void SetBurnSound()
	{
		if (audioSource.isPlaying)
		{
			audioSource.Stop();
		}
		audioSource.clip = molotovBurnSound;
		audioSource.loop = true;
		audioSource.Play();
	}
}
