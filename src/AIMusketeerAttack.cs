/*
 * Runs a musket-armed AI's attack loop on the server: chasing a spotted target, checking line of
 * sight, firing hitscan shots and switching between attacking, fleeing and patrolling. SetSpot
 * must run first, while the AI is patrolling; it caches the target and its components and switches
 * behavior to Attack. SetAttack then starts shots only for that same target. CheckAim and
 * CheckFlee repeat every aimCheckInterval seconds and cancel themselves once the AI leaves combat.
 * isTargetLocked is written by CheckAim and read by Update and SetAttack.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

public class AIMusketeerAttack : NetworkBehaviour {

	public GameObject gunFireImpactInstance;
	public float gunFireImpactDestroyDelay;

	public AudioClip musketeerAttackSound;
	public ParticleSystem muzzleFireEffect;
	public Transform shootPoint;
	public float attackRange;
	public int attackDamage;

	public float aimCheckRange;
	public float aimCheckInterval;
	public float aimOffset;
	/// <summary>
	/// Compared with an integer roll from 0 to 9; a value of 3 biases shots on rolls 0, 1 and 2,
	/// about 30% of the time.
	/// </summary>
	public float aimBiasProbability;
	public float aimBiasOffset;
	/// <summary>
	/// A monster is taken as target only when a 0 to 9 roll is below this, so 4 gives about 40%, 0
	/// never and 10 always.
	/// </summary>
	public int monsterSpotProbability;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private NavMeshAgent navMeshAgent;

	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private AIMusketeerReload aiMusketeerReload;
	private AIMusketeerPunch aiMusketeerPunch;
	private AIMusketeerManualReload aiMusketeerManualReload;
	private AIMusketeerBurst aiMusketeerBurst;

	/// <summary>
	/// Starts at 0, which lets CheckFlee end a flee at any distance until SetFleeMinDistance sets a
	/// value.
	/// </summary>
	private float checkFleeMinDistance;
	private bool isTargetLocked;

	/// <summary>
	/// The target and the components below are cached together in SetSpot and replaced only when a
	/// different object is spotted.
	/// </summary>
	private GameObject playerSpot;
	private PlayerEffect playerSpotEffect;
	private AIEffect aiSpotEffect;

	private AssassinCloak assassinCloak;
	private AIAssassinCloak aiAssassinCloak;

	/// <summary>
	/// Caches sibling components before client start and clears the flee distance and aim lock.
	/// </summary>
	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		navMeshAgent = GetComponent<NavMeshAgent>();

		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		aiMusketeerReload = GetComponent<AIMusketeerReload>();
		aiMusketeerPunch = GetComponent<AIMusketeerPunch>();
		aiMusketeerManualReload = GetComponent<AIMusketeerManualReload>();
		aiMusketeerBurst = GetComponent<AIMusketeerBurst>();
		
		checkFleeMinDistance = 0f;
		isTargetLocked = false;
	}

	[ServerCallback]
	private void Update() {
		if (!NetworkServer.active) {
			return;
		}

		// Mirrors the animator's Attack state into AIMotion every frame.
		aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));
		// The agent is halted while aim is locked, while casting, or while any reload or skill
		// animation plays; a new skill animation missing from this list would let the AI slide
		// while it plays.
		if (isTargetLocked || 
			aiMotion.GetAIBehavior() == AIBehavior.Cast ||
			CheckCurrentAnimatorState("Reload") ||
			CheckCurrentAnimatorState("Punch") ||
			CheckCurrentAnimatorState("ManualReload") ||
			CheckCurrentAnimatorState("Burst")
			) {
			aiMotion.StopNavMeshAgent();
		}
		else {
			aiMotion.ResumeNavMeshAgent();
		}

		// Only Attack and Flee continue past this point; the checks below send the AI back to
		// Patrol.
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack &&
			aiMotion.GetAIBehavior() != AIBehavior.Flee) {
			return;
		}

		// The first matching reason wins: own death, a dead target, a lost or ignorable monster
		// target, or a cloaked target. Only in Attack does the agent chase; in Flee no destination
		// is set here.
		if (aiEffect.CheckDead()) {
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (playerSpotEffect != null && playerSpotEffect.CheckDead()) {
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (aiSpotEffect != null && aiSpotEffect.CheckDead()) {
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (playerSpot == null || 
			(playerSpot != null && playerSpot.CompareTag("Monster") && CheckSummonsIgnore())
			) {
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
			(aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())) {
			aiMotion.SetAIBehavior(AIBehavior.Patrol);
		}
		else if (aiMotion.GetAIBehavior() == AIBehavior.Attack) {
			navMeshAgent.SetDestination(playerSpot.transform.position);
		}
	}

	private void OnTriggerStay(Collider other) { /// Compatibility code with "AIPatrol" 

	}

	/// <summary>
	/// Accepts a new target only while patrolling; any early return leaves behavior at Patrol,
	/// though the cached target stays.
	/// </summary>
	public void SetSpot(GameObject spotGO) {
		if (aiMotion.GetAIBehavior() != AIBehavior.Patrol) {
			return;
		}

		// Reference comparison skips repeated GetComponent lookups when the same object is
		// reported again.
		if (playerSpot != spotGO) {
			playerSpot = spotGO;
			playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
			aiSpotEffect = spotGO.GetComponent<AIEffect>();
			assassinCloak = spotGO.GetComponent<AssassinCloak>();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
		}

		if (playerSpotEffect != null && playerSpotEffect.CheckDead()) {
			return;
		}
		else if (aiSpotEffect != null && aiSpotEffect.CheckDead()) {
			return;
		}
		else if (playerSpot != null && playerSpot.CompareTag("Monster")) {
			// Rolled on each call, so a monster that fails one roll may still be accepted on a
			// later call.
			if (UnityEngine.Random.Range(0, 10) >= monsterSpotProbability ||
				CheckSummonsIgnore()
				) {
				return;
			}
		}

		if ((assassinCloak != null && assassinCloak.CheckCloaking()) ||
			(aiAssassinCloak != null && aiAssassinCloak.CheckCloaking())) {
			return;
		}

		aiMotion.SetAIBehavior(AIBehavior.Attack);
		// The IsInvoking guard keeps repeated spots from stacking several CheckFlee timers.
		if (!IsInvoking("CheckFlee")) {
			InvokeRepeating("CheckFlee", 0, aimCheckInterval);
		}
		// Reload is checked for every target, but skill slots are used only against objects tagged
		// Player.
		aiMusketeerReload.CheckCastReload(playerSpot);
		if (playerSpot.CompareTag("Player")) {
			int skillSlot = aiSkill.GetSkillSlot();
			if (skillSlot == Constants.SKILL_SLOT_ZERO) {
				aiMusketeerPunch.CheckCastPunch(playerSpot);
			}
			else if (skillSlot == Constants.SKILL_SLOT_ONE) {
				aiMusketeerManualReload.CheckCastManualReload(playerSpot);
			}
			else if (skillSlot == Constants.SKILL_SLOT_TWO) {
				aiMusketeerBurst.CheckCastBurst(playerSpot);
			}
		}
	}

	/// <summary>
	/// Acts only in Attack and only for the current target, so other objects that report in are
	/// ignored.
	/// </summary>
	public void SetAttack(GameObject attackGO) {
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack) {
			return;
		}

		if (attackGO == playerSpot) {
			// Starts the repeating line-of-sight check; the shot below needs a lock that an
			// earlier CheckAim run has already set.
			if (!IsInvoking("CheckAim")) {
				InvokeRepeating("CheckAim", 0, aimCheckInterval);
			}

			if (isTargetLocked) {
				// A shot starts only from Idle or Move, so an attack or skill already playing is
				// not restarted. Stun blocks the shot; cramp only stops the turn toward the
				// target.
				if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) {
					if (!aiEffect.CheckStun()) {
						Vector3 direction = playerSpot.transform.position - transform.position;
						if (!aiEffect.CheckCramp()) {
							transform.rotation = Quaternion.LookRotation(direction);
						}
						Animating();
						aiMotion.SetMotionAttack(true);
						aiMotion.StopNavMeshAgent();
					}
				}
			}
		}
	}

	/// <summary>
	/// Reads only animator layer 0.
	/// </summary>
	private bool CheckCurrentAnimatorState(string name) {
		return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}

	/// <summary>
	/// The sound, muzzle flash and trigger reset run on every instance that calls this; ammo,
	/// damage and flee logic run only on the server.
	/// </summary>
	private void GunShoot() {
		networkAnimator.animator.ResetTrigger("IsAttacking");

		audioSource.clip = musketeerAttackSound;
		audioSource.Play();

		if (muzzleFireEffect.isStopped) {
			muzzleFireEffect.Play();
		}

		if (!isServer) {
			return;
		}

		aiMusketeerReload.ConsumeAmmo();
		Vector3 direction = Vector3.zero;
		// On a bias roll the shot aims at a point aimBiasOffset to the left or right of the shoot
		// point, measured from the body's centre and flattened. With an offset of 0.5 the shot
		// misses sideways by that amount near the muzzle and by more further out.
		if (UnityEngine.Random.Range(0, 10) >= aimBiasProbability) {
			direction = shootPoint.transform.forward;
		}
		else {
			Vector3 rightSide = UnityEngine.Random.Range(0, 2) != 0 ?
				-shootPoint.transform.right : shootPoint.transform.right;

			Vector3 biasOffset = rightSide * aimBiasOffset;

			Vector3 biasPoint = shootPoint.transform.position + biasOffset;

			Vector3 biasDirection = biasPoint - transform.position;
			biasDirection.y = 0;
			direction = biasDirection.normalized;
		}

		GunShootDamage(direction);

		// Running dry right after a shot sends the AI into flee at once instead of waiting for the
		// next CheckFlee tick.
		if (aiMusketeerReload.GetAmmo() <= 0) {
			SetFleeBegin(playerSpot);
		}

		RpcResetAttackTrigger();
	}

	/// <summary>
	/// One raycast up to attackRange; only the first collider hit is affected.
	/// </summary>
	private void GunShootDamage(Vector3 direction) {
		Ray ray = new Ray();
		ray.origin = shootPoint.transform.position;
		ray.direction = direction;

		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, attackRange)) {
			GameObject go = hit.collider.gameObject;
			if (go == null) {
				return;
			}

			PlayerHealth playerHealth = go.GetComponent<PlayerHealth>();
			AIHealth aiHealth = go.GetComponent<AIHealth>();
			WarriorBlock warriorBlock = go.GetComponent<WarriorBlock>();
			GargoyleCure gargoyleCure = go.GetComponent<GargoyleCure>();
			AIGargoyleCure aiGargoyleCure = go.GetComponent<AIGargoyleCure>();

			// Evolve components may replace the base damage before any block or cure test.
			int totalDamage = attackDamage;

			GargoyleEvolve gargoyleEvolve = go.GetComponent<GargoyleEvolve>();
			AIGargoyleEvolve aiGargoyleEvolve = go.GetComponent<AIGargoyleEvolve>();
			if (gargoyleEvolve != null) {
				totalDamage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
			}
			else if (aiGargoyleEvolve != null) {
				totalDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
			}

			// Blocking from this AI's position or an active cure cancels the damage. A true return
			// from TakeDamage counts as a kill for this AI's score.
			if (playerHealth != null && 
				((warriorBlock == null || !warriorBlock.CheckBlocking(transform.position)) &&
				((gargoyleCure == null || !gargoyleCure.CheckCure())))
				) {
				if (playerHealth.TakeDamage(totalDamage)) {
					GetComponent<AIScore>().AddKill();
				}
			}
			else if (aiHealth != null &&
				((warriorBlock == null || !warriorBlock.CheckBlocking(transform.position)) &&
				((aiGargoyleCure == null || !aiGargoyleCure.CheckCure())))
				) {
				if (aiHealth.TakeDamage(totalDamage)) {
					GetComponent<AIScore>().AddKill();
				}
			}
			else if (go.GetComponent<Arrow>() != null) {
				go.GetComponent<Arrow>().SetExpired(); /// Compatibility code with "Arrow"
			}
			else if (go.GetComponent<VenomousArrow>() != null) {
				go.GetComponent<VenomousArrow>().SetExpired(); /// Compatibility code with "VenomousArrow"
			}
			else if (go.GetComponent<Dart>() != null) {
				go.GetComponent<Dart>().SetExpired(); /// Compatibility code with "Dart"
			}
			else if (go.GetComponent<Sling>() != null) {
				go.GetComponent<Sling>().SetExpired(); /// Compatibility code with "Sling"
			}
			else if (go.GetComponent<QuakeTotem>() != null) {
				go.GetComponent<QuakeTotem>().SetExpired(); /// Compatibility code with "QuakeTotem"
			}
			else if (go.GetComponent<FireTotem>() != null) {
				go.GetComponent<FireTotem>().SetExpired(); /// Compatibility code with "FireTotem"
			}
			else if (go.GetComponent<ShockTotem>() != null) {
				go.GetComponent<ShockTotem>().SetExpired(); /// Compatibility code with "ShockTotem"
			}
			else if (go.GetComponent<JokerDuplication>() != null) {
				go.GetComponent<JokerDuplication>().SetExpired(); /// Compatibility code with "JokerDuplication"
			}
			else if (go.GetComponent<PlantGuard>() != null) {
				go.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE); /// Compatibility code with "PlantGuard"
			}
			else if (go.GetComponent<WolfGuard>() != null) {
				go.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE); /// Compatibility code with "WolfGuard"
			}
			else if (go.GetComponent<BearGuard>() != null) {
				go.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE); /// Compatibility code with "BearGuard"
			}
			else if (go.GetComponent<IceSpike>() != null) {
				go.GetComponent<IceSpike>().SetExpired(); /// Compatibility code with "IceSpike"
			}

			// The impact effect is sent for any hit, including blocked or cured ones.
			RpcGunShoot(hit.point);
		}
	}

	[ClientRpc]
	private void RpcGunShoot(Vector3 point) {
		// Each client spawns the impact at the hit point facing the muzzle and removes it after
		// gunFireImpactDestroyDelay.
		GameObject impactGameObject = Instantiate(gunFireImpactInstance, point,
			shootPoint.rotation) as GameObject;
		Destroy(impactGameObject, gunFireImpactDestroyDelay);
	}

	[ClientRpc]
	private void RpcResetAttackTrigger() {
		networkAnimator.animator.ResetTrigger("IsAttacking");
	}

	/// <summary>
	/// The Ammo integer is written with the trigger, so the animator can pick its transition by the
	/// remaining count.
	/// </summary>
	private void Animating() {
		networkAnimator.SetTrigger("IsAttacking");
		networkAnimator.animator.SetInteger("Ammo", aiMusketeerReload.GetAmmo());
	}

	/// <summary>
	/// Clears the lock and stops itself once the AI leaves Attack or the target is gone.
	/// </summary>
	private void CheckAim() {
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null) {
			isTargetLocked = false;

			if (IsInvoking("CheckAim")) {
				CancelInvoke("CheckAim");
			}
			return;
		}

		Vector3 targetDirection = playerSpot.transform.position - transform.position;
		// The ray starts aimOffset toward the target at the muzzle's height; with aimOffset 1 and
		// a target 10 units east, it starts 1 unit east of the AI.
		Vector3 offsetPoint = targetDirection.normalized * aimOffset;

		Vector3 offsetPos = transform.position + offsetPoint;
		offsetPos.y = shootPoint.position.y;

		bool canHitTarget = false;
		Ray ray = new Ray();
		ray.origin = offsetPos;
		ray.direction = targetDirection;

		RaycastHit raycastHit;
		// The lock holds only if the first thing hit within aimCheckRange is the target itself;
		// any obstacle in between clears it.
		if (Physics.Raycast(ray, out raycastHit, aimCheckRange) &&
			playerSpot != null &&
			raycastHit.collider.gameObject == playerSpot
			) {
			canHitTarget = true;
		}
		isTargetLocked = canHitTarget;
	}

	/// <summary>
	/// Starts a flee only from Attack and only for the current target.
	/// </summary>
	public void SetFleeBegin(GameObject gameObj) {
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack) {
			return;
		}
		if (gameObj == playerSpot) {
			aiMotion.SetMotionFlee();
		}
	}

	/// <summary>
	/// Returns to Attack only from Flee, for the current target, and only with ammo left.
	/// </summary>
	public void SetFleeOver(GameObject gameObj) {
		if (aiMotion.GetAIBehavior() != AIBehavior.Flee) {
			return;
		}
		if (gameObj == playerSpot) {
			if (aiMusketeerReload.GetAmmo() > 0) { /// Not necessary but just in case
				aiMotion.SetAIBehavior(AIBehavior.Attack);
			}
		}
	}

	/// <summary>
	/// Casting pauses these checks without cancelling the timer; Patrol cancels it.
	/// </summary>
	private void CheckFlee() {
		if (aiMotion.GetAIBehavior() == AIBehavior.Patrol) {
			if (IsInvoking("CheckFlee")) {
				CancelInvoke("CheckFlee");
			}
			return;
		}
		else if (aiMotion.GetAIBehavior() == AIBehavior.Cast) {
			return;
		}

		if (aiMusketeerReload.GetAmmo() <= 0) {
			if (aiMotion.GetAIBehavior() == AIBehavior.Attack) {
				aiMotion.SetMotionFlee();
			}
		}
		else {
			// With a flee distance of 5, Attack resumes once the squared distance reaches 25, so
			// once the AI is at least 5 units away.
			Vector3 diff = playerSpot.transform.position - transform.position;
			if (aiMotion.GetAIBehavior() == AIBehavior.Flee && diff.sqrMagnitude >=
				checkFleeMinDistance * checkFleeMinDistance) {
				aiMotion.SetAIBehavior(AIBehavior.Attack);
			}
		}
	}

	public bool GetTargetLocked() {
		return isTargetLocked;
	}

	/// <summary>
	/// The distance is squared at use in CheckFlee, so callers pass plain units.
	/// </summary>
	public void SetFleeMinDistance(float distance) {
		checkFleeMinDistance = distance;
	}

	/// <summary>
	/// Only the first summon type found on the target decides. It is ignored when expired or when
	/// its owner string equals this AI's name.
	/// </summary>
	private bool CheckSummonsIgnore() {
		bool ignore = false;

		QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem>();
		FireTotem fireTotem = playerSpot.GetComponent<FireTotem>();
		ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem>();
		JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication>();
		PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard>();
		WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard>();
		BearGuard bearGuard = playerSpot.GetComponent<BearGuard>();

		if (quakeTotem != null) { /// Compatibility code with "QuakeTotem"
			ignore = quakeTotem.GetExpired() || quakeTotem.GetOwner() ==
				gameObject.name; // Need this to compare object names, don't change unless you need to
		}
		else if (fireTotem != null) { /// Compatibility code with "FireTotem"
			ignore = fireTotem.GetExpired() || fireTotem.GetOwner() ==
				gameObject.name; // Need this to compare object names, don't change unless you need to
		}
		else if (shockTotem != null) { /// Compatibility code with "ShockTotem"
			ignore = shockTotem.GetExpired() || shockTotem.GetOwner() ==
				gameObject.name; // Need this to compare object names, don't change unless you need to
		}
		else if (jokerDuplication != null) { /// Compatibility code with "JokerDuplication"
			ignore = jokerDuplication.GetExpired() || jokerDuplication.GetOwner() ==
				gameObject.name; // Need this to compare object names, don't change unless you need to
		}
		else if (plantGuard != null) { /// Compatibility code with "PlantGuard"
			ignore = plantGuard.GetExpired() || plantGuard.GetOwner() ==
				gameObject.name; // Need this to compare object names, don't change unless you need to
		}
		else if (wolfGuard != null) { /// Compatibility code with "WolfGuard"
			ignore = wolfGuard.GetExpired() || wolfGuard.GetOwner() ==
				gameObject.name; // Need this to compare object names, don't change unless you need to
		}
		else if (bearGuard != null) { /// Compatibility code with "BearGuard"
			ignore = bearGuard.GetExpired() || bearGuard.GetOwner() ==
				gameObject.name; // Need this to compare object names, don't change unless you need to
		}

		return ignore;
	}
}
