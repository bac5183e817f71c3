/*
 * Runs a werewolf AI's melee attack on the server. While patrolling, SetSpot accepts a target,
 * switches the AI to Attack and, for players, may cast one of three werewolf skills. Update then
 * chases the target until it dies, cloaks or becomes an ignored summon. SetAttack, fed by a nearby
 * trigger, turns toward the target and fires the attack animation, while CheckLock repeatedly
 * marks the target as locked inside attackRadius so Update halts the NavMeshAgent. WerewolfHit
 * plays the sound on every instance but applies damage or expires summons only on the server, then
 * tells clients to play the victim's hit sound. All these methods share the cached target fields,
 * which SetSpot refreshes only when it sees a new target.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWerewolfAttack : NetworkBehaviour 
{
	public AudioClip werewolfAttackSound;
	public int attackDamage;
	public float attackRadius;
	public float attackAngle;
	public float lockCheckInterval;
	/// <summary>
	/// Chance out of 10 that a spotted Monster becomes a target: SetSpot draws 0 to 9 and goes on
	/// only below this value, so 3 gives a 30% chance.
	/// </summary>
	public int monsterSpotProbability;

	AudioSource audioSource;
	NetworkAnimator networkAnimator;
	NavMeshAgent navMeshAgent;
	AIMotion aiMotion;
	AIEffect aiEffect;
	AISkill aiSkill;
	AIWerewolfForwardAttack aiWerewolfForwardAttack;
	AIWerewolfDodgeAttack aiWerewolfDodgeAttack;
	AIWerewolfHowl aiWerewolfHowl;
	/// <summary>
	/// Set by CheckLock while the target is within attackRadius; while it is true, Update keeps the
	/// NavMeshAgent stopped.
	/// </summary>
	bool isTargetLocked;
	GameObject playerSpot;
	PlayerEffect playerSpotEffect;
	AIEffect aiSpotEffect;
	AssassinCloak assassinCloak;
	AIAssassinCloak aiAssassinCloak;
	
	public override void PreStartClient() 
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		navMeshAgent = GetComponent<NavMeshAgent>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		aiWerewolfForwardAttack = GetComponent<AIWerewolfForwardAttack>();
		aiWerewolfDodgeAttack = GetComponent<AIWerewolfDodgeAttack>();
		aiWerewolfHowl = GetComponent<AIWerewolfHowl>();
		isTargetLocked = false;
	}
	
	[ServerCallback]
	void Update() 
	{
		if (!NetworkServer.active) 
		{
			return;
		}
		
		// Recomputed every frame from the animator, so the true value SetAttack sets lasts only
		// until the next Update.
		aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

		// The agent stays stopped while the target is locked, while casting, or while any werewolf
		// skill animation plays, and it resumes as soon as none of these hold.
		if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast || 
		    CheckCurrentAnimatorState("ForwardAttack") || CheckCurrentAnimatorState("Dodge") || 
		    CheckCurrentAnimatorState("DodgeAttack") || CheckCurrentAnimatorState("Howl")) 
		{
			aiMotion.StopNavMeshAgent();
		} else 
		{
			aiMotion.ResumeNavMeshAgent();
		}
		
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack) 
		{
			return;
		}

		// Any of these cases drops back to Patrol: own death, a dead target, no target, a summon
		// this werewolf must ignore, or a cloaked target; otherwise it keeps chasing the target's
		// current position.
		if (aiEffect.CheckDead())
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		} else if (playerSpotEffect != null && playerSpotEffect.CheckDead()) 
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		} else if (aiSpotEffect != null && aiSpotEffect.CheckDead()) 
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		} else if (playerSpot == null 
		    || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore())) 
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		} else if ((assassinCloak != null && assassinCloak.CheckCloaking()) || 
		           (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())) 
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		} else 
		{
			navMeshAgent.SetDestination(playerSpot.transform.position);
		}
	}

	void OnTriggerStay(Collider other) 
	{
	}

	/// <summary>
	/// Accepts a target only while patrolling; a repeated call with the same object keeps the
	/// cached components and only re-runs the checks.
	/// </summary>
	public void SetSpot(GameObject spotGO) 
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Patrol) 
		{
			return;
		}

		if (playerSpot != spotGO) 
		{
			playerSpot = spotGO;
			playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
			aiSpotEffect = spotGO.GetComponent<AIEffect>();
			assassinCloak = spotGO.GetComponent<AssassinCloak>();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
		}
		
		// Dead, cloaked or skipped targets leave the behaviour at Patrol, though playerSpot still
		// holds them.
		if (playerSpotEffect != null && playerSpotEffect.CheckDead()) 
		{
			return;
		} else if (aiSpotEffect != null && aiSpotEffect.CheckDead()) 
		{
			return;
		}
		
		if (playerSpot != null && playerSpot.CompareTag("Monster")) 
		{
			// With ints, Random.Range excludes the upper bound, so this yields 0 to 9.
			int randomNumber = Random.Range(0, 10);
			if (randomNumber >= monsterSpotProbability || CheckSummonsIgnore()) 
			{
				return;
			}
		}
		
		if ((assassinCloak != null && assassinCloak.CheckCloaking()) || 
		    (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())) 
		{
			return;
		}

		aiMotion.SetAIBehavior(AIBehavior.Attack);

		// Skills are tried only against Player-tagged targets, using whichever slot AISkill
		// reports; any other slot value casts nothing.
		if (playerSpot.CompareTag("Player")) 
		{
			int skillSlot = aiSkill.GetSkillSlot();

			if (skillSlot == Constants.SKILL_SLOT_ZERO) 
			{
				aiWerewolfForwardAttack.CheckCastForwardAttack(playerSpot);
			} else if (skillSlot == Constants.SKILL_SLOT_ONE) 
			{
				aiWerewolfDodgeAttack.CheckCastDodgeAttack(playerSpot);
			} else if (skillSlot == Constants.SKILL_SLOT_TWO) 
			{
				aiWerewolfHowl.CheckCastHowl(playerSpot);
			}
		}
	}

	/// <summary>
	/// Called from a trigger on every physics step; it acts only on the current target and only
	/// while attacking.
	/// </summary>
	public void SetAttack(GameObject attackGO) 
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack) 
		{
			return;
		}
		
		if (attackGO == playerSpot) 
		{
			// The IsInvoking guard keeps a single CheckLock schedule despite repeated trigger
			// calls; CheckLock cancels itself when the target leaves range or the behaviour
			// changes.
			if (!IsInvoking("CheckLock")) 
			{
				InvokeRepeating("CheckLock", 0f, lockCheckInterval);
			}
			
			// New swings start only from Idle or Move, so a swing or skill that is already playing
			// is not restarted.
			if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) 
			{
				if (!aiEffect.CheckStun()) 
				{
					Vector3 direction = playerSpot.transform.position - transform.position;
					
					// A cramped werewolf still attacks but cannot turn toward the target.
					if (!aiEffect.CheckCramp()) 
					{
						transform.rotation = Quaternion.LookRotation(direction);
					}
					
					Animating();
					aiMotion.SetMotionAttack(true);
				}
			}
		}
	}

	bool CheckCurrentAnimatorState(string name) 
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}
	
	void Animating() 
	{
		networkAnimator.SetTrigger("IsAttacking");
	}
	
	void WerewolfHit() 
	{
		// Clears any IsAttacking trigger still pending, so it cannot start a further swing.
		networkAnimator.animator.ResetTrigger("IsAttacking");

		if (aiEffect.CheckDead()) 
		{
			return;
		}
		
		audioSource.clip = werewolfAttackSound;
		audioSource.Play();

		// The sound plays on every instance, but hit detection and damage run only on the server.
		if (!isServer) 
		{
			return;
		}

		Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);
		for (int i = 0; i < colliders.Length; i++) 
		{
			if (colliders[i].gameObject != gameObject) 
			{
				Vector3 targetDir = colliders[i].transform.position - transform.position;
				// Hits only colliders inside a cone attackAngle wide: with 90, the target must be
				// less than 45 degrees from forward.
				if (Vector3.Angle(transform.forward, targetDir) < attackAngle / 2)
				{
					if (colliders[i].CompareTag("Player")) 
					{
						WerewolfHitDamage(colliders[i].gameObject);
					} else if (colliders[i].CompareTag("Monster")) 
					{
						// Struck monsters go to CheckSummons, which expires them if they carry a
						// known summon component.
						CheckSummons(colliders[i].gameObject);
					}					
				}
			}
		}
	}

	/// <summary>
	/// Expires only the first matching summon component; guards get the CHANGE value, totems and
	/// duplications take no argument, and other monsters are untouched.
	/// </summary>
	void CheckSummons(GameObject checkObj) 
	{
		if (checkObj == null) 
		{
			return;
		}

		if (checkObj.GetComponent<QuakeTotem>() != null) 
		{
			checkObj.GetComponent<QuakeTotem>().SetExpired();
		} else if (checkObj.GetComponent<FireTotem>() != null) 
		{
			checkObj.GetComponent<FireTotem>().SetExpired();
		} else if (checkObj.GetComponent<ShockTotem>() != null) 
		{
			checkObj.GetComponent<ShockTotem>().SetExpired();
		} else if (checkObj.GetComponent<JokerDuplication>() != null) 
		{
			checkObj.GetComponent<JokerDuplication>().SetExpired();
		} else if (checkObj.GetComponent<PlantGuard>() != null) 
		{
			checkObj.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
		}else if (checkObj.GetComponent<WolfGuard>() != null) 
		{
			checkObj.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
		} else if (checkObj.GetComponent<BearGuard>() != null) 
		{
			checkObj.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
		}
	}

	void WerewolfHitDamage(GameObject takeDamagePlayer) 
	{
		GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure>();
		AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();
		
		// A target with an active cure takes no damage and gets no hit RPC.
		if ((gargoyleCure != null && gargoyleCure.CheckCure()) || 
		    (aiGargoyleCure != null && aiGargoyleCure.CheckCure())) 
		{
			return;
		}
		
		PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
		AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
		int attackDamageFinal = attackDamage;
		
		GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
		AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();
		
		// An evolve component may replace the base damage before it is applied.
		if (gargoyleEvolve != null) 
		{
			attackDamageFinal = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		} else if (aiGargoyleEvolve != null) 
		{
			attackDamageFinal = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		}
		
		// TakeDamage returning true counts as a kill in this AI's score.
		if (playerHealth != null && playerHealth.TakeDamage(attackDamageFinal)) 
		{
			GetComponent<AIScore>().AddKill();
		} else if (aiHealth != null && aiHealth.TakeDamage(attackDamageFinal)) 
		{
			GetComponent<AIScore>().AddKill();
		}

		// Clients find the victim by object name, so the hit sound relies on names matching across
		// instances.
		RpcWerewolfHit(takeDamagePlayer.name);
	}

	[ClientRpc]
	void RpcWerewolfHit(string name) 
	{
		GameObject playerGO = GameObject.Find(name);
		if (playerGO == null) 
		{
			return;
		}

		PlayerHealth playerHealth = playerGO.GetComponent<PlayerHealth>();
		AIHealth aiHealth = playerGO.GetComponent<AIHealth>();

		if (playerHealth != null) 
		{
			playerHealth.PlayHitSound();
		} else if (aiHealth != null) 
		{
			aiHealth.PlayHitSound();
		}
	}

	void CheckLock() 
	{
		// Leaving Attack clears the lock and stops the repeating check.
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack) 
		{
			isTargetLocked = false;
			
			if (IsInvoking("CheckLock")) 
			{
				CancelInvoke("CheckLock");
			}
			
			return;
		}
		
		// Squared lengths avoid a square root: with attackRadius 2, a target 1.5 away gives 2.25 <
		// 4 and stays locked.
		if ((playerSpot.transform.position - transform.position).sqrMagnitude < 
		    (attackRadius * attackRadius)) 
		{
			isTargetLocked = true;
		} else 
		{
			isTargetLocked = false;
			
			if (IsInvoking("CheckLock")) 
			{
				CancelInvoke("CheckLock");
			}
		}
	}

	public bool GetTargetLocked() 
	{
		return isTargetLocked;
	}
	
	/// <summary>
	/// Returns true when the target is an expired summon or one whose owner name equals this
	/// object's name; targets that are not summons return false.
	/// </summary>
	bool CheckSummonsIgnore() 
	{
		bool targetIsIgnore = false;
		QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
		FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
		ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
		JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
		PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
		WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
		BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();
		
		if (quakeTotem != null) 
		{
			targetIsIgnore = (quakeTotem.GetExpired()) || 
				(quakeTotem.GetOwner() == gameObject.name);
		} else if (fireTotem != null) 
		{
			targetIsIgnore = fireTotem.GetExpired() || 
				(fireTotem.GetOwner() == gameObject.name);
		} else if (shockTotem != null) 
		{
			targetIsIgnore = shockTotem.GetExpired() || 
				(shockTotem.GetOwner() == gameObject.name);
		} else if (jokerDuplication != null) 
		{
			targetIsIgnore = jokerDuplication.GetExpired() || 
				(jokerDuplication.GetOwner() == gameObject.name);
		} else if (plantGuard != null) 
		{
			targetIsIgnore = plantGuard.GetExpired() || 
				(plantGuard.GetOwner() == gameObject.name);
		} else if (wolfGuard != null) 
		{
			targetIsIgnore = wolfGuard.GetExpired() || 
				(wolfGuard.GetOwner() == gameObject.name);
		} else if (bearGuard != null) 
		{
			targetIsIgnore = bearGuard.GetExpired() || 
				(bearGuard.GetOwner() == gameObject.name);
		}
		
		return targetIsIgnore;
	}
}
