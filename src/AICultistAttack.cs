/*
 * Server-side targeting and melee logic for an AI cultist. SetSpot is called while patrolling and
 * does these steps: it stores the spotted object and its components in shared fields, switches to
 * Attack, starts the repeating CheckFlee, and for a player target asks the totem component for the
 * current skill slot to start its cast checks. SetAttack is fed by the detect trigger. It starts
 * CheckLock and fires the attack animation; CultHit then damages players in a cone and expires
 * summons that belong to others. Update halts or resumes the NavMeshAgent and drops back to Patrol
 * when the target dies, cloaks or becomes an ignored summon.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AICultistAttack : NetworkBehaviour
{
	public AudioClip cultistAttackSound;
	public int attackDamage;
	public float attackRadius;
	/// <summary>
	/// Full width of the hit cone in degrees: CultHit accepts targets within half of it on either
	/// side of forward, so 90 means 45 degrees each way.
	/// </summary>
	public float attackAngle;
	public float curseDuration;
	/// <summary>
	/// Period of both the CheckLock and CheckFlee repeats.
	/// </summary>
	public float lockCheckInterval;
	/// <summary>
	/// Chance out of ten that a Monster-tagged object is taken as a target, because it is compared
	/// with Random.Range(0, 10), which yields 0 to 9. For example, 3 accepts about 30% of calls, 10
	/// or more accepts all, and 0 or less accepts none.
	/// </summary>
	public int monsterSpotProbability;
	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private NavMeshAgent navMeshAgent;
	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private AICultistQuakeTotem aiCultistQuakeTotem;
	private AICultistFireTotem aiCultistFireTotem;
	private AICultistShockTotem aiCultistShockTotem;
	/// <summary>
	/// True while CheckLock finds the target inside attackRadius; Update keeps the agent stopped
	/// while it holds.
	/// </summary>
	private bool isTargetLocked;
	/// <summary>
	/// Current target, either a player or a Monster-tagged summon; it is replaced only through
	/// SetSpot while patrolling.
	/// </summary>
	private GameObject playerSpot;
	private PlayerEffect playerSpotEffect;
	private AIEffect aiSpotEffect;
	private AssassinCloak assassinCloak;
	private AIAssassinCloak aiAssassinCloak;
	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		navMeshAgent = GetComponent<NavMeshAgent> ();
		aiMotion = GetComponent<AIMotion> ();
		aiEffect = GetComponent<AIEffect> ();
		aiSkill = GetComponent<AISkill> ();
		aiCultistQuakeTotem = GetComponent<AICultistQuakeTotem> ();
		aiCultistFireTotem = GetComponent<AICultistFireTotem> ();
		aiCultistShockTotem = GetComponent<AICultistShockTotem> ();
		isTargetLocked = false;
	}
	[ServerCallback]
	void Update()
	{
		if (!NetworkServer.active)
			return;
		// Keeps the motion attack flag equal to whether animator layer 0 is in the Attack state.
		aiMotion.SetMotionAttack (CheckCurrentAnimatorState ("Attack"));
		// The agent stays halted while locked on, while casting and while any totem animation
		// plays, so the cultist does not slide during these.
		if (isTargetLocked || aiMotion.GetAIBehavior () == AIBehavior.Cast || CheckCurrentAnimatorState ("QuakeTotem") || CheckCurrentAnimatorState ("FireTotem") || CheckCurrentAnimatorState ("ShockTotem"))
			aiMotion.StopNavMeshAgent ();
		else
			aiMotion.ResumeNavMeshAgent ();
		// The checks below only run during Attack or Flee. While fleeing they can still reset to
		// Patrol, but the destination is set only in Attack.
		if (aiMotion.GetAIBehavior () != AIBehavior.Attack && aiMotion.GetAIBehavior () != AIBehavior.Flee)
			return;
		// Checks run in this order: own death, target death, a missing target or an ignored
		// summon, then a cloaked target. The first one that matches returns to Patrol, and chasing
		// happens only if none match.
		if (aiEffect.CheckDead ())
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		else if (playerSpotEffect != null && playerSpotEffect.CheckDead ())
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		else if (aiSpotEffect != null && aiSpotEffect.CheckDead ())
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		else if (playerSpot == null || playerSpot != null && playerSpot.CompareTag ("Monster") && CheckSummonsIgnore ())
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		else if (assassinCloak != null && assassinCloak.CheckCloaking () || aiAssassinCloak != null && aiAssassinCloak.CheckCloaking ())
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		else if (aiMotion.GetAIBehavior () == AIBehavior.Attack)
			navMeshAgent.SetDestination (playerSpot.transform.position);
	}
	void OnTriggerStay(Collider other)
	{
	}
	/// <summary>
	/// Has no effect unless the cultist is patrolling, so a new sighting never replaces a target in
	/// the middle of an attack.
	/// </summary>
	public void SetSpot(GameObject spotGO)
	{
		if (aiMotion.GetAIBehavior () != AIBehavior.Patrol)
			return;
		// Component lookups are redone only when the target object changes; a repeated sighting
		// reuses the cached references.
		if (playerSpot != spotGO) {
			playerSpot = spotGO;
			playerSpotEffect = spotGO.GetComponent<PlayerEffect> ();
			aiSpotEffect = spotGO.GetComponent<AIEffect> ();
			assassinCloak = spotGO.GetComponent<AssassinCloak> ();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak> ();
		}
		if (playerSpotEffect != null && playerSpotEffect.CheckDead ())
			return;
		if (aiSpotEffect != null && aiSpotEffect.CheckDead ())
			return;
		// Monster targets must pass the probability roll on each sighting and must not be an
		// expired summon or one owned by this cultist.
		if (playerSpot != null && playerSpot.CompareTag ("Monster")) {
			if (Random.Range (0, 10) >= monsterSpotProbability)
				return;
			if (CheckSummonsIgnore ())
				return;
		}
		if (assassinCloak != null && assassinCloak.CheckCloaking () || aiAssassinCloak != null && aiAssassinCloak.CheckCloaking ())
			return;
		aiMotion.SetAIBehavior (AIBehavior.Attack);
		// Only one CheckFlee repeat runs at a time; it starts with no delay.
		if (!IsInvoking ("CheckFlee"))
			InvokeRepeating ("CheckFlee", 0.0f, lockCheckInterval);
		// Only player targets lead to a skill check, and a skill slot other than the three handled
		// here starts no totem checks.
		if (playerSpot.CompareTag ("Player"))
			switch (aiSkill.GetSkillSlot ()) {
			case Constants.SKILL_SLOT_ZERO:
				aiCultistQuakeTotem.CheckCastQuakeTotem ();
				break;
			case Constants.SKILL_SLOT_ONE:
				aiCultistFireTotem.CheckCastFireTotem ();
				break;
			case Constants.SKILL_SLOT_TWO:
				aiCultistShockTotem.CheckCastShockTotem ();
				break;
		}
	}
	/// <summary>
	/// Acts only when the object in range is the current target and the cultist is in Attack; other
	/// objects entering the trigger are ignored.
	/// </summary>
	public void SetAttack(GameObject attackGO)
	{
		if (aiMotion.GetAIBehavior () != AIBehavior.Attack)
			return;
		if (attackGO == playerSpot) {
			if (!IsInvoking ("CheckLock"))
				InvokeRepeating ("CheckLock", 0.0f, lockCheckInterval);
			// An attack starts only from Idle or Move, so a swing already in progress is not
			// restarted. Stun blocks the attack, while cramp only blocks turning toward the
			// target.
			if (CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move")) {
				if (!aiEffect.CheckStun ()) {
					// The direction keeps the height difference, so LookRotation can tilt the
					// cultist up or down.
					Vector3 turnTarget = playerSpot.transform.position - transform.position;
					if (!aiEffect.CheckCramp ())
						transform.rotation = Quaternion.LookRotation (turnTarget);
					Animating ();
					aiMotion.SetMotionAttack (true);
				}
			}
		}
	}
	/// <summary>
	/// Only looks at animator layer 0.
	/// </summary>
	bool CheckCurrentAnimatorState(string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}
	void Animating()
	{
		networkAnimator.SetTrigger ("IsAttacking");
	}
	/// <summary>
	/// Runs on every instance: it resets the trigger and plays the sound locally, and only the
	/// server goes on to apply hits.
	/// </summary>
	void CultHit()
	{
		networkAnimator.animator.ResetTrigger ("IsAttacking");
		if (aiEffect.CheckDead ())
			return;
		audioSource.clip = cultistAttackSound;
		audioSource.Play ();
		if (!isServer)
			return;
		bool isAttackHit = false;
		Collider[] enemies = Physics.OverlapSphere (transform.position, attackRadius);
		for (int i = 0; i < enemies.Length; i++) {
			// OverlapSphere also returns the cultist's own collider, which is skipped here.
			if (enemies[i].gameObject != gameObject) {
				Vector3 enemyDirection = enemies [i].transform.position - transform.position;
				// The angle is measured to each collider's transform position, not to its bounds.
				if (Vector3.Angle (transform.forward, enemyDirection) < attackAngle / 2.0f) {
					if (enemies [i].CompareTag ("Player")) {
						CultistHit (enemies [i].gameObject);
						isAttackHit = true;
					} else if (enemies [i].CompareTag ("Monster"))
						CheckSummons (enemies [i].gameObject);
				}
			}
		}
		// After a landed hit, both repeats are restarted with zero delay, so flee and lock states
		// are checked again at once.
		if (isAttackHit) {
			if (IsInvoking ("CheckFlee"))
				CancelInvoke ("CheckFlee");
			InvokeRepeating ("CheckFlee", 0.0f, lockCheckInterval);
			if (IsInvoking ("CheckLock"))
				CancelInvoke ("CheckLock");
			InvokeRepeating ("CheckLock", 0.0f, lockCheckInterval);

			RpcResetAttackTrigger ();
		}
	}
	/// <summary>
	/// The totem chain expires a totem only when its owner name differs from this cultist's name.
	/// The second chain is separate and expires any duplication or guard summon whatever its owner.
	/// </summary>
	void CheckSummons(GameObject checkObj)
	{
		if (checkObj == null)
			return;
		QuakeTotem quakeTotem = checkObj.GetComponent<QuakeTotem> ();
		FireTotem fireTotem = checkObj.GetComponent<FireTotem> ();
		ShockTotem shockTotem = checkObj.GetComponent<ShockTotem> ();
		if (quakeTotem != null && gameObject.name != quakeTotem.GetOwner ())
			quakeTotem.SetExpired ();
		else if (fireTotem != null && gameObject.name != fireTotem.GetOwner ())
			fireTotem.SetExpired ();
		else if (shockTotem != null && gameObject.name != shockTotem.GetOwner ())
			shockTotem.SetExpired ();
		if (checkObj.GetComponent<JokerDuplication> () != null)
			checkObj.GetComponent<JokerDuplication> ().SetExpired ();
		else if (checkObj.GetComponent<PlantGuard> () != null)
			checkObj.GetComponent<PlantGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		else if (checkObj.GetComponent<WolfGuard> () != null)
			checkObj.GetComponent<WolfGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
		else if (checkObj.GetComponent<BearGuard> () != null)
			checkObj.GetComponent<BearGuard> ().SetExpired ((int)EnumSet.SummonChange.CHANGE);
	}
	/// <summary>
	/// A cure blocks the hit entirely. Otherwise the damage may be changed by the target's evolve
	/// component. If TakeDamage returns true, the kill is credited to this cultist; if not, a curse
	/// is applied instead. For example, a target that survives 20 damage gets cursed for
	/// curseDuration.
	/// </summary>
	void CultistHit(GameObject takeDamagePlayer)
	{
		GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure> ();
		AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure> ();
		if (gargoyleCure != null && gargoyleCure.CheckCure () || aiGargoyleCure != null && aiGargoyleCure.CheckCure ())
			return;
		PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth> ();
		AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth> ();
		PlayerEffect playerEffect = takeDamagePlayer.GetComponent<PlayerEffect> ();
		// This local aiEffect hides the field and refers to the target, not the cultist.
		AIEffect aiEffect = takeDamagePlayer.GetComponent<AIEffect> ();
		int damage = attackDamage;
		GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve> ();
		AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve> ();
		if (gargoyleEvolve != null)
			damage = gargoyleEvolve.CheckGetEvolveDamage (true, attackDamage);
		else if (aiGargoyleEvolve != null)
			damage = aiGargoyleEvolve.CheckGetEvolveDamage (true, attackDamage);
		if (playerHealth != null && playerHealth.TakeDamage (damage))
			GetComponent<AIScore> ().AddKill ();
		else if (aiHealth != null && aiHealth.TakeDamage (damage))
			GetComponent<AIScore> ().AddKill ();
		else if (playerEffect != null)
			playerEffect.SetCurse (curseDuration);
		else
			aiEffect.SetCurse (curseDuration);
		// The target is sent to clients by name and found again there with GameObject.Find, so the
		// name has to identify a single object.
		RpcCultistHit (takeDamagePlayer.name);
	}
	[ClientRpc]
	void RpcCultistHit(string name)
	{
		GameObject targetGO = GameObject.Find (name);
		if (targetGO == null)
			return;
		PlayerHealth playerHealth = targetGO.GetComponent<PlayerHealth> ();
		AIHealth aiHealth = targetGO.GetComponent<AIHealth> ();
		if (playerHealth != null)
			playerHealth.PlayHitSound ();
		else if (aiHealth != null)
			aiHealth.PlayHitSound ();
	}
	/// <summary>
	/// Uses squared distance: with an attackRadius of 2, the target is locked while sqrMagnitude is
	/// below 4. When the target leaves that range or the behavior leaves Attack, the repeat cancels
	/// itself, and SetAttack or a landed hit starts it again.
	/// </summary>
	void CheckLock()
	{
		if (aiMotion.GetAIBehavior () != AIBehavior.Attack) {
			isTargetLocked = false;
			if (IsInvoking ("CheckLock"))
				CancelInvoke ("CheckLock");
		} else {
			if ((playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius) {
				isTargetLocked = true;
			} else {
				isTargetLocked = false;
				if (IsInvoking ("CheckLock"))
					CancelInvoke ("CheckLock");
			}
		}
	}
	/// <summary>
	/// Stops itself when the cultist is in Patrol and skips its tick while casting. With a target
	/// above half health that is cursed, Attack turns into flee. With an uncursed target, or one at
	/// half health or below, Flee returns to Attack. For example, a cursed target at 0.8 health
	/// causes a flee, and one at 0.4 health is attacked.
	/// </summary>
	void CheckFlee()
	{
		if (aiMotion.GetAIBehavior () == AIBehavior.Patrol) {
			if (IsInvoking ("CheckFlee"))
				CancelInvoke ("CheckFlee");
			return;
		}
		if (aiMotion.GetAIBehavior () == AIBehavior.Cast)
			return;
		PlayerHealth playerHealth = playerSpot.GetComponent<PlayerHealth> ();
		AIHealth aiHealth = playerSpot.GetComponent<AIHealth> ();
		PlayerEffect playerEffect = playerSpot.GetComponent<PlayerEffect> ();
		AIEffect aiEffect = playerSpot.GetComponent<AIEffect> ();
		// A target with neither health component falls into the else branch, which returns from
		// Flee to Attack.
		if (playerHealth != null && playerHealth.GetHealthScale () > 0.5f || aiHealth != null && aiHealth.GetHealthScale () > 0.5f) {
			if (playerEffect != null && playerEffect.CheckCurse () || aiEffect != null && aiEffect.CheckCurse ()) {
				if (aiMotion.GetAIBehavior () == AIBehavior.Attack)
					aiMotion.SetMotionFlee ();
			} else {
				if (aiMotion.GetAIBehavior () == AIBehavior.Flee)
					aiMotion.SetAIBehavior (AIBehavior.Attack);
			}
		} else {
			if (aiMotion.GetAIBehavior () == AIBehavior.Flee)
				aiMotion.SetAIBehavior (AIBehavior.Attack);
		}
	}
	[ClientRpc]
	void RpcResetAttackTrigger()
	{
		networkAnimator.animator.ResetTrigger ("IsAttacking");
	}
	/// <summary>
	/// Returns true when the targeted summon has expired or is owned by this cultist; the first
	/// summon component found decides. A Monster with none of these components gives false and
	/// stays a valid target.
	/// </summary>
	bool CheckSummonsIgnore()
	{
		bool checkResult = false;
		QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem> ();
		FireTotem fireTotem = playerSpot.GetComponent<FireTotem> ();
		ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem> ();
		JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication> ();
		PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard> ();
		WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard> ();
		BearGuard bearGuard = playerSpot.GetComponent<BearGuard> ();
		if (quakeTotem != null)
			checkResult = quakeTotem.GetExpired() || quakeTotem.GetOwner () == gameObject.name;
		else if (fireTotem != null)
			checkResult = fireTotem.GetExpired() || fireTotem.GetOwner () == gameObject.name;
		else if (shockTotem != null)
			checkResult = shockTotem.GetExpired() || shockTotem.GetOwner () == gameObject.name;
		else if (jokerDuplication != null)
			checkResult = jokerDuplication.GetExpired() || jokerDuplication.GetOwner () == gameObject.name;
		else if (plantGuard != null)
			checkResult = plantGuard.GetExpired() || plantGuard.GetOwner () == gameObject.name;
		else if (wolfGuard != null)
			checkResult = wolfGuard.GetExpired() || wolfGuard.GetOwner () == gameObject.name;
		else if (bearGuard != null)
			checkResult = bearGuard.GetExpired() || bearGuard.GetOwner () == gameObject.name;
		return checkResult;
	}
}
