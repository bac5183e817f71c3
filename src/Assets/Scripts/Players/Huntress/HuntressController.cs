/*
 * Turns the local player's single-button mouse or touch input into movement, a basic attack and a
 * hold-to-charge summon skill, once per frame. CheckInput raycasts the touch onto the Ground layer
 * and works out a move vector, a dash flag, an attack flag and whether a skill fires. It passes
 * these to PlayerMotion, HuntressAttack and the summon component for the current skill slot.
 * skillTimer is the shared signal: CheckInput sets it to exactly 0 when a skill fires, and each
 * summon component starts its animation only on that value. isPreSkill, isTargetTouch and
 * holdTimer carry a press across frames and are cleared on release, stun or death.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HuntressController : NetworkBehaviour
{
    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillHoldInterval;
    public float summonPlantInterval;
    public float summonWolfInterval;
    public float summonBearInterval;
    
    Animator animator;
    PlayerMotion playerMotion;
    PlayerSkill playerSkill;
    PlayerEffect playerEffect;
    HuntressAttack huntressAttack;
    HuntressSummonPlant huntressSummonPlant;
    HuntressSummonWolf huntressSummonWolf;
    HuntressSummonBear huntressSummonBear;

    float skillTimer;         // 前回発動してからの経過時間
    float holdTimer;          // 前スキル発動からの経過時間（ホールド）

    int groundMask;           // 地面レイヤーに対してのみ raycast を行う

    bool isPreSkill;          // スキル発動前か
    bool isTargetTouch;       // 攻撃対象ヒット時にタッチを押したか

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        huntressAttack = GetComponent<HuntressAttack>();
        huntressSummonPlant = GetComponent<HuntressSummonPlant>();
        huntressSummonWolf = GetComponent<HuntressSummonWolf>();
        huntressSummonBear = GetComponent<HuntressSummonBear>();

        // One timer serves all three slots. If the plant interval is 5 and the bear interval is 8,
        // the bear slot is first ready after 3 more seconds.
        skillTimer = summonPlantInterval;       // 最初のスキル発動を許可する為 summonPlantInterval から始める

        groundMask = LayerMask.GetMask("Ground");   // Ground Layer
    }

    void Update()
    {
        if(isLocalPlayer)
        {
            CheckInput();
        }
    }

    void CheckInput()
    {
        Vector3 moveTarget = Vector3.zero;
        bool isDashing = false;
        bool isAttack = false;

        int skillSlot = playerSkill.GetSkillSlot();
        
        // スキル時間計測
        skillTimer += Time.deltaTime;
        // Any slot value other than zero or one shows the bear interval here, but the activation
        // switch further down does nothing for such a value.
        switch (skillSlot)
        {
            case Constants.SKILL_SLOT_ZERO:
                playerSkill.SetSkillCoolDownEffect(skillTimer, summonPlantInterval);
                break;

            case Constants.SKILL_SLOT_ONE:
                playerSkill.SetSkillCoolDownEffect(skillTimer, summonWolfInterval);
                break;

            case Constants.SKILL_SLOT_TWO:
            default:
                playerSkill.SetSkillCoolDownEffect(skillTimer, summonBearInterval);
                break;
        }


        // スタン時は次の動きを常に false にしてタッチ動作を受け付けない
        // ローカルと他プレイヤーの行動の同期を防ぐ
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {
            // Clearing these means a touch still held when the stun ends cannot go on to fire a
            // skill or count as a target press. The early return also skips the motion, attack and
            // summon calls for this frame.
            isPreSkill      = false;
            isTargetTouch   = false;
            return;
        }


        // スマートフォンを想定して「タッチ入力」にしています
        if(Input.GetMouseButtonDown(0))                       // タッチ開始
        {
            // If the ray misses the Ground layer, this is the world origin, not a "no touch"
            // value.
            Vector3 touchPosition = GetTouchPosition();             // タッチ位置を取得
            
            // GetPlayerToTouchTarget returns zero when it finds nothing, so non-zero means another
            // Player or Monster lies within targetTouchRadius of the touch point.
            isTargetTouch = GetPlayerToTouchTarget(touchPosition) != Vector3.zero;  // タッチポイントにいる敵を割り出し攻撃対象となるか判定

            // スキル冷却時間終了後 && スキル攻撃範囲内
            isPreSkill  =  (skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= summonPlantInterval ||          // 樹木の守護者
                            skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= summonWolfInterval  ||          // 森の狼王
                            skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= summonBearInterval) &&          // 荒れ狂う狩熊
                            GetPlayerToTouch(touchPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;

            // Charging starts only if the slot's cooldown has passed and the touch is within
            // preSkillWithinRadius of the player. Squares are compared to avoid a square root:
            // with a radius of 2, a touch 1.5 away gives 2.25 < 4. holdTimer restarts so each
            // press is timed on its own.
            holdTimer   = 0.0f;                                     // プレスキル時の時間計測をリセット
        }
        else if(Input.GetMouseButton(0))                      // タッチ中
        {
            Vector3 touchPosition = GetTouchPosition();
            // Recomputed every frame so the direction follows both the finger and the player.
            // moveTarget is only set in Idle or Move, and it carries the direction even when not
            // dashing. A press that began as a charge or on a target never dashes.
            Vector3 playerToTouch   = GetPlayerToTouch(touchPosition);
            
            // 攻撃判定を行い 待機か移動アニメーション時のみ
            moveTarget      = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? playerToTouch : moveTarget;
          
            // 一定以上の範囲 && 攻撃か攻撃対象よりタッチしていなければ Move 状態に遷移する
            isDashing       = playerToTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius &&
                                                            !isPreSkill && !isTargetTouch && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
            
            // スキル使用前か（isPreSkill）による時間計測（ホールドした時間に応じてスキル発動）専用の時間計測
            holdTimer       = isPreSkill ? holdTimer + Time.deltaTime : 0.0f;

            // スキル発動 (ホールド時間が足りた場合 && 待機状態) 
            skillTimer      = (!playerEffect.CheckTremble() && (holdTimer >= preSkillHoldInterval) && CheckCurrentAnimatorState("Idle")) ? 0.0f : skillTimer;
            
            // スキル未発動状態遷移 (発動状態の中で抜けた場合)
            isPreSkill      = (skillTimer != 0.0f) ? isPreSkill : false;
            // Firing sets skillTimer to exactly 0, which is the value the summon components act
            // on. On the next frame deltaTime makes it positive again, so the trigger is sent
            // once. For example, with a hold interval of 1, holding 1 s in Idle fires the skill.
            // Both flags are then cleared, so the release does not also attack, and dashing stays
            // off while skillTimer is under 0.3.
            isTargetTouch   = (skillTimer != 0.0f) ? isTargetTouch : false;
            
            // 連続攻撃防止
            isDashing       = (skillTimer < 0.3f) ? false : isDashing;
        }
        else if(Input.GetMouseButtonUp(0))                    // タッチを離した
        {
             // プレスキル終了検知 ( !isPreSkill なら攻撃可能 )
            moveTarget      = isPreSkill ? moveTarget : GetPlayerToTouchTarget(GetTouchPosition());

            // 攻撃
            isAttack        = !isPreSkill && (isTargetTouch || moveTarget != Vector3.zero) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
            
            // 初期化
            holdTimer = 0;
            // These are cleared only after isAttack has read them. An attack needs the press not
            // to have been a charge, plus either a press on a target or a target at the release
            // point.
            isPreSkill = false;
            isTargetTouch = false;
        }


        // With no touch, the defaults are a zero vector and false, so these calls still run on
        // every unstunned frame.
        playerMotion.SetMotion(isDashing, moveTarget);      // 移動、回転行動
        huntressAttack.SetAttack(isAttack);                 // 攻撃行動

        // The summon component gets skillTimer on every frame and acts only on the frame it is 0.
        // Unknown slots call nothing.
        switch (skillSlot)
        {
            case Constants.SKILL_SLOT_ZERO:
                huntressSummonPlant.SetSummonPlant(skillTimer);
                break;

            case Constants.SKILL_SLOT_ONE:
                huntressSummonWolf.SetSummonWolf(skillTimer);
                break;

            case Constants.SKILL_SLOT_TWO:
                huntressSummonBear.SetSummonBear(skillTimer);
                break;
            
            default:
                break;
        }
    }


    // アニメーション文字列比較する
    bool CheckCurrentAnimatorState(string name)
    {
        // This checks only the current state of layer 0. During a transition, that is still the
        // source state.
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }


    // タッチ位置をワールド座標に変換し返す
    Vector3 GetTouchPosition()
    {
        Ray rayTarget = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        Vector3 hitPoint = Vector3.zero;

        // y is forced to 0 so later distances are measured on the horizontal plane.
        if (Physics.Raycast(rayTarget, out hit, rayLength, groundMask))
        {
            hitPoint = hit.point;
            hitPoint.y = 0.0f;
        }
        return hitPoint;
    }


    // プレイヤーからタッチポイントへの法線ベクトルを求めて返す
    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        // The result is not normalized. Its length is the horizontal distance that callers compare
        // against preSkillWithinRadius.
        Vector3 playerToTouch = hitPoint - transform.position;
        playerToTouch.y = 0.0f;
        
        return playerToTouch;
    }


    // タッチ位置に攻撃対象のオブジェクトがあるか検出 あればプレイヤーからタッチポイントへの法線ベクトルを求めて返す
    // 攻撃対象（プレイヤー、敵）を割り出す
    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // The first collider in OverlapSphere's order that is not this player and is tagged Player
        // or Monster wins. If none qualifies, the result is zero.
        Collider[] colliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 playerToTarget = Vector3.zero;

        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject != gameObject)
            {
                if (colliders[i].CompareTag("Player") || colliders[i].CompareTag("Monster"))
                {
                    playerToTarget = colliders[i].transform.position - transform.position;
                    playerToTarget.y = 0.0f;
                    break;
                }
            }
        }

        return playerToTarget;
    }
}
