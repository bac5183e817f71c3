/*
 * Reads mouse or touch input each frame on the local player and turns it into movement, attack and
 * skill requests. A press records whether it landed on a target and whether it started near the
 * player while the current slot's skill is off cooldown. Holding walks toward the touch, charges
 * the hold timer for slots zero and one, or aims the dart for slot two. Releasing may attack a
 * target in range or throw the dart. skillTimer counts up between uses and is set to 0 to fire a
 * skill, which the slot's component sees through its Set method.
 */
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;

public class AssassinController : NetworkBehaviour {
    public ParticleSystem dirGuideParticleSystem;
    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillHoldInterval;
    public float preSkillDragLength;
    public float cloakInterval;
    public float stunTrapInterval;
    public float dartInterval;
    private Animator animator;
    private PlayerMotion playerMotion;
    private PlayerSkill playerSkill;
    private PlayerEffect playerEffect;
    private AssassinAttack assassinAttack;
    private AssassinCloak assassinCloak;
    private AssassinStunTrap assassinStunTrap;
    private AssassinDart assassinDart;
    /// <summary>
    /// Seconds since the last skill use. It starts at cloakInterval, so the cloak slot is ready at
    /// once.
    /// </summary>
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
        assassinAttack = GetComponent<AssassinAttack>();
        assassinCloak = GetComponent<AssassinCloak>();
        assassinStunTrap = GetComponent<AssassinStunTrap>();
        assassinDart = GetComponent<AssassinDart>();
        skillTimer = cloakInterval;
        groundMask = LayerMask.GetMask("Ground");
    }

    void Update() {
        if(!isLocalPlayer) {
            return;
        }
        CheckInput();
    }

    void CheckInput() {
        Vector3 directionVec = Vector3.zero;
        bool isWalking = false;
        bool isAttacking = false;
        bool isPreRotate = false;
        int skillSlot = playerSkill.GetSkillSlot();
        skillTimer += Time.deltaTime;
        // The cooldown display uses the interval for the current slot. Any slot other than zero or
        // one uses dartInterval.
        playerSkill.SetSkillCoolDownEffect(skillTimer, skillSlot==Constants.SKILL_SLOT_ZERO?cloakInterval:skillSlot==Constants.SKILL_SLOT_ONE?stunTrapInterval:dartInterval);
        // Stun or death clears pending input state and the aim guide, and skips the motion, attack
        // and skill calls for this frame.
        if(playerEffect.CheckStun() || playerEffect.CheckDead()) {
            isPreSkill = false;
            isTargetTouch = false;
            if(dirGuideParticleSystem.isPlaying) {
                dirGuideParticleSystem.Stop();
                dirGuideParticleSystem.Clear();
            }
            return;
        }
        if(Input.GetMouseButtonDown(0)) {
            Vector3 hitPoint = GetTouchPosition();
            isTargetTouch = (GetPlayerToTouchTarget(hitPoint)==Vector3.zero)?false:true;
            // Needs the current slot off cooldown and a press inside preSkillWithinRadius of the
            // player. For example, with radius 1.5, a touch 1 unit away gives 1 < 2.25, so this is
            // true.
            isPreSkill = ((skillSlot==Constants.SKILL_SLOT_ZERO && skillTimer>=cloakInterval || skillSlot==Constants.SKILL_SLOT_ONE && skillTimer>=stunTrapInterval|| skillSlot==Constants.SKILL_SLOT_TWO && skillTimer>=dartInterval)
                        && GetPlayerToTouch(hitPoint).sqrMagnitude < preSkillWithinRadius*preSkillWithinRadius)?true:false;
            holdTimer = 0;
            holdTargetTouchTime = 0;
        }
        else if(Input.GetMouseButton(0)) {
            Vector3 touchPoint = GetPlayerToTouch(GetTouchPosition());
            directionVec = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))?touchPoint:directionVec;
            // While the press is on a target, walking waits until the hold passes 0.3 s, so a
            // short tap on a target attacks instead of walking.
            holdTargetTouchTime = (!isTargetTouch)?0:holdTargetTouchTime + Time.deltaTime;
            isWalking = (touchPoint.sqrMagnitude >= preSkillWithinRadius*preSkillWithinRadius && !isPreSkill && (holdTargetTouchTime==0 || holdTargetTouchTime>0.3f)
                        && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")))?true:false;
            // For slots zero and one, a held pre-skill press fires once holdTimer reaches
            // preSkillHoldInterval in the Idle state without tremble. Setting skillTimer to 0
            // fires the skill, and clearing isPreSkill stops it from firing again during the same
            // press.
            holdTimer = ((skillSlot==Constants.SKILL_SLOT_ZERO || skillSlot==Constants.SKILL_SLOT_ONE) && isPreSkill)?holdTimer+Time.deltaTime:0;
            skillTimer = ((skillSlot==Constants.SKILL_SLOT_ZERO || skillSlot==Constants.SKILL_SLOT_ONE) && !playerEffect.CheckTremble() && holdTimer>=preSkillHoldInterval && CheckCurrentAnimatorState("Idle"))?0:skillTimer;
            isPreSkill = ((skillSlot==Constants.SKILL_SLOT_ZERO || skillSlot==Constants.SKILL_SLOT_ONE) && skillTimer == 0)?false:isPreSkill;
            // Walking stays off for 0.3 s after the trap is placed.
            isWalking = (skillSlot==Constants.SKILL_SLOT_ONE && skillTimer<0.3f)?false:isWalking;
            // Slot two shows the aim guide once the drag goes beyond preSkillDragLength from the
            // player. Releasing under the same conditions throws the dart.
            isPreRotate = (skillSlot==Constants.SKILL_SLOT_TWO && !playerEffect.CheckTremble() && isPreSkill 
                            && touchPoint.sqrMagnitude >= preSkillDragLength*preSkillDragLength && CheckCurrentAnimatorState("Idle"))?true:false;
        }
        else if(Input.GetMouseButtonUp(0)) {
            Vector3 hitPoint = GetTouchPosition();
            isAttacking = assassinAttack.CheckTargetAttack();
            // An attack turns the player toward the target under the touch. This vector is zero if
            // no target is near that point.
            directionVec = (isPreSkill || !isAttacking)?directionVec:GetPlayerToTouchTarget(hitPoint);
            isAttacking = (!isPreSkill && isAttacking && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")))?true:false;
            skillTimer = (skillSlot==Constants.SKILL_SLOT_TWO && !playerEffect.CheckTremble() && isPreSkill && GetPlayerToTouch(hitPoint).sqrMagnitude >= preSkillDragLength*preSkillDragLength && CheckCurrentAnimatorState("Idle"))?0:skillTimer;
            holdTimer = 0;
            isPreSkill = false;
            isTargetTouch = false;
        }
        else
            holdTimer = 0;
        playerMotion.SetMotion(isWalking, directionVec);
        assassinAttack.SetAttack(isAttacking);
        // Only the current slot's component receives the timer, so each skill sees the 0 only on
        // its firing frame.
        if(skillSlot==Constants.SKILL_SLOT_ZERO)
            assassinCloak.SetCloak(skillTimer);
        else if(skillSlot==Constants.SKILL_SLOT_ONE)
            assassinStunTrap.SetStunTrap(skillTimer);
        else if(skillSlot==Constants.SKILL_SLOT_TWO)
            assassinDart.SetDart(skillTimer);
        if(isPreRotate && dirGuideParticleSystem.isStopped) {
            dirGuideParticleSystem.Play();
        }
        else if(!isPreRotate && dirGuideParticleSystem.isPlaying) {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }
    }

    private bool CheckCurrentAnimatorState(string name) {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    private Vector3 GetTouchPosition() {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        Vector3 hitPoint = Vector3.zero;
        // Only ground colliders are hit. A miss returns Vector3.zero.
        if(Physics.Raycast(ray, out hit, rayLength, groundMask)) {
            hitPoint = hit.point;
            hitPoint.y = 0;
        }
        return hitPoint;
    }

    private Vector3 GetPlayerToTouch(Vector3 hitPoint) {
        Vector3 playerToTouch = hitPoint - transform.position;
        playerToTouch.y = 0;
        return playerToTouch;
    }

    /// <summary>
    /// Returns the flat vector to the first Player or Monster near the touch point that is also
    /// within attack radius. It returns zero when there is none, and callers treat zero as no
    /// target.
    /// </summary>
    private Vector3 GetPlayerToTouchTarget(Vector3 hitPoint) {
        Collider[] results = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 playerToTarget = Vector3.zero;
        for(int i=0; i<results.Length; i++) {
            if(results[i].gameObject != gameObject) {
                if(results[i].CompareTag("Player") || results[i].CompareTag("Monster")) {
                    Vector3 targetVec = results[i].transform.position - transform.position;
                    targetVec.y = 0;
                    float radius = assassinAttack.GetAttackRadius();
                    if(targetVec.sqrMagnitude < radius*radius) {
                        playerToTarget = targetVec;
                        break;
                    }
                }
            }
        }
        return playerToTarget;
    }
}
