/*
 * Turns the local player's pointer input into movement, basic attacks and one of three slot-based
 * skills, once per frame. CheckInput reads the button phase (pressed, held, released), works out a
 * direction and what to do, then passes the results to PlayerMotion, DemonAttack and the skill
 * component for the current slot. skillTimer counts up every frame and is set to exactly 0 to mark
 * a cast; the skill components act only when they receive 0. isPreSkill, set on press, marks a
 * touch that began near the player while the skill was ready, and it blocks movement and attacks
 * for that touch.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DemonController : NetworkBehaviour {
	public ParticleSystem locGuideParticleSystem;
	public float rayLength;
	public float targetTouchRadius;
	public float preSkillWithinRadius;
	public float preSkillHoldInterval;
	public float preSkillDragLength;
	public float fireNovaInterval;
	public float firePathInterval;
	public float meteorInterval;

	private Animator animator;
	private PlayerMotion playerMotion;
	private PlayerSkill playerSkill;
	private PlayerEffect playerEffect;
	private DemonAttack demonAttack;
	private DemonFireNova demonFireNova;
	private DemonFirePath demonFirePath;
	private DemonMeteor demonMeteor;
	private float skillTimer;
	private float holdTimer;
	private float holdTargetTouchTime;
	private int groundMask;
	private bool isPreSkill;
	private bool isTargetTouch;

	public override void PreStartClient() {
		animator = GetComponent<Animator>();
		playerMotion = GetComponent<PlayerMotion>();
		playerSkill = GetComponent<PlayerSkill>();
		playerEffect = GetComponent<PlayerEffect>();
		demonAttack = GetComponent<DemonAttack>();
		demonFireNova = GetComponent<DemonFireNova>();
		demonFirePath = GetComponent<DemonFirePath>();
		demonMeteor = GetComponent<DemonMeteor>();
		// Starting at fireNovaInterval makes slot zero's skill ready at once.
		skillTimer = fireNovaInterval;
		groundMask = LayerMask.GetMask("Ground");
	}
	void Update() {
		if (isLocalPlayer) {
			CheckInput();
		}
	}
	void CheckInput() {
		Vector3 touchDirection = Vector3.zero;
		bool isMove = false;
		bool isAttack = false;
		bool isDragSkill = false;
		int skillSlot = playerSkill.GetSkillSlot();
		// Any slot other than zero or one uses meteorInterval as its cooldown.
		float skillInterval = skillSlot == Constants.SKILL_SLOT_ZERO ? fireNovaInterval : skillSlot == Constants.SKILL_SLOT_ONE ? firePathInterval : meteorInterval;

		// The timer advances before the stun/dead check, so cooldowns keep running while disabled.
		skillTimer += Time.deltaTime;
		playerSkill.SetSkillCoolDownEffect(skillTimer, skillInterval);
		// While stunned or dead, the touch state and guide effect are cleared and no motion,
		// attack or skill calls are made this frame.
		if (playerEffect.CheckStun() || playerEffect.CheckDead()) {
			isPreSkill = false;
			isTargetTouch = false;
			if (locGuideParticleSystem.isPlaying) {
				locGuideParticleSystem.Stop();
				locGuideParticleSystem.Clear();
			}
			return;
		}

		if (Input.GetMouseButtonDown(0)) {
			Vector3 touchPosition = GetTouchPosition();

			// True when the press lands on another Player or Monster that is within attack radius.
			isTargetTouch = GetPlayerToTouchTarget(touchPosition) != Vector3.zero;
			// Needs a finished cooldown for the current slot and a press inside
			// preSkillWithinRadius; squared lengths avoid a square root. Example: radius 2, touch
			// offset (1,0,1) gives 2 < 4, so this is a pre-skill touch.
			isPreSkill = ((skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= fireNovaInterval) ||
				(skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= firePathInterval) ||
				(skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= meteorInterval)) && GetPlayerToTouch(touchPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
			holdTimer = 0;
			holdTargetTouchTime = 0;
		} else if (Input.GetMouseButton(0)) {
			Vector3 playerToTouch = GetPlayerToTouch(GetTouchPosition());

			// The direction follows the pointer only in the Idle or Move states; otherwise it
			// stays zero.
			touchDirection = CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move") ? playerToTouch : touchDirection;
			holdTargetTouchTime = isTargetTouch ? holdTargetTouchTime + Time.deltaTime : 0;
			// Moves only outside the pre-skill radius and off a pre-skill touch; a press on a
			// target moves only after being held more than 0.3 s, so a short tap does not walk.
			isMove = playerToTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius && 
				!isPreSkill && (holdTargetTouchTime == 0 || holdTargetTouchTime > 0.3f) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
			holdTimer = (skillSlot == Constants.SKILL_SLOT_ZERO || skillSlot == Constants.SKILL_SLOT_ONE) && isPreSkill ? holdTimer + Time.deltaTime : 0;
			// Slots zero and one cast once the hold reaches preSkillHoldInterval, in Idle and not
			// trembling.
			skillTimer = (skillSlot == Constants.SKILL_SLOT_ZERO || skillSlot == Constants.SKILL_SLOT_ONE) && !playerEffect.CheckTremble() && holdTimer >= preSkillHoldInterval && CheckCurrentAnimatorState("Idle") ? 0.0f : skillTimer;
			// Clearing isPreSkill after a cast also resets holdTimer on the next frame, so one
			// hold casts once.
			isPreSkill = (skillSlot == Constants.SKILL_SLOT_ZERO || skillSlot == Constants.SKILL_SLOT_ONE) && skillTimer == 0 ? false : isPreSkill;
			// After a slot-zero cast, movement stays blocked for 0.3 s.
			isMove = skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer < 0.3f ? false : isMove;
			// Slot two only previews during the drag; the meteor is cast on release under the same
			// conditions.
			isDragSkill = skillSlot == Constants.SKILL_SLOT_TWO && !playerEffect.CheckTremble() && isPreSkill && playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength && CheckCurrentAnimatorState("Idle");
		} else if (Input.GetMouseButtonUp(0)) {
			Vector3 touchPosition = GetTouchPosition();
			bool isCheckAttack = demonAttack.CheckTargetAttack();

			// On release, the direction points at a valid target near the release point, or zero
			// if none.
			touchDirection = isPreSkill || !isCheckAttack ? touchDirection : GetPlayerToTouchTarget(touchPosition);
			isAttack = !isPreSkill && isCheckAttack && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
			skillTimer = skillSlot == Constants.SKILL_SLOT_TWO && !playerEffect.CheckTremble() && isPreSkill && GetPlayerToTouch(touchPosition).sqrMagnitude >= preSkillDragLength * preSkillDragLength && CheckCurrentAnimatorState("Idle") ? 0.0f : skillTimer;
			holdTimer = 0;
			isPreSkill = false;
			isTargetTouch = false;
		} else {
			holdTimer = 0;
		}
		// These calls run every frame, with false or zero when idle.
		playerMotion.SetMotion(isMove, touchDirection);
		demonAttack.SetAttack(isAttack);
		if (skillSlot == Constants.SKILL_SLOT_ZERO) {
			demonFireNova.SetFireNova(skillTimer);
		} else if (skillSlot == Constants.SKILL_SLOT_ONE) {
			demonFirePath.SetFirePath(skillTimer);
		} else if (skillSlot == Constants.SKILL_SLOT_TWO) {
			// The meteor gets the pointer's ground point only on the cast frame.
			demonMeteor.SetMeteor(skillTimer, skillTimer != 0 ? Vector3.zero : GetTouchPosition());
		}
		if (isDragSkill) {
			if (locGuideParticleSystem.isStopped) {
				locGuideParticleSystem.Play();
			}
			Vector3 locGuideParticleSystemPos = GetTouchPosition();
			locGuideParticleSystemPos.y = 0.6f;
			locGuideParticleSystemPos.x = locGuideParticleSystemPos.x - 0.1f;
			locGuideParticleSystem.transform.position = locGuideParticleSystemPos;
		} else {
			if (locGuideParticleSystem.isPlaying) {
				locGuideParticleSystem.Stop();
				locGuideParticleSystem.Clear();
			}
		}
	}
	bool CheckCurrentAnimatorState(string name) {
		return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}
	/// <summary>
	/// Casts from the main camera through the pointer onto the Ground layer; a miss returns
	/// Vector3.zero, which looks the same as a hit at the origin.
	/// </summary>
	Vector3 GetTouchPosition() {
		Ray touchRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit touchHit;
		Vector3 touchPosition = Vector3.zero;

		if (Physics.Raycast(touchRay, out touchHit, rayLength, groundMask)) {
			touchPosition = touchHit.point;
			touchPosition.y = 0;
		}
		return touchPosition;
	}
	Vector3 GetPlayerToTouch(Vector3 hitPoint) {
		Vector3 playerToTouchVector = hitPoint - transform.position;
		playerToTouchVector.y = 0;
		return playerToTouchVector;
	}
	/// <summary>
	/// Returns the flat vector to the first qualifying collider in the array: not self, tagged
	/// Player or Monster, and within attack radius. Returns zero otherwise.
	/// </summary>
	Vector3 GetPlayerToTouchTarget(Vector3 hitPoint) {
		Collider[] touchColliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
		Vector3 retVector = Vector3.zero;

		for (int i = 0; i < touchColliders.Length; i++) {
			if (touchColliders[i].gameObject != gameObject) {
				if (touchColliders[i].CompareTag("Player") || touchColliders[i].CompareTag("Monster")) {
					Vector3 playerToTouchTarget = touchColliders[i].transform.position - transform.position;
					playerToTouchTarget.y = 0;
					float attackRadius = demonAttack.GetAttackRadius();
					if (playerToTouchTarget.sqrMagnitude < attackRadius * attackRadius) {
						retVector = playerToTouchTarget;
						break;
					}
				}
			}
		}
		return retVector;
	}
}
