/*
 * Turns the local player's pointer input into movement, basic attacks and the skill in the
 * selected slot. Each frame, CheckInput advances skillTimer, updates the cooldown display and
 * reads press, hold and release. A press near the player with the skill ready arms isPreSkill, and
 * a press on another player or monster sets isTargetTouch. Holding or dragging then fires the
 * slot-one or slot-two skill, while release fires slot zero or a basic attack. A skill starts when
 * skillTimer is set to 0, which the per-slot Set methods treat as their trigger.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MusketeerController : NetworkBehaviour
{
	public ParticleSystem dirGuideParticleSystem;

	public float rayLength;

	public float targetTouchRadius;

	public float preSkillWithinRadius;

	public float preSkillHoldInterval;

	public float preSkillDragLength;

	public float punchInterval;
	
	public float manualReloadInterval;

	public float burstInterval;

	private Animator animator;

	private PlayerSkill playerSkill;

	private PlayerEffect playerEffect;

	private PlayerMotion playerMotion;

	private MusketeerAttack musketeerAttack;

	private MusketeerReload musketeerReload;

	private MusketeerPunch musketeerPunch;

	private MusketeerManualReload musketeerManualReload;

	private MusketeerBurst musketeerBurst;

	private float idleTimer;

	private float skillTimer;

	private float holdTimer;

	private int groundMask;

	private bool isPreSkill;

	private bool isTargetTouch;

	public override void PreStartClient()
	{
		animator = GetComponent<Animator>();
		playerSkill = GetComponent<PlayerSkill>();
		playerEffect = GetComponent<PlayerEffect>();
		playerMotion = GetComponent<PlayerMotion>();
		musketeerAttack = GetComponent<MusketeerAttack>();
		musketeerReload = GetComponent<MusketeerReload>();
		musketeerPunch = GetComponent<MusketeerPunch>();
		musketeerManualReload = GetComponent<MusketeerManualReload>();
		musketeerBurst = GetComponent<MusketeerBurst>();

		// Starting the timer at punchInterval makes the slot-zero skill usable at once.
		skillTimer = punchInterval;
		groundMask = LayerMask.GetMask("Ground");
	}

	private void Update()
	{
		if (isLocalPlayer)
		{
			CheckInput();
		}
	}

	private void CheckInput()
	{
		Vector3 motionDir = Vector3.zero;
		bool isMove = false;
		bool isAttack = false;
		bool isPreSkillDirAction = false;

		int skillSlot = playerSkill.GetSkillSlot();

		skillTimer += Time.deltaTime;
		// The displayed cooldown uses punchInterval for slot zero, manualReloadInterval for slot
		// one, and burstInterval for any other slot.
		playerSkill.SetSkillCoolDownEffect(
			skillTimer,
			(skillSlot == Constants.SKILL_SLOT_ZERO) ? punchInterval : ((skillSlot == Constants.SKILL_SLOT_ONE) ? manualReloadInterval : burstInterval));

		// Stun or death cancels any armed press and hides the direction guide. The early return
		// also skips this frame's motion, attack, reload and skill updates.
		if (playerEffect.CheckStun() || playerEffect.CheckDead())
		{
			isPreSkill = false;
			isTargetTouch = false;

			if (dirGuideParticleSystem.isPlaying)
			{
				dirGuideParticleSystem.Stop();
				dirGuideParticleSystem.Clear();
			}

			return;
		}
		else if (Input.GetMouseButtonDown(0))
		{
			Vector3 point = GetTouchPosition();
			// GetPlayerToTouchTarget returns the zero vector when no player or monster lies within
			// targetTouchRadius of the point.
			isTargetTouch = (GetPlayerToTouchTarget(point) != Vector3.zero);
			// Example: with preSkillWithinRadius 2 and slot zero ready, a press 1.5 units away
			// arms the skill (2.25 < 4), while a press 3 units away does not.
			isPreSkill =
				(((skillSlot == Constants.SKILL_SLOT_ZERO) && skillTimer >= punchInterval) ||
				((skillSlot == Constants.SKILL_SLOT_ONE) && skillTimer >= manualReloadInterval) ||
				((skillSlot == Constants.SKILL_SLOT_TWO) && skillTimer >= burstInterval)) &&
				GetPlayerToTouch(point).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
			holdTimer = 0f;
		}
		else if (Input.GetMouseButton(0))
		{
			Vector3 playerToTouch = GetPlayerToTouch(GetTouchPosition());

			// The player turns toward the pointer only in the Idle, Move, Reload or Burst states;
			// otherwise motionDir stays zero.
			motionDir =
				(CheckCurrentAnimatorState("Idle") ||
				CheckCurrentAnimatorState("Move") ||
				CheckCurrentAnimatorState("Reload") ||
				CheckCurrentAnimatorState("Burst")) ? playerToTouch : motionDir;

			// Moving needs the pointer outside the pre-skill radius, no armed skill or target, and
			// the Idle, Move or Reload state, so Burst allows turning but not moving.
			isMove =
				playerToTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius &&
				!isPreSkill &&
				!isTargetTouch &&
				(CheckCurrentAnimatorState("Idle") ||
				CheckCurrentAnimatorState("Move") ||
				CheckCurrentAnimatorState("Reload"));

			// Slot one fires by holding. holdTimer grows only while that skill is armed, and once
			// it reaches preSkillHoldInterval in Idle without tremble, skillTimer becomes 0.
			holdTimer = (skillSlot == Constants.SKILL_SLOT_ONE) && isPreSkill ? (holdTimer + Time.deltaTime) : 0f;
			skillTimer =
				(skillSlot != Constants.SKILL_SLOT_ONE || playerEffect.CheckTremble() || !(holdTimer >= preSkillHoldInterval) || !CheckCurrentAnimatorState("Idle")) ?
				skillTimer :
				0f;

			// Slot two fires by dragging at least preSkillDragLength away while armed, in Idle or
			// Reload and without tremble.
			skillTimer =
				(skillSlot != Constants.SKILL_SLOT_TWO || playerEffect.CheckTremble() || !isPreSkill || !(playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength) ||
				!CheckCurrentAnimatorState("Idle") && !CheckCurrentAnimatorState("Reload")) ?
				skillTimer : 0f;
			// Once slot one or two fires, the armed state is dropped, and movement stays off while
			// skillTimer is under 0.3 seconds.
			isPreSkill = (skillSlot != Constants.SKILL_SLOT_ONE && skillSlot != Constants.SKILL_SLOT_TWO || skillTimer != 0f) ? isPreSkill : false;
			isMove = (skillSlot != Constants.SKILL_SLOT_ONE && skillSlot != Constants.SKILL_SLOT_TWO || !(skillTimer < 0.3f)) ? isMove : false;
			// The direction guide shows for slot zero while dragging beyond preSkillDragLength.
			// For slot two it shows while the pointer is still inside that length. In both cases
			// the skill must be armed, in Idle and without tremble.
			isPreSkillDirAction =
				(skillSlot == Constants.SKILL_SLOT_ZERO && !playerEffect.CheckTremble() &&
				isPreSkill && playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength &&
				CheckCurrentAnimatorState("Idle"));
			isPreSkillDirAction =
				(skillSlot != Constants.SKILL_SLOT_TWO ||
				playerEffect.CheckTremble() ||
				!isPreSkill ||
				!(playerToTouch.sqrMagnitude < preSkillDragLength * preSkillDragLength) || !CheckCurrentAnimatorState("Idle")) ?
				isPreSkillDirAction : true;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			Vector3 point = GetTouchPosition();

			// An armed press ends with no direction; otherwise the aim is a player or monster near
			// the release point, or zero if none is found.
			motionDir = isPreSkill ? motionDir : GetPlayerToTouchTarget(point);

			// A basic attack needs no armed skill, a target found at press or release, and the
			// Idle or Move state.
			isAttack =
				(!isPreSkill && (isTargetTouch || motionDir != Vector3.zero) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")));

			// Slot zero fires on release after a drag of at least preSkillDragLength while armed,
			// in Idle, Reload or Attack and without tremble.
			skillTimer =
				(skillSlot == Constants.SKILL_SLOT_ZERO && !playerEffect.CheckTremble() && isPreSkill &&
				GetPlayerToTouch(point).sqrMagnitude >= preSkillDragLength * preSkillDragLength &&
				(CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Reload") || CheckCurrentAnimatorState("Attack"))) ?
				0f : skillTimer;

			holdTimer = 0f;
			isPreSkill = false;
			isTargetTouch = false;
		}
		else
		{
			// With the button up, the hold count resets, so a slot-one hold must be unbroken.
			holdTimer = 0f;
		}
			
		playerMotion.SetMotion(isMove, motionDir);
		musketeerAttack.SetAttack(isAttack);

		// Idle time grows only while in Idle and is handed to MusketeerReload every frame,
		// together with the slot.
		idleTimer = CheckCurrentAnimatorState("Idle") ? (idleTimer + Time.deltaTime) : 0f;
		musketeerReload.SetReload(idleTimer, skillSlot);
		
		// Only the current slot's component receives skillTimer, so a zero set this frame starts
		// exactly one skill.
		if (skillSlot == Constants.SKILL_SLOT_ZERO)
		{
			musketeerPunch.SetPunch(skillTimer);
		}
		else if (skillSlot == Constants.SKILL_SLOT_ONE)
		{
			musketeerManualReload.SetManualReload(skillTimer);
		}
		else if (skillSlot == Constants.SKILL_SLOT_TWO)
		{
			musketeerBurst.SetBurst(skillTimer);
		}

		if (isPreSkillDirAction && dirGuideParticleSystem.isStopped)
		{
			dirGuideParticleSystem.Play();
		}
		else if (!isPreSkillDirAction && dirGuideParticleSystem.isPlaying)
		{
			dirGuideParticleSystem.Stop();
			dirGuideParticleSystem.Clear();
		}
	}

	private bool CheckCurrentAnimatorState(string name)
	{
		// Checks only the current state on animator layer 0.
		return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}

	private Vector3 GetTouchPosition()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		RaycastHit hit;

		Vector3 point = Vector3.zero;

		// A miss against the Ground layer within rayLength yields Vector3.zero; a hit is flattened
		// to y = 0.
		if (Physics.Raycast(ray, out hit, rayLength, groundMask))
		{
			point = hit.point;
			point.y = 0f;
		}

		return point;
	}

	private Vector3 GetPlayerToTouch(Vector3 hitPoint)
	{
		// Flattened so that squared lengths compare only horizontal distance against the radius
		// and drag limits.
		Vector3 playerToTouch = hitPoint - transform.position;
		playerToTouch.y = 0f;

		return playerToTouch;
	}

	private Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
	{
		// The result is the flattened direction to the first collider in the overlap results that
		// is not this object and is tagged Player or Monster, or zero if there is none.
		Collider[] colliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
		Vector3 playerToTouchTarget = Vector3.zero;

		for (int idx = 0; idx < colliders.Length; idx++)
		{
			if (colliders[idx].gameObject != gameObject)
			{
				if (colliders[idx].CompareTag("Player") || colliders[idx].CompareTag("Monster"))
				{
					playerToTouchTarget = colliders[idx].transform.position - transform.position;
					playerToTouchTarget.y = 0f;
					break;
				}
			}
		}

		return playerToTouchTarget;
	}
}
