/*
 * Drives the melee side of an AI in the winter role, running on the server. SetSpot takes a new
 * target while the AI is patrolling and switches it to Attack. For player targets it also hands
 * the target to whichever ice skill matches AISkill's slot. SetAttack turns the AI toward that
 * target and fires the attack trigger. CheckLock polls range and holds the AI in place while the
 * target is close. Update drops back to Patrol when the target dies, cloaks or becomes an
 * ignorable summon, and otherwise keeps steering the NavMeshAgent to the target. WinterHit
 * resolves the swing as a cone around the AI's forward direction.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWinterAttack : NetworkBehaviour
{
	public AudioClip winterAttackSound;
	public int attackDamage;
	public float attackRadius;
	public float attackAngle;
	public float lockCheckInterval;
	/// <summary>
	/// Chance out of ten that a Monster-tagged spot is accepted in SetSpot: 3 gives 30%, because
	/// Random.Range(0, 10) yields 0 to 9 and only values below 3 pass.
	/// </summary>
	public int monsterSpotProbability;


	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private NavMeshAgent navMeshAgent;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private AIWinterIceSpike aiWinterIceSpike;
	private AIWinterIceBarrier aiWinterIceBarrier;
	private AIWinterIceNova aiWinterIceNova;
	/// <summary>
	/// Set by CheckLock while the spot is within attackRadius; while true, Update keeps the
	/// NavMeshAgent stopped so the AI stands and swings instead of walking on.
	/// </summary>
	private bool isTargetLocked;
	/// <summary>
	/// Current target, either a player or a Monster-tagged object; the effect and cloak references
	/// below belong to it and are refreshed only when SetSpot receives a different object.
	/// </summary>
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
		aiWinterIceSpike = GetComponent<AIWinterIceSpike>();
		aiWinterIceBarrier = GetComponent<AIWinterIceBarrier>();
		aiWinterIceNova = GetComponent<AIWinterIceNova>();
		isTargetLocked = false;
	}

	[ServerCallback]
	private void Update()
	{
		if (!NetworkServer.active)
			return;
		
		// Keeps the motion's attack flag matched to whether animator layer 0 is in the Attack
		// state this frame.
		aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

		// The agent moves only when the AI is not locked, not casting and no ice skill animation
		// is playing; any of these stops it so swings and spells play in place.
		if (!isTargetLocked && aiMotion.GetAIBehavior() != AIBehavior.Cast &&
		    !CheckCurrentAnimatorState("IceSpike") && 
		    !CheckCurrentAnimatorState("IceBarrier") &&
		    !CheckCurrentAnimatorState("IceNova"))
			aiMotion.ResumeNavMeshAgent();
		else
			aiMotion.StopNavMeshAgent();

		// While attacking, the AI returns to Patrol on its own death, the target's death, a lost
		// or ignorable summon target, or a cloaked target; otherwise it keeps chasing the target's
		// current position.
		if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
		{
			if (aiEffect.CheckDead())
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else if (playerSpotEffect != null && playerSpotEffect.CheckDead())
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else if (playerSpot == null ||
			         (playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore()))
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
			         (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else
			{
				if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
					navMeshAgent.SetDestination(playerSpot.transform.position);
			}
		}
	}

	private void OnTriggerStay(Collider other)
	{
	}

	/// <summary>
	/// Accepts a spot only while patrolling; if a later check returns early, the spot stays cached
	/// but the behavior remains Patrol.
	/// </summary>
	public void SetSpot(GameObject spotGO)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
			return;

		// Component lookups are redone only when the spot changes, so repeated reports of the same
		// object reuse the cached references.
		if (playerSpot != spotGO)
		{
			playerSpot = spotGO;
			playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
			aiSpotEffect = spotGO.GetComponent<AIEffect>();
			assassinCloak = spotGO.GetComponent<AssassinCloak>();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
		}

		if (playerSpotEffect != null && playerSpotEffect.CheckDead())
			return;
		
		if (aiSpotEffect != null && aiSpotEffect.CheckDead())
			return;

		if (playerSpot != null && playerSpot.CompareTag("Monster"))
		{
			// Monster targets pass only with monsterSpotProbability in ten, and never when they
			// are expired summons or summons owned by this AI.
			if (Random.Range(0, 10) >= monsterSpotProbability || CheckSummonsIgnore())
				return;
		}

		if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
		    (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
			return;
		
		aiMotion.SetAIBehavior(AIBehavior.Attack);

		// Only player targets start a skill check; the slot from AISkill picks which of the three
		// ice skills begins polling, and each poll stops itself once behavior returns to Patrol.
		if (playerSpot.CompareTag("Player"))
		{
			int slot = aiSkill.GetSkillSlot();
			if (slot == Constants.SKILL_SLOT_ZERO)
				aiWinterIceSpike.CheckCastIceSpike(playerSpot);
			else if (slot == Constants.SKILL_SLOT_ONE)
				aiWinterIceBarrier.CheckCastIceBarrier(playerSpot);
			else if (slot == Constants.SKILL_SLOT_TWO)
				aiWinterIceNova.CheckCastIceNova(playerSpot);
		}
	}

	/// <summary>
	/// Acts only on the current spot while in Attack. It starts the lock poll once, then, if the AI
	/// is idle or moving and not stunned, turns to face the target (unless cramped) and fires the
	/// attack trigger.
	/// </summary>
	public void SetAttack(GameObject attackGO)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
			return;

		if (attackGO == playerSpot)
		{
			if (!IsInvoking("CheckLock"))
				InvokeRepeating("CheckLock", 0.0f, lockCheckInterval);
			
			if ((CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) &&
			    !aiEffect.CheckStun())
			{
				Vector3 playerVec = playerSpot.transform.position - transform.position;
				if (!aiEffect.CheckCramp())
					transform.rotation = Quaternion.LookRotation(playerVec);

				Animating();
				aiMotion.SetMotionAttack(true);
			}
		}
	}

	/// <summary>
	/// Checks animator layer 0 only, matching by state name.
	/// </summary>
	private bool CheckCurrentAnimatorState(string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}

	private void Animating()
	{
		networkAnimator.SetTrigger("IsAttacking");
	}

	/// <summary>
	/// The sound plays on every instance, but hits are resolved only on the server. Targets must
	/// lie within attackRadius and inside a cone of attackAngle centered on forward: with
	/// attackAngle 90, anything more than 45 degrees off forward is missed.
	/// </summary>
	private void WinterHit()
	{
		networkAnimator.animator.ResetTrigger("IsAttacking");

		if (aiEffect.CheckDead())
			return;

		audioSource.clip = winterAttackSound;
		audioSource.Play();

		if (!isServer)
			return;

		Collider[] hitTargets = Physics.OverlapSphere(transform.position, attackRadius);
		for (int index = 0; index < hitTargets.Length; index++)
		{
			if (hitTargets[index].gameObject != gameObject)
			{
				Vector3 targetVec = hitTargets[index].transform.position - transform.position;
				if (Vector3.Angle(transform.forward, targetVec) < attackAngle / 2)
				{
					if (hitTargets[index].CompareTag("Player"))
						WinterHitDamage(hitTargets[index].gameObject);
					else if (hitTargets[index].CompareTag("Monster"))
						CheckSummons(hitTargets[index].gameObject);
				}
			}
		}
	}

	/// <summary>
	/// The first component found decides the outcome, so an object is expired at most once; guard
	/// summons get the CHANGE reason.
	/// </summary>
	private void CheckSummons(GameObject checkObj)
	{
		if (checkObj == null)
			return;

		QuakeTotem quakeTotem = checkObj.GetComponent<QuakeTotem>();
		FireTotem fireTotem = checkObj.GetComponent<FireTotem>();
		ShockTotem shockTotem = checkObj.GetComponent<ShockTotem>();
		JokerDuplication jokerDuplication = checkObj.GetComponent<JokerDuplication>();
		PlantGuard plantGuard = checkObj.GetComponent<PlantGuard>();
		WolfGuard wolfGuard = checkObj.GetComponent<WolfGuard>();
		BearGuard bearGuard = checkObj.GetComponent<BearGuard>();

		if (quakeTotem != null)
			quakeTotem.SetExpired();
		else if (fireTotem != null)
			fireTotem.SetExpired();
		else if (shockTotem != null)
			shockTotem.SetExpired();
		else if (jokerDuplication != null)
			jokerDuplication.SetExpired();
		else if (plantGuard != null)
			plantGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
		else if (wolfGuard != null)
			wolfGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
		else if (bearGuard != null)
			bearGuard.SetExpired((int)EnumSet.SummonChange.CHANGE);
	}

	/// <summary>
	/// An active cure cancels the whole hit, including the hit-sound RPC. Evolve components may
	/// replace the base damage, and a TakeDamage result of true counts as a kill for this AI's
	/// score.
	/// </summary>
	private void WinterHitDamage(GameObject takeDamagePlayer)
	{
		GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure>();
		AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();
		if ((gargoyleCure != null && gargoyleCure.CheckCure()) ||
		    (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
			return;
		
		PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
		AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
		int reduceDamage = attackDamage;
		
		GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
		AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();
		if (gargoyleEvolve != null)
			reduceDamage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		else if (aiGargoyleEvolve != null)
			reduceDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
		
		if (playerHealth != null && playerHealth.TakeDamage(reduceDamage))
			GetComponent<AIScore>().AddKill();
		else if (aiHealth != null && aiHealth.TakeDamage(reduceDamage))
			GetComponent<AIScore>().AddKill();

		// The target is sent by name and found with GameObject.Find on clients, so this relies on
		// its name being unique in the scene.
		RpcWinterHit(takeDamagePlayer.name);
	}

	[ClientRpc]
	private void RpcWinterHit(string name)
	{
		GameObject takeDamagePlayer = GameObject.Find(name);

		if (takeDamagePlayer == null)
			return;

		PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
		AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();
		if (playerHealth != null)
			playerHealth.PlayHitSound();
		else if (aiHealth != null)
			aiHealth.PlayHitSound();
	}

	/// <summary>
	/// Compares squared distances to avoid a square root: with attackRadius 3, a target 2.5 away
	/// gives 6.25 &lt; 9 and locks. Leaving range or leaving Attack unlocks and cancels the repeat;
	/// SetAttack restarts it on the next contact.
	/// </summary>
	private void CheckLock()
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
		{
			isTargetLocked = false;

			if (IsInvoking("CheckLock"))
				CancelInvoke("CheckLock");
			return;
		}
		
		Vector3 playerVec = playerSpot.transform.position - transform.position;
		if (playerVec.sqrMagnitude < attackRadius * attackRadius)
		{
			isTargetLocked = true;
		}
		else
		{
			isTargetLocked = false;

			if (IsInvoking("CheckLock"))
				CancelInvoke("CheckLock");
		}
	}

	/// <summary>
	/// True when the spot is an expired summon or one owned by this AI, with owners compared by
	/// GameObject name; false for objects carrying none of these summon types.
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
			isIgnore = quakeTotem.GetExpired() || quakeTotem.GetOwner() == gameObject.name;
		else if (fireTotem != null)
			isIgnore = fireTotem.GetExpired() || fireTotem.GetOwner() == gameObject.name;
		else if (shockTotem != null)
			isIgnore = shockTotem.GetExpired() || shockTotem.GetOwner() == gameObject.name;
		else if (jokerDuplication != null)
			isIgnore = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() == gameObject.name;
		else if (plantGuard != null)
			isIgnore = plantGuard.GetExpired() || plantGuard.GetOwner() == gameObject.name;
		else if (wolfGuard != null)
			isIgnore = wolfGuard.GetExpired() || wolfGuard.GetOwner() == gameObject.name;
		else if (bearGuard != null)
			isIgnore = bearGuard.GetExpired() || bearGuard.GetOwner() == gameObject.name;

		return isIgnore;
	}
}
