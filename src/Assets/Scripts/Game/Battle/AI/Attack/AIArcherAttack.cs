/*
 * Drives a ranged AI unit's combat on the server. SetSpot takes a candidate target while
 * patrolling and switches to Attack, and for player targets may also start a skill. SetAttack
 * turns to the target and triggers the attack animation once CheckAim, a repeating raycast, has
 * found a clear line to it. Update halts or resumes pathing each frame and drops back to Patrol
 * when the unit or target dies, the target is lost or cloaks, or it is an ignorable summon. The
 * target and its effect and cloak components are cached together in SetSpot and read by the other
 * methods.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherAttack : NetworkBehaviour
{
	public AudioClip archerAttackSound;
	public GameObject arrowInstance;
	public Transform shootPoint;
	public float attackForce;
	public float aimCheckRange;
	public float aimCheckInterval;
	public float aimOffset;
	/// <summary>
	/// Chance out of 10 that SetSpot engages a "Monster"-tagged target: Random.Range(0, 10) must be
	/// below it, so 3 gives 30% per call, 0 never engages and 10 or more always does.
	/// </summary>
	public int monsterSpotProbability;
	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private NavMeshAgent navMeshAgent;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private AIArcherMultiAttack aiArcherMultiAttack;
	private AIArcherVenomousAttack aiArcherVenomousAttack;
	private AIArcherDeadAim aiArcherDeadAim;
	/// <summary>
	/// True when the last CheckAim raycast hit the current target first. It both allows firing in
	/// SetAttack and stops the nav agent in Update.
	/// </summary>
	private bool isTargetLocked;
	private GameObject playerSpot;
	private PlayerEffect playerSpotEffect;
	private AIEffect aiSpotEffect;
	private AssassinCloak assassinCloak;
	private AIAssassinCloak aiAssassinCloak;
	
	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		navMeshAgent = GetComponent<NavMeshAgent>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		aiArcherMultiAttack = GetComponent<AIArcherMultiAttack>();
		aiArcherDeadAim = GetComponent<AIArcherDeadAim>();
		aiArcherVenomousAttack = GetComponent<AIArcherVenomousAttack>();  
		isTargetLocked = false;
	}
	
	[ServerCallback]
	void Update()
	{
		aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));
		// Pathing stays halted while aim is locked, a skill is being cast, or any of the three
		// skill animations plays on layer 0.
		if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast ||
			CheckCurrentAnimatorState("MultiAttack") || CheckCurrentAnimatorState("DeadAim") ||
		    CheckCurrentAnimatorState("VenomousAttack"))
		{
			aiMotion.StopNavMeshAgent();
		}
		else
		{
			aiMotion.ResumeNavMeshAgent();
		}
		// The target checks below only apply while attacking or fleeing. While fleeing, no
		// destination is set here.
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack && aiMotion.GetAIBehavior() != AIBehavior.Flee) return;
		if (aiEffect.CheckDead())
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (playerSpotEffect != null && playerSpotEffect.CheckDead())
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
		         (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
		{
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
		{
			navMeshAgent.SetDestination(playerSpot.transform.position);
		}
	}
	
	private void OnTriggerStay(Collider other)
	{
	}
	
	/// <summary>
	/// Only accepted while patrolling, so an engaged unit keeps its target. The target and its
	/// components are stored before the checks below, so a rejected object still stays cached as
	/// playerSpot.
	/// </summary>
	public void SetSpot(GameObject spotGO)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Patrol) return;
		if (playerSpot != spotGO)
		{
			playerSpot = spotGO;
			playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
			aiSpotEffect = spotGO.GetComponent<AIEffect>();
			assassinCloak = spotGO.GetComponent<AssassinCloak>();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
		}
		if (playerSpotEffect != null && playerSpotEffect.CheckDead()) return;
		if (aiSpotEffect != null && aiSpotEffect.CheckDead()) return;
		// Monster targets pass a random roll first. With monsterSpotProbability 4, rolls 0 to 3
		// continue and rolls 4 to 9 reject the target for this call.
		if (playerSpot != null && playerSpot.CompareTag("Monster") &&
			UnityEngine.Random.Range(0, 10) >= monsterSpotProbability)
		{
			return;
		}
		else if (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore())
		{
			return;
		}
		if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
			(aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
		{
			return;
		}
		aiMotion.SetAIBehavior(AIBehavior.Attack);
		// Only player targets get a skill attempt, picked by the slot AISkill reports. Any other
		// slot value casts nothing.
		if (playerSpot.CompareTag("Player"))
		{
			int slot = aiSkill.GetSkillSlot();
			if (slot == Constants.SKILL_SLOT_ZERO)
			{
				aiArcherMultiAttack.CheckCastMultiAttack(playerSpot);
			}
			else if (slot == Constants.SKILL_SLOT_ONE)
			{
				aiArcherDeadAim.CheckCastDeadAim(playerSpot);
			}
			else if (slot == Constants.SKILL_SLOT_TWO)
			{
				aiArcherVenomousAttack.CheckCastVenomousAttack(playerSpot);
			}
		}
	}
	
	/// <summary>
	/// Acts only in Attack and only for the current target. The first such call starts CheckAim.
	/// The attack fires only when locked, in Idle or Move, and not stunned. Cramp stops the turn
	/// but not the shot.
	/// </summary>
	public void SetAttack(GameObject attackGO)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack) return;
		if (attackGO == playerSpot)
		{
			// Guard keeps repeated calls from stacking several CheckAim repeats.
			if (!IsInvoking("CheckAim"))
			{
				InvokeRepeating("CheckAim", 0.0f, aimCheckInterval);
			}
			if (isTargetLocked)
			{
				if (CheckCurrentAnimatorState("Idle") ||
					CheckCurrentAnimatorState("Move"))
				{
					if (!aiEffect.CheckStun())
					{
						// The vector keeps the height difference, so LookRotation also pitches the
						// unit toward a higher or lower target.
						Vector3 aim = playerSpot.transform.position - transform.position;
						if (!aiEffect.CheckCramp())
						{
							transform.rotation = Quaternion.LookRotation(aim);
						}
						Animating();
						aiMotion.SetMotionAttack(true);
						aiMotion.StopNavMeshAgent();
					}
				}
			}
		}
	}
	
	private bool CheckCurrentAnimatorState(string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}
	
	private void Animating()
	{
		networkAnimator.SetTrigger("IsAttacking");
	}
	
	private void Shoot()
	{
		// Clears the trigger so a trigger set again during the shot does not replay the attack.
		networkAnimator.animator.ResetTrigger("IsAttacking");
		audioSource.clip = archerAttackSound;
		audioSource.Play();
		// The sound plays on every instance. Only the server creates and spawns the arrow, so one
		// copy exists on the network.
		if (!isServer) return;
		GameObject newArrow = Instantiate(arrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
		newArrow.GetComponent<Arrow>().SetOwner(transform.name);
		Rigidbody rb = newArrow.GetComponent<Rigidbody>();
		rb.velocity = attackForce * shootPoint.forward;
		NetworkServer.Spawn(newArrow);
	}
	
	/// <summary>
	/// Stops its own repeat and clears the lock once the unit leaves Attack or the target is null.
	/// Otherwise the ray starts aimOffset units toward the target, at shoot-point height, and
	/// reaches aimCheckRange. For example, with aimOffset 1 and a target 10 units east, it starts 1
	/// unit east. Any collider hit first, including one on a child object, leaves the lock false.
	/// </summary>
	private void CheckAim()
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null)
		{
			isTargetLocked = false;
			if (IsInvoking("CheckAim"))
			{
				CancelInvoke("CheckAim");
			}
			return;
		}
		Vector3 direction = (playerSpot.transform.position - transform.position);
		Vector3 offset = direction.normalized * aimOffset;
		Vector3 startPosition = transform.position + offset;
		startPosition.y = shootPoint.position.y;
		bool locked = false;
		RaycastHit hitObject;
		Ray aimRay = new Ray(startPosition, direction);
		if (Physics.Raycast(aimRay, out hitObject, aimCheckRange))
		{
			if (playerSpot != null && hitObject.collider.gameObject == playerSpot)
			{
				locked = true;
			}
		}
		isTargetLocked = locked;
	}
	
	/// <summary>
	/// SetFleeBegin and SetFleeOver pair up: fleeing starts only from Attack, and ends back in
	/// Attack, both only for the current target.
	/// </summary>
	public void SetFleeBegin(GameObject gameObj)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack) return;
		if (gameObj == playerSpot)
		{
			aiMotion.SetMotionFlee();
		}
	}
	
	public void SetFleeOver(GameObject gameObj)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Flee) return;
		if (gameObj == playerSpot)
		{
			aiMotion.SetAIBehavior(AIBehavior.Attack);
		}
	}
	
	public bool GetTargetLocked()
	{
		return isTargetLocked;
	}
	
	/// <summary>
	/// Checks the seven summon component types in this order, and the first one found decides. The
	/// target is ignored if it has expired or if its owner name equals this unit's name. An object
	/// with none of them gives false.
	/// </summary>
	private bool CheckSummonsIgnore()
	{
		bool isIgnore = false;
		QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
		FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
		ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
		JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
		PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
		WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
		BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();
		if (quakeTotem != null)
		{
			isIgnore = (quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name);
		}
		else if (fireTotem != null)
		{
			isIgnore = (fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name);
		}
		else if (shockTotem != null)
		{
			isIgnore = (shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name);
		}
		else if (jokerDuplication != null)
		{
			isIgnore = (jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name);
		}
		else if (plantGuard != null)
		{
			isIgnore = (plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name);
		}
		else if (wolfGuard != null)
		{
			isIgnore = (wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name);
		}
		else if (bearGuard != null)
		{
			isIgnore = (bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name);
		}
		return isIgnore;
	}
}
