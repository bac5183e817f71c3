/*
 * Turns the local player's mouse or touch input into movement, basic attacks and one of three
 * skills each frame. CheckInput handles a press in three phases. On press it records whether a
 * target was touched and whether a skill is armed. While the button is held it chooses between
 * moving and showing a guide effect. On release it either attacks or fires the skill by setting
 * skillTimer to zero, which is the signal the Dispatch, DarkTrap and DeathBall components act on.
 * isPreSkill and isTargetTouch carry the press state from frame to frame until release.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NecromancerController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem;
    public ParticleSystem locGuideParticleSystem;
    public float rayLength;
    public float targetTouchRadius;
    /// <summary>
    /// A press closer than this to the player arms a skill; holding the button beyond it means move
    /// instead.
    /// </summary>
    public float preSkillWithinRadius;
    /// <summary>
    /// The player must drag at least this far from themselves for a skill to be aimed and fired.
    /// </summary>
    public float preSkillDragLength;
    public float dispatchInterval;
    public float darkTrapInterval;
    public float deathBallInterval;

    Animator animator;
    PlayerMotion playerMotion;
    PlayerSkill playerSkill;
    PlayerEffect playerEffect;

    NecromancerAttack necromancerAttack;
    NecromancerDispatch necromancerDispatch;
    NecromancerDarkTrap necromancerDarkTrap;
    NecromancerDeathBall necromancerDeathBall;

    /// <summary>
    /// Seconds since the last skill, shared by all three slots and compared with the selected
    /// slot's interval.
    /// </summary>
    float skillTimer;
    int groundMask;
    bool isPreSkill;
    bool isTargetTouch;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();

        necromancerAttack = GetComponent<NecromancerAttack>();
        necromancerDispatch = GetComponent<NecromancerDispatch>();
        necromancerDarkTrap = GetComponent<NecromancerDarkTrap>();
        necromancerDeathBall = GetComponent<NecromancerDeathBall>();

        // Starting at dispatchInterval makes slot zero usable on the first press.
        skillTimer = dispatchInterval;

        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        if (isLocalPlayer == false)
            return;

        CheckInput();
    }

    void CheckInput()
    {
        Vector3 moveDestination = Vector3.zero;
        bool doMove = false;
        bool doAttack = false;
        bool preTrap = false;
        bool guideDir = false;

        int skillSlot = playerSkill.GetSkillSlot();
        skillTimer += Time.deltaTime;
        // Any slot other than zero or one is shown with the death ball interval.
        playerSkill.SetSkillCoolDownEffect(skillTimer,
                    skillSlot == Constants.SKILL_SLOT_ZERO ? dispatchInterval : skillSlot == Constants.SKILL_SLOT_ONE ? darkTrapInterval : deathBallInterval);

        // A stunned or dead player drops the pending press and hides both guides, then returns
        // before the motion, attack and skill calls, so nothing is sent this frame.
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

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 touchPosition = GetTouchPosition();

            // A target counts as touched when another Player or Monster collider lies within
            // targetTouchRadius of the press point.
            isTargetTouch = GetPlayerToTouchTarget(touchPosition) != Vector3.zero;

            // Example: with preSkillWithinRadius 2 and the slot's cooldown finished, a press 1.5
            // units from the player gives 2.25 < 4, so the skill is armed.
            isPreSkill = ((skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= dispatchInterval) ||
                          (skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= darkTrapInterval) ||
                          (skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= deathBallInterval)) &&
                          (GetPlayerToTouch(touchPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius);
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 playerToTouch = GetPlayerToTouch(GetTouchPosition());

            moveDestination = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ?
                                playerToTouch : moveDestination;

            // Movement happens only when dragging outside the arming radius, with no skill armed
            // and no target touched at press.
            doMove = ((playerToTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius))
                        && (isPreSkill == false) && (isTargetTouch == false)
                        && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));

            // Slots zero and one show a location guide, and slot two shows a direction guide. Both
            // need an armed skill, no tremble, a drag of at least preSkillDragLength and the Idle
            // state.
            preTrap = ((skillSlot == Constants.SKILL_SLOT_ZERO || skillSlot == Constants.SKILL_SLOT_ONE) && playerEffect.CheckTremble() == false && isPreSkill
                        && (playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle"));
            
            guideDir = (skillSlot == Constants.SKILL_SLOT_TWO && playerEffect.CheckTremble() == false && isPreSkill
                        && (playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle"));
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 touchPosition = GetTouchPosition();

            // On release without an armed skill, the destination points at a target near the
            // release point, or is zero if none is there.
            moveDestination = isPreSkill ? moveDestination : GetPlayerToTouchTarget(touchPosition);

            doAttack = isPreSkill ? false : ((isTargetTouch || moveDestination != Vector3.zero) &&
                                            (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")));

            // Uses the same conditions as the guides, so releasing where a guide was shown fires
            // the skill. Example: preSkillDragLength 3 and a release 4 units away gives 16 >= 9,
            // so the timer becomes 0.
            skillTimer = (playerEffect.CheckTremble() == false && isPreSkill && GetPlayerToTouch(touchPosition).sqrMagnitude >= preSkillDragLength * preSkillDragLength && CheckCurrentAnimatorState("Idle")) ?
                            0 : skillTimer;

            isPreSkill = false;
            isTargetTouch = false;
        }

        // Called every frame, so a false doMove is also passed on.
        playerMotion.SetMotion(doMove, moveDestination);

        necromancerAttack.SetAttack(doAttack);

        // The exact zero comparison holds only on the release frame, because the next frame adds
        // deltaTime before this check. The death ball fires from its own shoot point, so it gets
        // no position.
        if (skillSlot == Constants.SKILL_SLOT_ZERO)
            necromancerDispatch.SetDispatch(skillTimer, skillTimer == 0 ? GetTouchPosition() : Vector3.zero);
        else if (skillSlot == Constants.SKILL_SLOT_ONE)
            necromancerDarkTrap.SetDarkTrap(skillTimer, skillTimer == 0 ? GetTouchPosition() : Vector3.zero);
        else if (skillSlot == Constants.SKILL_SLOT_TWO)
            necromancerDeathBall.SetDeathBall(skillTimer);

        // Play only from the stopped state so the effect does not restart each frame. Clear
        // removes particles left after stopping.
        if (guideDir && dirGuideParticleSystem.isStopped)
            dirGuideParticleSystem.Play();
        else if (!guideDir && dirGuideParticleSystem.isPlaying)
        {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }

        if (preTrap)
        {
            if (locGuideParticleSystem.isStopped)
                locGuideParticleSystem.Play();

            // The location guide follows the touch point at a fixed height with a small x shift.
            Vector3 effectPos = GetTouchPosition();
            effectPos.y = 0.6f;
            effectPos.x -= 0.1f;
            locGuideParticleSystem.transform.position = effectPos;
        }
        else if (locGuideParticleSystem.isPlaying)
        {
            locGuideParticleSystem.Stop();
            locGuideParticleSystem.Clear();
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        // Checks only animator layer 0.
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// A ray that misses the Ground layer yields Vector3.zero.
    /// </summary>
    Vector3 GetTouchPosition()
    {
        Ray camRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        Vector3 hitPoint = Vector3.zero;

        if (Physics.Raycast(camRay, out hit, rayLength, groundMask))
        {
            hitPoint = hit.point;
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

    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // The first collider tagged Player or Monster, other than this object, supplies a
        // flattened vector to it; if none is found the result is zero.
        Collider[] touchedColliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 playerToTarget = Vector3.zero;

        for (int i = 0; i < touchedColliders.Length; i++)
        {
            if (touchedColliders[i].gameObject == gameObject)
                continue;

            if (touchedColliders[i].CompareTag("Player") || touchedColliders[i].CompareTag("Monster"))
            {
                playerToTarget = touchedColliders[i].transform.position - transform.position;
                playerToTarget.y = 0;
                break;
            }
        }

        return playerToTarget;
    }
}
