/*
 * Turns the local player's mouse or touch input into movement, basic attacks and the selected
 * skill. A press records whether it landed near another Player or Monster and whether it began a
 * skill gesture near the player. Holding then moves, charges or aims, and releasing attacks or
 * casts. skillTimer is one cooldown shared by every slot, and setting it to zero is how a cast is
 * signalled to the slot's component.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizardController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem;
    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillHoldInterval;
    public float preSkillDragLength;
    public float scatterAttackInterval;
    public float wizWardInterval;
    public float wizTrapInterval;

    private Animator animator;
    private PlayerMotion playerMotion;
    private PlayerSkill playerSkill;
    private PlayerEffect playerEffect;
    private WizardAttack wizardAttack;
    private WizardScatterAttack wizardScatterAttack;
    private WizardWizWard wizardWizWard;
    private WizardWizTrap wizardWizTrap;
    private float holdTimer;
    private float skillTimer;
    private int groundMask;
    /// <summary>
    /// Set on a press near the player while the slot's cooldown has elapsed; it suppresses movement
    /// and the basic attack until the gesture casts or the press ends.
    /// </summary>
    private bool isPreSkill;
    private bool isTargetTouch;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        wizardAttack = GetComponent<WizardAttack>();
        wizardScatterAttack = GetComponent<WizardScatterAttack>();
        wizardWizWard = GetComponent<WizardWizWard>();
        wizardWizTrap = GetComponent<WizardWizTrap>();
        // Starting at the slot-zero interval makes slot zero ready at spawn.
        skillTimer = scatterAttackInterval;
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
        Vector3 direction = Vector3.zero;
        bool isMove = false;
        bool isAttack = false;
        bool isDragging = false;
        int skillSlot = playerSkill.GetSkillSlot();

        skillTimer += Time.deltaTime;

        playerSkill.SetSkillCoolDownEffect(skillTimer, skillSlot == Constants.SKILL_SLOT_ZERO ? scatterAttackInterval :
            (skillSlot == Constants.SKILL_SLOT_ONE ? wizWardInterval : wizTrapInterval));

        // A stunned or dead player drops any pending gesture and guide, and returns before the
        // motion, attack and skill calls, so none of them run this frame.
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

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 touchPosition = GetTouchPosition();
            isTargetTouch = (GetPlayerToTouchTarget(touchPosition) != Vector3.zero);
            // && binds tighter than ||, so the three slot cooldown checks form one group. A press
            // is a skill gesture only if the current slot is off cooldown and the press lands
            // within preSkillWithinRadius of the player.
            isPreSkill = (skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= scatterAttackInterval || skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= wizWardInterval || skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= wizTrapInterval) && GetPlayerToTouch(touchPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
            holdTimer = 0f;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 toTouch = GetPlayerToTouch(GetTouchPosition());
            direction = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? toTouch : direction;
            // Movement needs the drag to reach preSkillWithinRadius, with no pending gesture or
            // target press.
            isMove = (toTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius) && !isPreSkill && !isTargetTouch && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
            holdTimer = (skillSlot == Constants.SKILL_SLOT_ONE || skillSlot == Constants.SKILL_SLOT_TWO) && isPreSkill ? holdTimer + Time.deltaTime : 0f;
            // For slots one and two, holding for preSkillHoldInterval while Idle and not trembling
            // casts: skillTimer drops to 0 and the next line clears the gesture. holdTimer then
            // resets on the following frame. With an interval of 0.5, the cast comes after half a
            // second of holding.
            skillTimer = (skillSlot == Constants.SKILL_SLOT_ONE || skillSlot == Constants.SKILL_SLOT_TWO) && !playerEffect.CheckTremble() && (holdTimer >= preSkillHoldInterval) && CheckCurrentAnimatorState("Idle") ? 0f : skillTimer;
            isPreSkill = (skillSlot == Constants.SKILL_SLOT_ONE || skillSlot == Constants.SKILL_SLOT_TWO) && (skillTimer == 0f) ? false : isPreSkill;
            // After a slot-two cast, movement stays blocked until skillTimer reaches 0.3 seconds.
            isMove = skillSlot == Constants.SKILL_SLOT_TWO && (skillTimer < 0.3f) ? false : isMove;
            // Slot zero aims instead: dragging past preSkillDragLength while Idle shows the
            // direction guide, and the cast happens on release.
            isDragging = skillSlot == Constants.SKILL_SLOT_ZERO && !playerEffect.CheckTremble() && isPreSkill && (toTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle");
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 touchPosition = GetTouchPosition();
            // Without a pending gesture, the release aims at a Player or Monster near the release
            // point, or stays zero if there is none. An attack needs a target at press or release
            // and an Idle or Move state.
            direction = isPreSkill ? direction : GetPlayerToTouchTarget(touchPosition);
            isAttack = (!isPreSkill && (isTargetTouch || direction != Vector3.zero) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")));
            // Slot zero casts on release only if the drag still reaches preSkillDragLength, the
            // same condition that shows the guide while holding.
            skillTimer = skillSlot == Constants.SKILL_SLOT_ZERO && !playerEffect.CheckTremble() && isPreSkill && (GetPlayerToTouch(touchPosition).sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle") ? 0f : skillTimer;
            holdTimer = 0f;
            isPreSkill = false;
            isTargetTouch = false;
        }
        else
        {
            holdTimer = 0f;
        }

        playerMotion.SetMotion(isMove, direction);
        wizardAttack.SetAttack(isAttack);

        // Only the selected slot's component sees skillTimer; WizardScatterAttack acts only when
        // it is exactly 0.
        if (skillSlot == Constants.SKILL_SLOT_ZERO)
        {
            wizardScatterAttack.SetScatterAttack(skillTimer);
        }
        else if (skillSlot == Constants.SKILL_SLOT_ONE)
        {
            wizardWizWard.SetWizWard(skillTimer);
        }
        else if (skillSlot == Constants.SKILL_SLOT_TWO)
        {
            wizardWizTrap.SetWizTrap(skillTimer);
        }

        if (isDragging && dirGuideParticleSystem.isStopped)
        {
            dirGuideParticleSystem.Play();
        }
        else if (!isDragging && dirGuideParticleSystem.isPlaying)
        {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }
    }

    private bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    private Vector3 GetTouchPosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitGround;
        Vector3 hitPoint = Vector3.zero;

        // A miss against the Ground layer returns Vector3.zero, and hits are flattened to height
        // 0.
        if (Physics.Raycast(ray, out hitGround, rayLength, groundMask))
        {
            hitPoint = hitGround.point;
            hitPoint.y = 0f;
        }

        return hitPoint;
    }

    private Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        Vector3 direction = hitPoint - transform.position;
        direction.y = 0f;

        return direction;
    }

    private Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // Returns the flattened direction to the first Player or Monster collider in the overlap
        // other than this object, or zero when there is none; callers read zero as no target.
        Collider[] colliderArray = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 targetDirection = Vector3.zero;

        for (int i = 0; i < colliderArray.Length; i++)
        {
            if (colliderArray[i].gameObject != gameObject)
            {
                if (colliderArray[i].CompareTag("Player") || colliderArray[i].CompareTag("Monster"))
                {
                    targetDirection = colliderArray[i].transform.position - transform.position;
                    targetDirection.y = 0f;
                    break;
                }
            }
        }

        return targetDirection;
    }
}
