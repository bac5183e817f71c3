/*
 * Turns the local player's mouse or touch input into werewolf movement, basic attacks and one of
 * three skills chosen by skill slot. A single skillTimer serves all slots: it counts up every
 * frame, and setting it to exactly 0 is the signal that a skill fires. A press decides whether it
 * started on a target and whether it enters pre-skill mode. Holding moves the werewolf, charges
 * the howl or shows the direction guide. Releasing either attacks or launches the slot-zero or
 * slot-one skill. Every frame, the results are passed to PlayerMotion, WerewolfAttack, the
 * selected skill component and the guide particle.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WerewolfController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem; // 공격 방향 가이드 효과
    public float rayLength; // 터치 지점까지의 레이 길이
    public float targetTouchRadius; // 타겟 터치 인식 범위
    public float preSkillWithinRadius; // 스킬 준비 가능 범위
    public float preSkillHoldInterval; // 스킬 준비 지속 시간
    public float preSkillDragLength; // 스킬 준비 드래그 길이
    public float forwardAttackInterval; // 달려찍기 쿨타임
    public float dodgeAttackInterval; // 돌진공격 쿨타임
    public float howlInterval; // 포효 쿨타임

    Animator animator;
    PlayerMotion playerMotion;
    PlayerSkill playerSkill;
    PlayerEffect playerEffect;
    WerewolfAttack werewolfAttack;
    WerewolfForwardAttack werewolfForwardAttack;
    WerewolfDodgeAttack werewolfDodgeAttack;
    WerewolfHowl werewolfHowl;

    /// <summary>
    /// One timer shared by all slots, so switching slots keeps the elapsed cooldown instead of
    /// restarting it.
    /// </summary>
    float skillTimer; // 스킬 타이머
    float holdTimer; // 지속 시간을 세는 타이머
    float holdTargetTouchTime; // 타겟 터치 지속 시간
    int groundMask; // 지면 레이어 마스크
    bool isPreSkill; // 스킬 준비 상태
    bool isTargetTouch; // 타겟 터치 여부

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        werewolfAttack = GetComponent<WerewolfAttack>();
        werewolfForwardAttack = GetComponent<WerewolfForwardAttack>();
        werewolfDodgeAttack = GetComponent<WerewolfDodgeAttack>();
        werewolfHowl = GetComponent<WerewolfHowl>();

        // Starting at forwardAttackInterval makes slot zero ready at spawn. The other slots are
        // ready only if their intervals are no longer than that.
        skillTimer = forwardAttackInterval;
        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        // 입력 체크
        if(isLocalPlayer)
        {
            CheckInput();
        }
    }

    void CheckInput()
    {
        Vector3 touchDirection = Vector3.zero;
        bool isAttacking = false;
        bool isMoving = false;
        bool isSkillGuide = false;

        // The slot decides both which cooldown is displayed and which skill component receives the
        // timer below.
        int selectSkillSlot = playerSkill.GetSkillSlot();

        // 스킬 타이머 설정
        skillTimer += Time.deltaTime;

        // Any slot value other than zero or one is shown with the howl cooldown.
        switch (selectSkillSlot)
        {
            case Constants.SKILL_SLOT_ZERO: // 달려찍기
                playerSkill.SetSkillCoolDownEffect(skillTimer, forwardAttackInterval);
                break;
            case Constants.SKILL_SLOT_ONE: // 돌진공격
                playerSkill.SetSkillCoolDownEffect(skillTimer, dodgeAttackInterval);
                break;
            default: // 포효
                playerSkill.SetSkillCoolDownEffect(skillTimer, howlInterval);
                break;
        }

        // A stun or death cancels the current press, so a press held through the stun does not
        // resume as a skill. The timer has already advanced, and this frame skips motion, attack
        // and skill updates entirely.
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {
            isPreSkill = false;
            isTargetTouch = false;

            // 방향 가이드 효과 정지
            if (dirGuideParticleSystem.isPlaying)
            {
                dirGuideParticleSystem.Stop();
                dirGuideParticleSystem.Clear();
            }
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            // A press that misses the ground yields Vector3.zero, so the target search then runs
            // around the world origin.
            Vector3 touchPosition = GetTouchPosition();

            // 타겟 터치 여부 확인
            isTargetTouch = (GetPlayerToTouchTarget(touchPosition) == Vector3.zero) ? false : true;

            // 스킬 준비 상태 확인
            bool isSkillGuideActive = false;
            // A slot is ready once the timer reaches its interval; for example, with a dodge
            // interval of 5 and a timer of 3.2, a press cannot enter pre-skill.
            if((selectSkillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= forwardAttackInterval) || 
               (selectSkillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= dodgeAttackInterval) ||
               (selectSkillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= howlInterval))
            {
                isSkillGuideActive = true;
            }
            
            // Pre-skill needs a ready skill and a press near the werewolf. With a radius of 1.5, a
            // press 1.2 away gives 1.44 < 2.25, so it qualifies.
            isPreSkill = (isSkillGuideActive && (GetPlayerToTouch(touchPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius)) ? true : false;
            
            // Both hold timers start again at every new press.
            holdTimer = 0f; // 타이머 초기화
            holdTargetTouchTime = 0f;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 playerToTouch = GetPlayerToTouch(GetTouchPosition());

            // The werewolf only turns toward the finger in Idle or Move; during other states
            // touchDirection stays zero.
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
                touchDirection = playerToTouch;

            // Time spent holding accumulates only when the press began on a target; otherwise it
            // is forced back to 0.
            holdTargetTouchTime = (isTargetTouch == false) ? 0f : holdTargetTouchTime += Time.deltaTime;

            // Walking needs a drag outside the pre-skill radius, no pre-skill, and either no
            // target hold or one longer than 0.3 s. A tap held 0.2 s on an enemy therefore does
            // not walk toward it.
            isMoving = (playerToTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius) && 
                           !isPreSkill && 
                           (holdTargetTouchTime == 0 || holdTargetTouchTime > 0.3f) && 
                           (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? true : false;
            
            // The howl charge grows only while slot two is in pre-skill; in every other case it is
            // reset each frame.
            holdTimer = (selectSkillSlot == Constants.SKILL_SLOT_TWO && isPreSkill) ? holdTimer += Time.deltaTime : 0.0f;

            // The howl fires once the hold reaches preSkillHoldInterval in Idle without tremble.
            // With an interval of 0.5 at 60 fps, that is about 30 frames of holding.
            skillTimer = (selectSkillSlot == Constants.SKILL_SLOT_TWO &&
                         !playerEffect.CheckTremble() &&
                         holdTimer >= preSkillHoldInterval && 
                         CheckCurrentAnimatorState("Idle")) ? 0.0f : skillTimer;

            // skillTimer is exactly 0 only on the frame it was reset, because it gains deltaTime
            // every frame. Leaving pre-skill here stops the howl from firing again during the same
            // hold.
            isPreSkill = (selectSkillSlot == Constants.SKILL_SLOT_TWO && (skillTimer == 0f)) ? false : isPreSkill;

            // For slot two, movement stays blocked while the shared timer is under 0.3 s, which
            // includes the first 0.3 s after a howl.
            isMoving = (selectSkillSlot == Constants.SKILL_SLOT_TWO && skillTimer < 0.3f) ? false : isMoving;

            // The direction guide shows for slots zero and one while a pre-skill press has been
            // dragged at least preSkillDragLength away, in Idle and without tremble.
            isSkillGuide = ((selectSkillSlot == Constants.SKILL_SLOT_ZERO || selectSkillSlot == Constants.SKILL_SLOT_ONE) && 
                           !playerEffect.CheckTremble() && 
                            isPreSkill && 
                            (playerToTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength) &&
                            CheckCurrentAnimatorState("Idle")) ? true : false;
        }
        else if(Input.GetMouseButtonUp(0))
        {
            Vector3 touchPosition = GetTouchPosition();

            // 플레이어 및 몬스터의 타겟 검색
            bool isTargetAttack = werewolfAttack.CheckTargetAttack();

            // touchDirection is zero here, so in pre-skill or with no target in the attack cone
            // the werewolf does not turn. Otherwise it turns toward the target picked around the
            // release point.
            touchDirection = (isPreSkill || !isTargetAttack) ? touchDirection : GetPlayerToTouchTarget(touchPosition);

            // A release attacks only outside pre-skill, with something in the cone and in Idle or
            // Move.
            isAttacking = (!isPreSkill && isTargetAttack &&
                          (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))) ? true : false;

            // Fires the slot-zero or slot-one skill on release; unlike the guide, this also
            // accepts the Attack state. With a drag length of 2, a release 2.5 away gives 6.25 ≥
            // 4, so it fires.
            if ((selectSkillSlot == Constants.SKILL_SLOT_ZERO || selectSkillSlot == Constants.SKILL_SLOT_ONE) && 
                !playerEffect.CheckTremble() && 
                isPreSkill && 
                (GetPlayerToTouch(touchPosition).sqrMagnitude >= preSkillDragLength * preSkillDragLength) &&
                (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Attack")))
            {
                skillTimer = 0.0f;
            }

            // A release ends all press state, so the next press starts clean.
            isSkillGuide = false;
            holdTimer = 0f;
            isPreSkill = false;
            isTargetTouch = false;
        }
        else
        {
            // With no button activity the howl charge is discarded.
            holdTimer = 0f;
        }

        // 이동
        playerMotion.SetMotion(isMoving, touchDirection);

        // 공격
        werewolfAttack.SetAttack(isAttacking);

        // 스킬
        if (selectSkillSlot == Constants.SKILL_SLOT_ZERO)
        {
            // The timer is passed every frame; the dodge component acts only on the exact 0 set
            // above.
            werewolfForwardAttack.SetForwardAttack(skillTimer);
        }
        else if(selectSkillSlot == Constants.SKILL_SLOT_ONE)
        {
            werewolfDodgeAttack.SetDodgeAttack(skillTimer);
        }
        else if(selectSkillSlot == Constants.SKILL_SLOT_TWO)
        {
            werewolfHowl.SetHowl(skillTimer);
        }

        // 가이드 효과
        if (isSkillGuide && dirGuideParticleSystem.isStopped)
        {
            // Plays only from the stopped state so it is not restarted every frame; Stop plus
            // Clear removes particles already emitted.
            dirGuideParticleSystem.Play();
        }
        else if (!isSkillGuide && dirGuideParticleSystem.isPlaying)
        {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }
    }

    // 애니메이션의 상태를 체크하는 함수
    bool CheckCurrentAnimatorState(string name)
    {
        // Only layer 0 of the animator is inspected.
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    // 터치 지점을 리턴해주는 함수
    Vector3 GetTouchPosition()
    {
        // The ray only counts hits on the Ground layer within rayLength. The hit height is
        // flattened to 0, and a miss returns Vector3.zero.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition); // 카메라 -> 마우스 레이
        RaycastHit hit; // 터치 정보
        Vector3 hitPoint = Vector3.zero;
        // 터치에 성공하면 지점 설정
        if (Physics.Raycast(ray, out hit, rayLength, groundMask))
        {
            hitPoint = hit.point;
            hitPoint.y = 0f;
        }

        return hitPoint;
    }

    // 터치 지점을 기준으로 플레이어 위치에서 방향 벡터를 출력하는 함수
    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        // Flattened to the horizontal plane, so the distance tests ignore height.
        Vector3 touchDirection = hitPoint - transform.position;
        touchDirection.y = 0;

        return touchDirection;
    }

    // 터치 지점을 기준으로 타겟의 유무를 파악하는 함수
    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // 타겟 터치 범위로 타겟의 얻어옴
        Collider[] colls = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 touchDirection = Vector3.zero;

        // 터치 지점과 가장 가까운 플레이어 or 몬스터를 판별
        for (int i = 0; i < colls.Length; i++)
        {
            // 공격자가 주인인 경우(자신) 건너뜀
            if (colls[i].gameObject == gameObject)
            {
                continue;
            }

            if (colls[i].CompareTag("Player") || colls[i].CompareTag("Monster"))
            {
                // 타겟과의 방향 벡터 체크
                Vector3 targetDirection = colls[i].transform.position - transform.position;
                targetDirection.y = 0;

                // 자신의 공격 범위
                float attackRad = werewolfAttack.GetAttackRadius();

                // 공격 범위 안의 타겟
                if (targetDirection.sqrMagnitude < attackRad * attackRad)
                {
                    touchDirection = targetDirection;
                    break;
                }
            }
        }

        return touchDirection;
    }
}
