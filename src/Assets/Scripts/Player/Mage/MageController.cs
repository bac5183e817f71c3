/*
 * Reads the local player's pointer each frame and turns press, hold and release into movement, a
 * normal attack or the skill of the current slot. One skillTimer counts seconds since the last
 * cast. Setting it to zero in a frame is the cast signal handed to MageFireBall, MageLightning or
 * MageFrost, and the next frame's increment lifts it above zero again. isPreSkill and
 * isTargetTouch are fixed on press and read while holding and on release, and animator states gate
 * every action.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MageController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem;

    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillHoldInterval;
    public float preSkillDragLength;

    public float fireBallInterval;
    public float lightningInterval;
    public float frostInterval;

    //キャッシュ用のコンポーネント
    private Animator animator;
    private PlayerMotion playerMotion;
    private PlayerSkill playerSkill;
    private PlayerEffect playerEffect;
    private MageAttack mageAttack;
    private MageFireBall mageFireBall;
    private MageLightning mageLightning;
    private MageFrost mageFrost;

    private float holdTimer = 0.0f;
    private float skillTimer = 0.0f;
    private int groundMask;

    private bool isPreSkill = false;
    private bool isTargetTouch = false;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        mageAttack = GetComponent<MageAttack>();
        mageFireBall = GetComponent<MageFireBall>();
        mageLightning = GetComponent<MageLightning>();
        mageFrost = GetComponent<MageFrost>();

        // Starting at the fire ball interval makes the slot zero skill count as cooled down from
        // the first frame.
        skillTimer = fireBallInterval;

        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        if (isLocalPlayer) { CheckInput(); }
    }

    //タッチ入力をチェック
    void CheckInput()
    {
        Vector3 hitDir = Vector3.zero;
        bool isMove = false, isNormalAttack = false, isDrawSkillGuide = false;
        int skillSlot = playerSkill.GetSkillSlot();

        // The timer grows and the cooldown effect is updated before the stun check, so cooldown
        // keeps running while stunned or dead.
        skillTimer += Time.deltaTime;
        switch (skillSlot)
        {
            case Constants.SKILL_SLOT_ZERO: playerSkill.SetSkillCoolDownEffect(skillTimer, fireBallInterval); break;
            case Constants.SKILL_SLOT_ONE: playerSkill.SetSkillCoolDownEffect(skillTimer, lightningInterval); break;
            default: playerSkill.SetSkillCoolDownEffect(skillTimer, frostInterval); break;
        }

        // While stunned or dead, press state is dropped and the guide is stopped, and the return
        // skips every motion, attack and skill call for this frame.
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
            // Pre-skill needs the selected slot cooled down and a press close to the mage: with
            // preSkillWithinRadius 2, a touch 1.5 units away gives 2.25 < 4 and qualifies, while
            // one 3 units away gives 9 and does not.
            Vector3 touchPosition = GetTouchPosition();
            // A press counts as a target touch when another Player or Monster collider lies within
            // targetTouchRadius of the touched ground point.
            isTargetTouch = GetPlayerToTouchTarget(touchPosition) == Vector3.zero ? false : true;
            //スキル発動まで十分に時間が経っている状態でスキルの初期位置が遠い場合、
            //次のフレームの判定(発射中判定)になるかもしれないので先に代入する。
            isPreSkill = ((skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= fireBallInterval) || (skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= lightningInterval) || (skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= frostInterval)) && GetPlayerToTouch(touchPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius ? true : false;
            holdTimer = 0.0f;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 toDir = GetPlayerToTouch(GetTouchPosition());
            // hitDir points at the finger only in Idle, Move or Frosting; in any other state it
            // stays zero.
            hitDir = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move") || CheckCurrentAnimatorState("Frosting")) ? toDir : hitDir;

            // Holding outside the pre-skill radius moves the mage, unless the press began a
            // pre-skill, landed on a target, or the animator is busy.
            isMove =
                toDir.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius
                && !isPreSkill
                && !isTargetTouch
                && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
                    ?
                    true
                    :
                    false;
            // For slot one, holdTimer grows only while a pre-skill press is held; any other slot
            // or frame resets it, so lightning needs an unbroken hold of preSkillHoldInterval.
            holdTimer = skillSlot == Constants.SKILL_SLOT_ONE && isPreSkill ? holdTimer + Time.deltaTime : 0.0f;
            // Once the hold is long enough, the timer is forced to zero every frame in which the
            // mage is not trembling and is Idle or Lightning.
            skillTimer = skillSlot == Constants.SKILL_SLOT_ONE && !playerEffect.CheckTremble() && holdTimer >= preSkillHoldInterval && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Lightning")) ? 0.0f : skillTimer;
            // Slot two zeroes the timer each frame the pre-skill finger is beyond
            // preSkillDragLength, so frost stays on only while that drag is held: with a length of
            // 1, a finger 1.2 units away gives 1.44 >= 1.
            skillTimer = skillSlot == Constants.SKILL_SLOT_TWO && !playerEffect.CheckTremble() && isPreSkill && toDir.sqrMagnitude >= preSkillDragLength * preSkillDragLength && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Frosting")) ? 0.0f : skillTimer;

            // Slot zero only draws the aim guide while dragging; the fire ball itself is cast on
            // release.
            isDrawSkillGuide =
                skillSlot == Constants.SKILL_SLOT_ZERO
                && !playerEffect.CheckTremble()
                && isPreSkill
                && toDir.sqrMagnitude >= preSkillDragLength * preSkillDragLength
                && CheckCurrentAnimatorState("Idle")
                    ?
                    true
                    :
                    false;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 touchPosition = GetTouchPosition();
            // On release a pre-skill keeps hitDir zero; otherwise it aims at a Player or Monster
            // near the release point.
            hitDir = isPreSkill ? hitDir : GetPlayerToTouchTarget(touchPosition);
            // A normal attack needs no pre-skill, a target found at press or at release, and the
            // mage in Idle or Move.
            isNormalAttack = !isPreSkill && (isTargetTouch || hitDir != Vector3.zero) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? true : false;
            // The fire ball fires on release under the same drag, trembling and Idle rules that
            // drew the guide.
            skillTimer = skillSlot == Constants.SKILL_SLOT_ZERO && !playerEffect.CheckTremble() && isPreSkill && GetPlayerToTouch(touchPosition).sqrMagnitude >= preSkillDragLength * preSkillDragLength && CheckCurrentAnimatorState("Idle") ? 0.0f : skillTimer;

            holdTimer = 0.0f;
            isPreSkill = false;
            isTargetTouch = false;
        }
        else
        {
            // With no touch the hold is broken, so lightning must charge again.
            holdTimer = 0.0f;
        }

        playerMotion.SetMotion(isMove, hitDir);
        mageAttack.SetAttack(isNormalAttack);
        // A zero timer passed here is the cast signal; any other slot value gets no skill call.
        switch (skillSlot)
        {
            case Constants.SKILL_SLOT_ZERO: mageFireBall.SetFiring(skillTimer); break;
            case Constants.SKILL_SLOT_ONE: mageLightning.SetLightning(skillTimer); break;
            case Constants.SKILL_SLOT_TWO: mageFrost.SetFrost(skillTimer); break;
            default: break;
        }

        //スキルの座標誘導
        if (isDrawSkillGuide && dirGuideParticleSystem.isStopped)
        {
            dirGuideParticleSystem.Play();
        }
        else if (!isDrawSkillGuide && dirGuideParticleSystem.isPlaying)
        {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    Vector3 GetTouchPosition()
    {
        // Returns the flattened Ground hit under the pointer, or Vector3.zero when the ray misses
        // within rayLength.
        Ray camRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit floorHit;
        Vector3 touchPos = Vector3.zero;

        if (Physics.Raycast(camRay, out floorHit, rayLength, groundMask))
        {
            touchPos = floorHit.point;
            touchPos.y = 0;
        }
        return touchPos;
    }

    //プレイヤーからタッチへのベクトルを取得
    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        Vector3 toRotDir = hitPoint - transform.position;
        toRotDir.y = 0;
        return toRotDir;
    }

    //プレイヤーからターゲットキャラクターへのベクトルを取得
    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // The first other collider tagged Player or Monster in overlap order wins; zero is
        // returned when none is found.
        Collider[] targets = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 toTargetDir = Vector3.zero;
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameObject != gameObject)
            {
                if (targets[i].CompareTag("Player") || targets[i].CompareTag("Monster"))
                {
                    toTargetDir = targets[i].transform.position - transform.position;
                    toTargetDir.y = 0;
                    break;
                }
            }
        }
        return toTargetDir;
    }
    
    #region "UNETWORK [NEW] META - Please do not remove"

    void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
    
    #endregion

}
