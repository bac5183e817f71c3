/*
 * Turns the local player's mouse input into movement, basic attacks and the three Winter skills
 * each frame. CheckInput reads a press, hold or release of the left button and works out flags for
 * moving, attacking and showing aim guides. It then hands these to PlayerMotion, WinterAttack and
 * the skill component for the current slot. One skillTimer is shared by all slots: it counts up
 * each frame, is compared to the slot's interval for readiness, and is set to exactly 0 to signal
 * a cast, which the skill components detect. Touch points come from a raycast onto the Ground
 * layer, flattened to y 0.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WinterController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem;
    public ParticleSystem locGuideParticleSystem;
    public float rayLength;
    public float targetTouchRadius;

    public float preSkillWithinRadius;
    public float preSkillHoldInterval;
    public float preSkillDragLength;

    public float iceSpikeInterval;
    public float iceBarrierInterval;
    public float iceNovaInterval;

    private Animator animator;
    private PlayerMotion playerMotion;
    private PlayerSkill playerSkill;
    private PlayerEffect playerEffect;
    private WinterAttack winterAttack;
    private WinterIceSpike winterIceSpike;
    private WinterIceBarrier winterIceBarrier;
    private WinterIceNova winterIceNova;

    /// <summary>
    /// skillTimer is shared by every slot, holdTimer counts how long a nova press has been held,
    /// and holdTargetTouchTime counts a hold that began on a target.
    /// </summary>
    private float skillTimer;
    private float holdTimer;
    private float holdTargetTouchTime;

    private int groundMask;

    /// <summary>
    /// isPreSkill marks a press that began near the player while the current skill was ready.
    /// isTargetTouch marks a press that began on a target in attack range.
    /// </summary>
    private bool isPreSkill;
    private bool isTargetTouch;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        winterAttack = GetComponent<WinterAttack>();
        winterIceSpike = GetComponent<WinterIceSpike>();
        winterIceBarrier = GetComponent<WinterIceBarrier>();
        winterIceNova = GetComponent<WinterIceNova>();
        
        // Starting at iceSpikeInterval makes slot zero ready at once; the other slots are ready
        // only if their interval is no larger.
        skillTimer = iceSpikeInterval;
        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        if (isLocalPlayer)
        {
            CheckInput();
        }
    }

    void CheckInput()
    {
        Vector3 playerToTouch = Vector3.zero;
        bool isMove = false;
        bool isAttack = false;
        bool isShowDirGuide = false;
        bool isShowLocGuide = false;

        int skillSlot = playerSkill.GetSkillSlot();
        // The increment comes before any cast check. A 0 written this frame is therefore seen by
        // the skill components once and is already positive on the next frame.
        skillTimer += Time.deltaTime;
        playerSkill.SetSkillCoolDownEffect(
            skillTimer,
            skillSlot == Constants.SKILL_SLOT_ZERO ? iceSpikeInterval :
            skillSlot == Constants.SKILL_SLOT_ONE ? iceBarrierInterval : iceNovaInterval
        );

        // Stun or death cancels any pending skill aim, hides both guides and returns before
        // SetMotion and SetAttack are called for this frame.
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {
            isPreSkill = false;
            isTargetTouch = false;

            if (dirGuideParticleSystem.isPlaying)
            {
                dirGuideParticleSystem.Stop();
                dirGuideParticleSystem.Clear();
            }
            if (locGuideParticleSystem.isPlaying)
            {
                locGuideParticleSystem.Stop();
                locGuideParticleSystem.Clear();
            }
            return;
        }
        else if (Input.GetMouseButtonDown(0))
        {
            Vector3 hitPoint = GetTouchPosition();

            isTargetTouch = (GetPlayerToTouchTarget(hitPoint) != Vector3.zero);
            // Example: with preSkillWithinRadius 2, a press 1.5 units from the player while the
            // slot's skill is ready starts skill aiming. A press 3 units away does not, and
            // holding it leads to movement instead.
            isPreSkill = ((skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= iceSpikeInterval)
                || (skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= iceBarrierInterval)
                || (skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= iceNovaInterval))
                && GetPlayerToTouch(hitPoint).sqrMagnitude < (preSkillWithinRadius * preSkillWithinRadius);

            holdTimer = 0;
            holdTargetTouchTime = 0;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 curPlayerToTouch = GetPlayerToTouch(GetTouchPosition());
            // Outside Idle and Move the direction stays zero, so the player is not steered
            // mid-animation.
            playerToTouch = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? curPlayerToTouch : playerToTouch;

            // While a press that began on a target lasts 0.3 seconds or less, isMove stays false,
            // so a short tap on a target does not start walking.
            holdTargetTouchTime = (isTargetTouch ? holdTargetTouchTime + Time.deltaTime : 0);

            isMove = (curPlayerToTouch.sqrMagnitude >= (preSkillWithinRadius * preSkillWithinRadius)
                && !isPreSkill && (holdTargetTouchTime == 0 || holdTargetTouchTime > 0.3f)
                && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")));
            // For slot two the hold itself casts. Once holdTimer reaches preSkillHoldInterval in
            // Idle without tremble, skillTimer becomes 0, aiming ends and movement is blocked for
            // the next 0.3 seconds.
            holdTimer = skillSlot == Constants.SKILL_SLOT_TWO && isPreSkill ? (holdTimer + Time.deltaTime) : 0;
            skillTimer = skillSlot == Constants.SKILL_SLOT_TWO && !playerEffect.CheckTremble() && holdTimer >= preSkillHoldInterval && CheckCurrentAnimatorState("Idle") ? 0 : skillTimer;
            isPreSkill = (skillSlot == Constants.SKILL_SLOT_TWO && skillTimer == 0 ? false : isPreSkill);
            isMove = (skillSlot == Constants.SKILL_SLOT_TWO && skillTimer < 0.3f ? false : isMove);
            // Slots zero and one aim by dragging. The direction guide (slot zero) or location
            // guide (slot one) shows only while the touch is at least preSkillDragLength from the
            // player, in Idle, without tremble.
            isShowDirGuide = (skillSlot == Constants.SKILL_SLOT_ZERO && !playerEffect.CheckTremble() && isPreSkill
                && curPlayerToTouch.sqrMagnitude >= (preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle"));
            isShowLocGuide = (skillSlot == Constants.SKILL_SLOT_ONE && !playerEffect.CheckTremble() && isPreSkill
                && curPlayerToTouch.sqrMagnitude >= (preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle"));
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 hitPoint = GetTouchPosition();
            bool isCheckAttack = winterAttack.CheckTargetAttack();

            // A release without skill aiming attacks when CheckTargetAttack finds something in the
            // cone. The facing then comes from a target near the release point, which is zero if
            // none is there.
            playerToTouch = !isPreSkill && isCheckAttack ? GetPlayerToTouchTarget(hitPoint) : playerToTouch;
            isAttack = (!isPreSkill && isCheckAttack && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")));

            // Slots zero and one cast on release under the same conditions that showed their
            // guide. Releasing closer than preSkillDragLength ends the aim without resetting the
            // timer.
            skillTimer = ((skillSlot == Constants.SKILL_SLOT_ZERO || skillSlot == Constants.SKILL_SLOT_ONE) && !playerEffect.CheckTremble() && isPreSkill
                && GetPlayerToTouch(hitPoint).sqrMagnitude >= (preSkillDragLength * preSkillDragLength)
                && CheckCurrentAnimatorState("Idle")) ? 0 : skillTimer;
            holdTimer = 0;
            isPreSkill = false;
            isTargetTouch = false;
        }
        else
        {
            // With no button activity only the nova hold time is cleared; aim flags persist until
            // the next press or release.
            holdTimer = 0;
        }

        playerMotion.SetMotion(isMove, playerToTouch);
        winterAttack.SetAttack(isAttack);

        if (skillSlot == Constants.SKILL_SLOT_ZERO)
        {
            winterIceSpike.SetIceSpiking(skillTimer);
        }
        else if (skillSlot == Constants.SKILL_SLOT_ONE)
        {
            // The touch position is computed only on the cast frame; otherwise zero is passed, and
            // SetIceBarrier ignores it.
            winterIceBarrier.SetIceBarrier(skillTimer, skillTimer != 0 ? Vector3.zero : GetTouchPosition());
        }
        else if (skillSlot == Constants.SKILL_SLOT_TWO)
        {
            winterIceNova.SetIceNova(skillTimer);
        }

        if (isShowDirGuide && dirGuideParticleSystem.isStopped)
        {
            dirGuideParticleSystem.Play();
        }
        else if (!isShowDirGuide && dirGuideParticleSystem.isPlaying)
        {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }

        if (isShowLocGuide)
        {
            if (locGuideParticleSystem.isStopped)
            {
                locGuideParticleSystem.Play();
            }

            // The location guide follows the touch point at a fixed height with a small x offset.
            Vector3 locGuidePosition = GetTouchPosition();
            locGuidePosition.y = 0.6f;
            locGuidePosition.x -= 0.1f;
            locGuideParticleSystem.transform.position = locGuidePosition;
        }
        else if (locGuideParticleSystem.isPlaying)
        {
            locGuideParticleSystem.Stop();
            locGuideParticleSystem.Clear();
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// Returns Vector3.zero when the ray misses the Ground layer within rayLength, so a miss reads
    /// as the world origin to callers.
    /// </summary>
    Vector3 GetTouchPosition()
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit mouseHit;
        Vector3 hitPoint = Vector3.zero;
        if (Physics.Raycast(mouseRay, out mouseHit, rayLength, groundMask))
        {
            hitPoint = mouseHit.point;
            hitPoint.y = 0;
        }

        return hitPoint;
    }

    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        Vector3 playerToTouch = hitPoint - transform.position;
        playerToTouch.y = 0;
        return playerToTouch;
    }

    /// <summary>
    /// Looks within targetTouchRadius of the touch for a Player or Monster other than self whose
    /// flattened distance from the player is inside the attack radius. It returns the vector to the
    /// first such one in the array. Vector3.zero means none was found, which is how isTargetTouch
    /// is decided.
    /// </summary>
    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        Collider[] hitColliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 playerToTouch = Vector3.zero;
        int i = 0;
        while (i < hitColliders.Length)
        {
            if (hitColliders[i].gameObject != gameObject)
            {
                if (hitColliders[i].CompareTag("Player") || hitColliders[i].CompareTag("Monster"))
                {
                    Vector3 distance = hitColliders[i].transform.position - transform.position;
                    distance.y = 0;
                    float attackRadius = winterAttack.GetAttackRadius();
                    if (distance.sqrMagnitude < (attackRadius * attackRadius))
                    {
                        playerToTouch = distance;
                        break;
                    }
                }
            }
            i++;
        }
        return playerToTouch;
    }
}
