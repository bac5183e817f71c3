/*
 * A server-driven projectile that resolves its first collision only. A hit inside its front cone
 * on a player or AI damages it, credits a kill to the owner found by name, and is destroyed on
 * clients. A hit on a totem makes the arrow drop. A hit on a guard or duplicate destroys it.
 * Blocked or cured targets, misses and anything else also leave it falling under gravity.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Arrow : NetworkBehaviour 
{
	public float lifeTime;
	public float hitAngle;
	public int hitDamage;
	
	private Rigidbody rigbody;
	private string owner;
	private float currentHitAngle;
	private bool isExpired;
	
	public override void PreStartClient()
	{
		rigbody = GetComponent<Rigidbody>();

		// For the first 0.1 seconds the cone is 360 degrees, so any contact near the spawn point
		// counts as a hit. SetHitAngle then narrows it to hitAngle.
		currentHitAngle = 360;
		isExpired = false;

		// The mesh is hidden at first and appears after 0.03 seconds.
		Invoke("EnableRenderer", 0.03f);
		Invoke("SetHitAngle", 0.1f);		
		
		// The lifetime is an upper bound. A collision can destroy the arrow sooner.
		Destroy(gameObject, lifeTime);
	}

	void OnCollisionEnter(Collision collision)
	{
		if(!isServer)
			return;

		if(isExpired)
			return;

		// Set before any checks, so a second contact, or one after SetExpired, is ignored.
		isExpired = true;	

		Vector3 dir = collision.transform.position - transform.position;

		// Counts as a hit only when the target lies within half the cone of the arrow's negative
		// right axis. With hitAngle 60, a target 25 degrees off passes, and one 40 degrees off
		// only makes the arrow drop.
		if(Vector3.Angle(-transform.right, dir) < currentHitAngle / 2)
		{
			PlayerHealth playerHealth = collision.collider.GetComponent<PlayerHealth>();
			AIHealth aiHealth = collision.collider.GetComponent<AIHealth>();
			WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
			GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
			AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
			int damage = hitDamage;			

			GargoyleEvolve gargoyleEvolve = collision.collider.GetComponent<GargoyleEvolve>();
			AIGargoyleEvolve aiGargoyleEvolve = collision.collider.GetComponent<AIGargoyleEvolve>();
			
			if(gargoyleEvolve != null)
			{
				damage = gargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);
			}				
			else if(aiGargoyleEvolve != null)
			{
				damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);
			}	
			
			// A blocking warrior or a curing gargoyle skips this branch and drops through the
			// chain. An object with neither health nor a matching type ends in the gravity branch.
			if(playerHealth != null && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position)) && (gargoyleCure == null || !gargoyleCure.CheckCure()))
			{
				// Damage is applied whatever the owner, but a kill is credited only when the
				// victim is not the shooter.
				if(playerHealth.TakeDamage(damage) && collision.collider.name != owner)
				{
					CheckAddKill();			
				}

				RpcCollisionEnter(collision.collider.name);
			}
			else if(aiHealth != null && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position)) && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
			{
				if(aiHealth.TakeDamage(damage) && collision.collider.name != owner)
				{
					CheckAddKill();
				}

				RpcCollisionEnter(collision.collider.name);
			}
			else if(collision.collider.GetComponent<QuakeTotem>() != null)
			{
				collision.collider.GetComponent<QuakeTotem>().SetExpired();
				RpcUseGravity();
			}
			else if(collision.collider.GetComponent<FireTotem>() != null)
			{
				collision.collider.GetComponent<FireTotem>().SetExpired();
				RpcUseGravity();
			}
			else if(collision.collider.GetComponent<ShockTotem>() != null)
			{
				collision.collider.GetComponent<ShockTotem>().SetExpired();
				RpcUseGravity();
			}
			else if(collision.collider.GetComponent<JokerDuplication>() != null)
			{
				collision.collider.GetComponent<JokerDuplication>().SetExpired();
				Destroy(this.gameObject);
			}
			else if(collision.collider.GetComponent<PlantGuard>() != null)
			{
				collision.collider.GetComponent<PlantGuard>().SetExpired((int)PlantGuard.WeaponType.ARCHER);
				Destroy(this.gameObject);
			}
			else if(collision.collider.GetComponent<WolfGuard>() != null)
			{				
				collision.collider.GetComponent<WolfGuard>().SetExpired((int)WolfGuard.WeaponType.ARCHER);
				Destroy(this.gameObject);
			}
			else if(collision.collider.GetComponent<BearGuard>() != null)
			{
				collision.collider.GetComponent<BearGuard>().SetExpired((int)BearGuard.WeaponType.ARCHER);
				Destroy(this.gameObject);
			}
			else
			{
				//link with client, but server show effect, so play in rpc
				RpcUseGravity();
			}
		}
		else
		{
			RpcUseGravity();
		}
	}

	//call on server
	public void SetOwner(string name)
	{
		owner = name;
	}

	/// <summary>
	/// Looks up the owner by object name and gives the kill to PlayerScore first, or to AIScore if
	/// there is none.
	/// </summary>
	private void CheckAddKill()
	{
		if(owner != string.Empty)
		{
			GameObject ownerObj = GameObject.Find(owner);
			
			if(ownerObj != null)
			{
				PlayerScore playerScore = ownerObj.GetComponent<PlayerScore>();
				AIScore aiScore = ownerObj.GetComponent<AIScore>();
			
				if(playerScore != null)
				{
					playerScore.AddKill();
				}
				else if(aiScore != null)
				{
					aiScore.AddKill();
				}		
			}
		}
	}

	[ClientRpc]
	private void RpcCollisionEnter(string name)
	{
		// Clients find the victim by name. If it is missing, the arrow is not destroyed here and
		// waits out its lifetime.
		GameObject colliderObj = GameObject.Find(name);

		if(colliderObj == null)
			return;		

		PlayerHealth playerHealth = colliderObj.GetComponent<PlayerHealth>();
		AIHealth aiHealth = colliderObj.GetComponent<AIHealth>();

		if(playerHealth != null)
		{
			playerHealth.PlayHitSound();
		}
		else if(aiHealth != null)
		{
			aiHealth.PlayHitSound();
		}

		Destroy(gameObject);
	}

	[ClientRpc]
	private void RpcUseGravity()
	{
		rigbody.useGravity = true;						
	}

	/// <summary>
	/// Lets other components, such as the dead-aim shot, disarm this arrow so its next collision is
	/// ignored and it falls.
	/// </summary>
	public void SetExpired()
	{
		isExpired = true;	

		RpcUseGravity();
	}

	private void EnableRenderer()
	{
		GetComponent<MeshRenderer>().enabled = true;
	}

	private void SetHitAngle()
	{
		currentHitAngle = hitAngle;
	}
}
