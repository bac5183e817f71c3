/*
 * Runs a mage monster's server-side targeting and basic ranged attack. Trigger volumes on child
 * objects report candidates. SetSpot, called only while patrolling, adopts a target, switches to
 * Attack and, for player-tagged targets, starts the spell check of whichever skill component
 * matches the skill slot. SetAttack starts a repeating raycast, CheckAim, that keeps
 * isTargetLocked current. When the target is locked and the mage is in Idle or Move, it faces the
 * target and fires the "IsAttacking" trigger. CastSpell plays the sound and, on the server, spawns
 * an owned fire bolt. Update stops or resumes navigation each frame and drops back to Patrol when
 * the mage or its target dies, the target cloaks, or the target is an ignored summon.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMageAttack : NetworkBehaviour
{
	public AudioClip mageAttackSound;
	public GameObject fireBolt;
	public Transform shootPoint;
	/// <summary>
	/// Maximum distance of the aiming raycast in CheckAim; a target farther away is never locked.
	/// </summary>
	public float aimCheckRange;
	public float aimCheckInterval;
	/// <summary>
	/// Distance from the mage's own position, along the direction to the target, at which the
	/// aiming ray starts.
	/// </summary>
	public float aimOffset;
	/// <summary>
	/// Compared against Random.Range(0, 10), so a value of 3 accepts a Monster-tagged target on 3
	/// of every 10 SetSpot calls; 0 never accepts and 10 always passes this roll.
	/// </summary>
	public int monsterSpotProbability;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private NavMeshAgent navMeshAgent;

	private AIMotion aiMotion;
	private AIEffect aiEffect;
	private AISkill aiSkill;
	private AIMageFireBall aiMageFireBall;
	private AIMageLightning aiMageLightning;
	private AIMageFrost aiMageFrost;

	/// <summary>
	/// Written only by CheckAim and read by Update, SetAttack and the fire ball skill through
	/// GetTargetLocked; while true, Update keeps the nav agent stopped.
	/// </summary>
	private bool isTargetLocked;

	// Player spot
	private GameObject playerSpot;
	/// <summary>
	/// The four fields below are the target's components, looked up again only when SetSpot sees a
	/// different target; each stays null when the target lacks that component.
	/// </summary>
	private PlayerEffect playerSpotEffect;
	private AIEffect aiSpotEffect;
	private AssassinCloak assassinCloak;
	private AIAssassinCloak aiAssassinCloak;

    // Net
    public override void PreStartClient()
	{
		// Components are looked up once here; the rest of the class uses them without null checks.
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		navMeshAgent = GetComponent<NavMeshAgent>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();
		aiMageFireBall = GetComponent<AIMageFireBall>();
		aiMageLightning = GetComponent<AIMageLightning>();
		aiMageFrost = GetComponent<AIMageFrost>();
		isTargetLocked = false;
	}
    /// <summary>
    /// Together with the NetworkServer.active check, this limits the whole Update to the server.
    /// </summary>
    [ServerCallback]

    private void Update()
    {
        if (!NetworkServer.active) return;

        // motion attack
        aiMotion.SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // stop nav
        if (isTargetLocked || aiMotion.GetAIBehavior() == AIBehavior.Cast || CheckCurrentAnimatorState("FireBall") || CheckCurrentAnimatorState("Lightning") || CheckCurrentAnimatorState("Frosting"))
            aiMotion.StopNavMeshAgent();
        else
            aiMotion.ResumeNavMeshAgent();

        // check spot
		if (aiMotion.GetAIBehavior() == AIBehavior.Attack || aiMotion.GetAIBehavior() == AIBehavior.Flee) 
		{
			// self
			if (aiEffect.CheckDead())
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else if (playerSpotEffect != null && playerSpotEffect.CheckDead())
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
				aiMotion.SetAIBehavior(AIBehavior.Patrol);

			// target
			else if (playerSpot == null || (playerSpot != null && playerSpot.tag == "Monster" && CheckSummonsIgnore()))
				aiMotion.SetAIBehavior(AIBehavior.Patrol);
			else if ((assassinCloak != null && assassinCloak.CheckCloaking()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking()))
				aiMotion.SetAIBehavior(AIBehavior.Patrol);

			// rotate
			else if (aiMotion.GetAIBehavior() == AIBehavior.Attack)
			{
				// there is agent, using agent
				navMeshAgent.SetDestination(playerSpot.transform.position);
			}
		} 
    }

    private void OnTriggerStay(Collider other)
    {
	}

    /// <summary>
    /// Returns early unless the mage is patrolling, so once it is attacking or fleeing its target
    /// does not change until Update returns it to Patrol.
    /// </summary>
    public void SetSpot(GameObject spotGO)
    {
		if (aiMotion.GetAIBehavior() != AIBehavior.Patrol)
			return;
		if (playerSpot != spotGO)
		{
			playerSpot = spotGO;
			playerSpotEffect = spotGO.GetComponent<PlayerEffect>();
			aiSpotEffect = spotGO.GetComponent<AIEffect>();
			assassinCloak = spotGO.GetComponent<AssassinCloak>();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak>();
		}
		// A dead target is still stored in playerSpot, but the behaviour stays Patrol.
		if (playerSpotEffect != null && playerSpotEffect.CheckDead())
			return;
		if (aiSpotEffect != null && aiSpotEffect.CheckDead())
			return;
		if (playerSpot != null && playerSpot.tag == "Monster") 
		{
			// Random.Range with ints returns 0 to 9; with monsterSpotProbability 4, rolls 0 to 3
			// go on and 4 to 9 reject the monster, and own or expired summons are always rejected.
			if (UnityEngine.Random.Range (0, 10) >= monsterSpotProbability || CheckSummonsIgnore ())
				return;
		}
		if ((assassinCloak != null && assassinCloak.CheckCloaking ()) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking ()))
				return;
		// Attack is set before any spell check starts, because the spell components cancel their
		// repeating checks while the behaviour is Patrol.
		aiMotion.SetAIBehavior(AIBehavior.Attack); // attack
		if (playerSpot.tag == "Player") // only cast spell for players
		{
			int slot = aiSkill.GetSkillSlot();
			// Only these three slot values start a spell; any other slot leaves the mage on basic
			// attacks.
			if (slot == (int)AIMageSkillSlot.FIREBALL)
				aiMageFireBall.CheckCastFireBall(playerSpot);
			else if (slot == (int)AIMageSkillSlot.LIGHTNING)
				aiMageLightning.CheckCastLightning(playerSpot);
			else if (slot == (int)AIMageSkillSlot.FROST)
				aiMageFrost.CheckCastFrost(playerSpot);
		}
	}


	/// <summary>
	/// Ignored unless in Attack and the reported object is the current target, so other bodies in
	/// the attack volume only matter if they are the target.
	/// </summary>
	public void SetAttack(GameObject attackGO)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
			return;

		if (attackGO == playerSpot) 
		{
			// auto aim and shoot
			if (!IsInvoking("CheckAim")) 
				InvokeRepeating("CheckAim", 0f, aimCheckInterval);
			// The lock comes from the latest CheckAim run, so the first attack can only start on a
			// later trigger call after the invoke has run.
			if (isTargetLocked) 
			{
				// Limiting attacks to Idle and Move keeps an attack or spell animation from being
				// restarted.
				if (CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move")) // check whether it is proper state to attack
				{
					if (!aiEffect.CheckStun()) // check stun
					{
						Vector3 dir = playerSpot.transform.position - transform.position;
						// Cramp only prevents turning toward the target; the attack still fires in
						// the current facing.
						if (!aiEffect.CheckCramp()) // check cramp
							transform.rotation = Quaternion.LookRotation(dir);
						Animating();
						// Update overwrites this flag each frame from whether the animator is in
						// the "Attack" state.
						aiMotion.SetMotionAttack(true);
					}
				}
			}
		}
	}

    /// <summary>
    /// Check animator state.
    /// </summary>
    private bool CheckCurrentAnimatorState(string name)
	{
		// Only base layer 0 is checked.
		if (networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name))
			return true;
		return false;
	}

	private void Animating()
	{
		// Set through the NetworkAnimator so the trigger also reaches clients.
		networkAnimator.SetTrigger("IsAttacking");
	}

	private void CastSpell()
	{
		// Resetting the trigger stops a trigger set again during this attack from starting another
		// swing right after.
		networkAnimator.animator.ResetTrigger("IsAttacking");
		audioSource.clip = mageAttackSound;
		audioSource.Play();
		// instantiate
		if (!isServer)
			return;
		// Only the server spawns the bolt; the sound above plays on every instance that runs this
		// method.
		GameObject clone = Instantiate(fireBolt, shootPoint.position, shootPoint.rotation) as GameObject;
		FireBolt script = clone.GetComponent<FireBolt>();
		// Ownership is recorded by this object's name, the same kind of name comparison
		// CheckSummonsIgnore uses.
		script.SetOwner(transform.name);
		NetworkServer.Spawn(clone);
	}

	/// <summary>
	/// Cancels its own repeating invoke and clears the lock once the mage leaves Attack or loses
	/// its target; SetAttack starts it again when needed.
	/// </summary>
	private void CheckAim()
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack || playerSpot == null) 
		{
			isTargetLocked = false;
			if (IsInvoking("CheckAim"))
				CancelInvoke("CheckAim");
			return;
		}
		Vector3 dir = playerSpot.transform.position - transform.position;
		Vector3 offset = dir.normalized * aimOffset;
		// Example: with aimOffset 1 and the target 5 units straight ahead, the ray starts 1 unit
		// ahead of the mage, lifted to the shoot point's height, and points at the target.
		Vector3 point = transform.position + offset;
		point.y = shootPoint.position.y;
		Ray ray = new Ray(point, dir); // check from shoot point
		RaycastHit hit;
		bool isLocked = false;
		// The lock holds only when the first collider hit within aimCheckRange belongs to the
		// target object itself, so any obstacle in between, or a target out of range, clears it.
		if (Physics.Raycast(ray, out hit, aimCheckRange) && playerSpot != null) 
		{
			GameObject collideObj = hit.collider.gameObject;
			if (collideObj == playerSpot)
				isLocked = true;
		}
		isTargetLocked = isLocked;
	}

	/// <summary>
	/// Flight begins only from Attack and only for the current target; other players in the flee
	/// volume are ignored.
	/// </summary>
	public void SetFleeBegin(GameObject gameObj)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Attack)
			return;
		if (gameObj == playerSpot)
		{
			aiMotion.SetMotionFlee();
		}
	}

	/// <summary>
	/// Returns from Flee to Attack when the current target leaves the flee volume.
	/// </summary>
	public void SetFleeOver(GameObject gameObj)
	{
		if (aiMotion.GetAIBehavior() != AIBehavior.Flee)
			return;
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
	/// Checks whether summons owner is same as myself.
	/// This is used for ignoring target when owners are same
	/// e.g. owner: Gargoyle, summons: QuakeTotem. There are also AIGargoyle and AIQuakeTotem which are used for AI character.
	/// </summary>
	/// <returns><c>true</c>, if summons ignore was checked, <c>false</c> otherwise.</returns>
	private bool CheckSummonsIgnore()
	{
		// The components are checked in the order listed and the first one present decides. A
		// summon is ignored when it has expired or when its owner name equals this object's name.
		// Anything without these components returns false. playerSpot must be non-null, and both
		// callers check this first.
		bool isIgnore = false;
		QuakeTotem quakeTotemComponent = playerSpot.GetComponent<QuakeTotem>();
		FireTotem fireTotemComponent = playerSpot.GetComponent<FireTotem>();
		ShockTotem shockTotemComponent = playerSpot.GetComponent<ShockTotem>();
		JokerDuplication jokerDuplicationComponent = playerSpot.GetComponent<JokerDuplication>();
		PlantGuard plantGuardComponent = playerSpot.GetComponent<PlantGuard>();
		WolfGuard wolfGuardComponent = playerSpot.GetComponent<WolfGuard>();
		BearGuard bearGuardComponent = playerSpot.GetComponent<BearGuard>();
		if (quakeTotemComponent != null)
			isIgnore = quakeTotemComponent.GetExpired() || quakeTotemComponent.GetOwner() == gameObject.name;
		else if (fireTotemComponent != null)
			isIgnore = fireTotemComponent.GetExpired() || fireTotemComponent.GetOwner() == gameObject.name;
		else if (shockTotemComponent != null)
			isIgnore = shockTotemComponent.GetExpired() || shockTotemComponent.GetOwner() == gameObject.name;
		else if (jokerDuplicationComponent != null)
			isIgnore = jokerDuplicationComponent.GetExpired() || jokerDuplicationComponent.GetOwner() == gameObject.name;
		else if (plantGuardComponent != null)
			isIgnore = plantGuardComponent.GetExpired() || plantGuardComponent.GetOwner() == gameObject.name;
		else if (wolfGuardComponent != null)
			isIgnore = wolfGuardComponent.GetExpired() || wolfGuardComponent.GetOwner() == gameObject.name;
		else if (bearGuardComponent != null)
			isIgnore = bearGuardComponent.GetExpired() || bearGuardComponent.GetOwner() == gameObject.name;
		return isIgnore;
	}
    #region UNet Command

    /// <summary>
    /// UNet requires this function even it is blank.
    /// </summary>
    private void UNetVersion()
    {
    }

    /// <summary>
    /// Returning false writes no state for this behaviour; OnDeserialize below reads nothing to
    /// match.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    #endregion
}
