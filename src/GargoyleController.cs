/*
 * Turns mouse or touch input on the local player into movement, melee attacks, and one of three
 * skills chosen by the skill slot. Every frame CheckInput advances the shared skillTimer and
 * updates the cooldown display. It then handles a press-down, a hold, or a release, and passes the
 * results to PlayerMotion, GargoyleAttack, the slot's skill component, and GargoyleCure. A zero
 * skillTimer is the signal that a skill has just fired. isPreSkill marks a press that began near
 * the character while the slot's skill was ready. Touch points come from a raycast onto the Ground
 * layer, flattened to y = 0.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GargoyleController : NetworkBehaviour {

	public ParticleSystem locGuideParticleSystem;
	public float rayLength;
	public float targetTouchRadius;
	public float preSkillWithinRadius;
	public float preSkillHoldInterval;
	public float preSkillDragLength;
	public float manualCureInterval;
	public float diveAttackInterval;
	public float evolveInterval;

	private Animator animator;
	private PlayerMotion playerMotion;
	private PlayerSkill playerSkill;
	private PlayerEffect playerEffect;
	private GargoyleAttack gargoyleAttack;
	private GargoyleCure gargoyleCure;
	private GargoyleDiveAttack gargoyleDiveAttack;
	private GargoyleEvolve gargoyleEvolve;
	private float idleCureTimer;
	private float skillTimer;
	private float holdTimer;
	private float holdTargetTouchTime;
	private int groundMask;
	private bool isPreSkill;
	private bool isTargetTouch;

	public override void PreStartClient() {
		animator = GetComponent<Animator> ();
		playerMotion = GetComponent<PlayerMotion> ();
		playerSkill = GetComponent<PlayerSkill> ();
		playerEffect = GetComponent<PlayerEffect> ();
		gargoyleAttack = GetComponent<GargoyleAttack> ();
		gargoyleCure = GetComponent<GargoyleCure> ();
		gargoyleDiveAttack = GetComponent<GargoyleDiveAttack> ();
		gargoyleEvolve = GetComponent<GargoyleEvolve> ();
		// Starting at the manual cure interval makes the slot-zero skill ready at once.
		skillTimer = manualCureInterval;
		groundMask = LayerMask.GetMask ("Ground");
	}

	void Update() {
		if (isLocalPlayer) {
			CheckInput ();
		}
	}

	void CheckInput() {
		Vector3 motion = Vector3.zero;
		Vector3 touchTarget = Vector3.zero;
		bool run = false;
		bool attack = false;
		bool drag = false;
		int slot = playerSkill.GetSkillSlot ();
		skillTimer += Time.deltaTime;
		// Slot zero shows the manual cure interval, slot one the dive attack interval, and any
		// other slot the evolve interval. The timer is shared, so switching slots keeps the
		// elapsed time.
		playerSkill.SetSkillCoolDownEffect (skillTimer, (slot == Constants.SKILL_SLOT_ZERO) ? manualCureInterval : ((slot == Constants.SKILL_SLOT_ONE) ? diveAttackInterval : evolveInterval));
		// Stun or death cancels any pending press and hides the guide. It also returns before
		// motion, attack, or cure values are sent this frame.
		if (playerEffect.CheckStun () || playerEffect.CheckDead ()) {
			isPreSkill = false;
			isTargetTouch = false;
			if (locGuideParticleSystem.isPlaying) {
				locGuideParticleSystem.Stop ();
				locGuideParticleSystem.Clear ();
			}
			return;
		}
		if (Input.GetMouseButtonDown (0)) {
			Vector3 hitPoint = GetTouchPosition ();
			isTargetTouch = GetPlayerToTouchTarget (hitPoint) != Vector3.zero;
			// For example, with preSkillWithinRadius 1.5 and the skill ready, a press 1 unit away
			// enters pre-skill, but a press 2 units away does not.
			isPreSkill = ((slot == Constants.SKILL_SLOT_ZERO && skillTimer >= manualCureInterval) || (slot == Constants.SKILL_SLOT_ONE && skillTimer >= diveAttackInterval) || (slot == Constants.SKILL_SLOT_TWO && skillTimer >= evolveInterval)) && GetPlayerToTouch (hitPoint).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
			holdTimer = 0f;
			holdTargetTouchTime = 0f;
		} else if (Input.GetMouseButton (0)) {
			Vector3 playerToTouch = GetPlayerToTouch (GetTouchPosition ());
			// The character moves only while the Idle or Move animation is playing; otherwise
			// motion stays zero.
			motion = (!CheckCurrentAnimatorState ("Idle") && !CheckCurrentAnimatorState ("Move")) ? motion : playerToTouch;
			holdTargetTouchTime = (!isTargetTouch ? 0f : holdTargetTouchTime + Time.deltaTime);
			// For a press that started on a target, holdTargetTouchTime is already above zero on
			// the first hold frame. So running begins only after 0.3 seconds of holding, and a
			// short tap on a target never moves the character.
			run = (playerToTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius && !isPreSkill && (holdTargetTouchTime == 0f || holdTargetTouchTime > 0.3f) && (CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move")));
			holdTimer = ((slot != Constants.SKILL_SLOT_ZERO && slot != Constants.SKILL_SLOT_TWO || !isPreSkill) ? 0f : (holdTimer + Time.deltaTime));
			// A slot-zero hold fires the manual cure once holdTimer reaches preSkillHoldInterval.
			// It also needs no tremble, health below full, and the Idle state.
			skillTimer = ((slot != Constants.SKILL_SLOT_ZERO || playerEffect.CheckTremble () || !(holdTimer >= preSkillHoldInterval) || !gargoyleCure.CheckManualCureBegin () || !CheckCurrentAnimatorState ("Idle")) ? skillTimer : 0f);
			skillTimer = ((slot != Constants.SKILL_SLOT_TWO || playerEffect.CheckTremble () || !(holdTimer >= preSkillHoldInterval) || !CheckCurrentAnimatorState ("Idle")) ? skillTimer : 0f);
			// Leaving pre-skill after firing stops holdTimer, so the skill cannot fire again
			// during the same press.
			isPreSkill = ((slot != Constants.SKILL_SLOT_ZERO && slot != Constants.SKILL_SLOT_TWO || skillTimer != 0f) ? isPreSkill : false);
			// For 0.3 seconds after a manual cure, slot zero blocks running.
			run = ((slot != Constants.SKILL_SLOT_ZERO || !(skillTimer < 0.3f)) ? run : false);
			// In slot one, dragging at least preSkillDragLength away from the character during
			// pre-skill shows the dive guide.
			drag = (slot == Constants.SKILL_SLOT_ONE && !playerEffect.CheckTremble () && isPreSkill && playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength && CheckCurrentAnimatorState ("Idle"));
		} else if (Input.GetMouseButtonUp (0)) {
			Vector3 hitPoint = GetTouchPosition ();
			bool isCheckAttack = gargoyleAttack.CheckTargetAttack ();
			// On a tap-release, the character turns toward a touched target within attack radius.
			// The motion is zero when there is none.
			motion = ((isPreSkill || !isCheckAttack) ? motion : GetPlayerToTouchTarget (hitPoint));
			attack = (!isPreSkill && isCheckAttack && (CheckCurrentAnimatorState ("Idle") || CheckCurrentAnimatorState ("Move")));
			touchTarget = ((slot != Constants.SKILL_SLOT_ONE || playerEffect.CheckTremble () || !isPreSkill) ? touchTarget : GetTouchTarget (hitPoint));
			// The dive fires only if a dive target was found, so this cannot trigger in other
			// slots.
			skillTimer = ((!(GetPlayerToTouch (hitPoint).sqrMagnitude >= preSkillDragLength * preSkillDragLength) || !(touchTarget != Vector3.zero) || !CheckCurrentAnimatorState ("Idle")) ? skillTimer : 0f);
			holdTimer = 0f;
			isPreSkill = false;
			isTargetTouch = false;
		} else {
			holdTimer = 0f;
		}
		playerMotion.SetMotion (run, motion);
		gargoyleAttack.SetAttack (attack);
		// This timer only grows while Idle. CheckCureBegin is skipped when the state is not Idle,
		// so its recorded health is refreshed only while Idle.
		idleCureTimer = (!CheckCurrentAnimatorState ("Idle") || !gargoyleCure.CheckCureBegin ()) ? 0f : (idleCureTimer + Time.deltaTime);
		if (slot == Constants.SKILL_SLOT_ZERO) {
			// On the frame a manual cure fires, the idle timer jumps to its full interval.
			idleCureTimer = ((skillTimer != 0f) ? idleCureTimer : manualCureInterval);
		} else if (slot == Constants.SKILL_SLOT_ONE) {
			// The component receives the shared timer every frame. A zero value marks the frame
			// this controller triggered the skill.
			gargoyleDiveAttack.SetDiveAttack (skillTimer, touchTarget);
		} else if (slot == Constants.SKILL_SLOT_TWO) {
			gargoyleEvolve.SetEvolve (skillTimer);
		}
		gargoyleCure.SetCure (idleCureTimer);
		if (drag) {
			if (locGuideParticleSystem.isStopped) {
				locGuideParticleSystem.Play ();
			}
			Vector3 position = GetTouchPosition ();
			// The guide is drawn at a fixed height with a small x offset from the drag point.
			position.y = 0.6f;
			position.x -= 0.1f;
			locGuideParticleSystem.transform.position = position;
		} else if (locGuideParticleSystem.isPlaying) {
			locGuideParticleSystem.Stop ();
			locGuideParticleSystem.Clear ();
		}
	}

	bool CheckCurrentAnimatorState(string name) {
		return animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}

	/// <summary>
	/// A ray that misses the ground within rayLength returns Vector3.zero.
	/// </summary>
	Vector3 GetTouchPosition() {
		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		RaycastHit raycastHit;
		Vector3 result = Vector3.zero;
		if (Physics.Raycast (ray, out raycastHit, rayLength, groundMask)) {
			result = raycastHit.point;
			result.y = 0f;
		}
		return result;
	}

	Vector3 GetPlayerToTouch(Vector3 hitPoint) {
		Vector3 result = hitPoint - transform.position;
		result.y = 0f;
		return result;
	}

	/// <summary>
	/// Returns the flat vector to the first Player or Monster near the touch that lies within
	/// attack radius. A zero vector means no target, which is how isTargetTouch is derived.
	/// </summary>
	Vector3 GetPlayerToTouchTarget(Vector3 hitPoint) {
		Collider[] touchColliders = Physics.OverlapSphere (hitPoint, targetTouchRadius);
		Vector3 result = Vector3.zero;
		for (int i = 0; i < touchColliders.Length; i++) {
			if (touchColliders [i].gameObject != base.gameObject && (touchColliders [i].CompareTag ("Player") || touchColliders [i].CompareTag ("Monster"))) {
				Vector3 playerToTouchTarget = touchColliders [i].transform.position - transform.position;
				playerToTouchTarget.y = 0f;
				float attackRadius = gargoyleAttack.GetAttackRadius ();
				if (playerToTouchTarget.sqrMagnitude < attackRadius * attackRadius) {
					result = playerToTouchTarget;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Unlike GetPlayerToTouchTarget, this ignores distance from the character.
	/// </summary>
	Vector3 GetTouchTarget(Vector3 hitPoint) {
		Collider[] touchColliders = Physics.OverlapSphere (hitPoint, targetTouchRadius);
		Vector3 targetPosition = Vector3.zero;
		for (int i = 0; i < touchColliders.Length; i++) {
			if (touchColliders [i].gameObject != base.gameObject && (touchColliders [i].CompareTag ("Player") || touchColliders [i].CompareTag ("Monster"))) {
				targetPosition = touchColliders [i].transform.position;
				targetPosition.y = 0f;
				break;
			}
		}
		return targetPosition;
	}
}
