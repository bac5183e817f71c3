using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Local-player input for the cultist. Pressing near the player with the slot's totem ready arms a
/// cast, and holding for preSkillHoldInterval fires it. Otherwise holding moves and releasing on a
/// target attacks.
/// </summary>
public class CultistController : NetworkBehaviour
{
    public float rayLength; //ray detect distance
    public float targetTouchRadius; //radius of target touch
    public float preSkillWithinRadius; //within radius for cast skill
    public float preSkillHoldInterval; //hold interval for cast skill
    public float quakeTotemInterval; //interval of quake totem
    public float fireTotemInterval; //interval of fire totem
    public float shockTotemInterval; //interval of shock totem

    private Animator animator; //component animator

    private PlayerMotion playerMotion; //player motion component
    private PlayerSkill playerSkill; //player skill component
    private PlayerEffect playerEffect; //player effect component
    private CultistAttack cultistAttack; //cultist attack component
    private CultistQuakeTotem cultistQuakeTotem; //cultist quake totem
    private CultistFireTotem cultistFireTotem; //cultist fire totem
    private CultistShockTotem cultistShockTotem; //cultist shock totem

    private float skillTimer; //timer of skill
    private float holdTimer; //timer of hold
    private float holdTargetTouchTime;
    private int groundMask; //ground layer mask
    private bool isPreSkill; //is preskill already executed
    private bool isTargetTouch;

    /// <summary>
    /// skillTimer starts at quakeTotemInterval, so the quake totem is ready at once. The other
    /// slots are ready at once only if their intervals are no longer.
    /// </summary>
    public override void PreStartClient()
    {
        //get animator component
        animator = GetComponent<Animator>();

        //get player motion component
        playerMotion = GetComponent<PlayerMotion>();

        //get player skill component
        playerSkill = GetComponent<PlayerSkill>();

        //get player effect component
        playerEffect = GetComponent<PlayerEffect>();

        //get cultist attack component
        cultistAttack = GetComponent<CultistAttack>();

        //get cultist quake totem component
        cultistQuakeTotem = GetComponent<CultistQuakeTotem>();

        //get cultist fire totem component
        cultistFireTotem = GetComponent<CultistFireTotem>();

        //get cultist shock totem component
        cultistShockTotem = GetComponent<CultistShockTotem>();

        //initialize skill timer
        skillTimer = quakeTotemInterval;

        //initialize ground mask
        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        //if this script instance belongs to client
        if (isLocalPlayer)
        {
            CheckInput(); //run check input method
        }
    }

    void CheckInput()
    {
        Vector3 targetDirection = Vector3.zero; //direction of target
        bool isMove = false; //move input
        bool isAttack = false; //attack input
        int skillSlot = playerSkill.GetSkillSlot(); //skill slot

        // One timer serves all three slots and any cast resets it. Each slot compares it with its
        // own interval: after 5 seconds, a 4-second fire totem is ready but an 8-second quake
        // totem is not.
        skillTimer += Time.deltaTime; //update timer of skill

        //if quake totem slot
        if (skillSlot == Constants.SKILL_SLOT_ZERO)
        {
            playerSkill.SetSkillCoolDownEffect(skillTimer, quakeTotemInterval); //call set skill cool down effect
        }
        //if fire totem slot
        else if (skillSlot == Constants.SKILL_SLOT_ONE)
        {
            playerSkill.SetSkillCoolDownEffect(skillTimer, fireTotemInterval); //call set skill cool down effect
        }
        //if shock totem slot
        else
        {
            // This branch covers every slot other than zero and one, while the cast dispatch below
            // requires slot two exactly.
            playerSkill.SetSkillCoolDownEffect(skillTimer, shockTotemInterval); //call set skill cool down effect
        }

        //if player is stunned or dead
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {
            isPreSkill = false; //preskill is not executed
            isTargetTouch = false;
            return; //get out
        }

        //if left mouse button is pressed
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 overPoint = GetTouchPosition(); //get hit point of ray

            isTargetTouch = GetPlayerToTouchTarget(overPoint) != Vector3.zero;

            // Arms the pre-skill only if the selected totem is off cooldown and the click lies
            // within preSkillWithinRadius. With a radius of 2, a point 1.5 away arms it and one 3
            // away does not. Squared lengths avoid a square root.
            isPreSkill = ((skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= quakeTotemInterval) || (skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= fireTotemInterval) || (skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= shockTotemInterval)) && GetPlayerToTouch(overPoint).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
            holdTimer = 0.0f; //initialize hold timer
            holdTargetTouchTime = 0;
        }
        //if left mouse button is pressed (hold)
        else if (Input.GetMouseButton(0))
        {
            Vector3 overPoint = GetTouchPosition(); //get hit point of ray
            Vector3 dirTouch = GetPlayerToTouch(overPoint);
            // Turning happens only in Idle or Move, so a running animation keeps its facing.
            targetDirection = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? dirTouch : targetDirection; //set target direction to hit point
            holdTargetTouchTime = isTargetTouch ? holdTargetTouchTime + Time.deltaTime : 0;

            // While the press started on a target, movement waits until the hold passes 0.3
            // seconds, so a short press on an enemy does not walk toward it. Moving also needs a
            // point outside the pre-skill radius and no armed pre-skill.
            isMove = dirTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius && !isPreSkill && (holdTargetTouchTime == 0 || holdTargetTouchTime > 0.3f) ? (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) : false; //set move input value

            holdTimer = isPreSkill ? holdTimer + Time.deltaTime : 0.0f; //update hold timer

            //if player is not shaken and hold timer is more than hold interval and animator state is idle
            if (!playerEffect.CheckTremble() && holdTimer >= preSkillHoldInterval && CheckCurrentAnimatorState("Idle"))
            {
                // A skillTimer of exactly 0 is the cast signal. The totem Set methods below
                // animate only when they receive 0.0, and the next frame adds deltaTime, so each
                // cast fires once.
                skillTimer = 0.0f; //initialize skill timer
            }

            isPreSkill = skillTimer == 0 ? false : isPreSkill; //check preskill is already executed or not

            // Movement stays blocked for the first 0.3 seconds after a cast.
            isMove = skillTimer >= 0.3f ? isMove : false;
        }
        //if left mouse button is released
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 overPoint = GetTouchPosition(); //get hit point of ray

            bool isTarget = cultistAttack.CheckTargetAttack();

            // An armed pre-skill cancels the attack on release. Otherwise the player attacks only
            // if the cone holds a target, turning toward the target under the cursor, or toward
            // zero if none.
            targetDirection = isPreSkill ? targetDirection : isTarget ? GetPlayerToTouchTarget(overPoint) : targetDirection; //set target direction to hit point
            isAttack = isPreSkill ? false : isTarget && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")); //set attack input value

            holdTimer = 0.0f; //initialize hold timer
            isPreSkill = false;
            isTargetTouch = false;
        }
        else
        {
            holdTimer = 0.0f; //initialize hold timer
        }

        //set method of get input in player motion
        playerMotion.SetMotion(isMove, targetDirection);

        //set method of get attack input in cultist attack
        cultistAttack.SetAttack(isAttack);

        //if skill slot is quake totem
        if (skillSlot == Constants.SKILL_SLOT_ZERO)
        {
            //set method of get quake totem input in cultist quake totem
            cultistQuakeTotem.SetQuakeTotem(skillTimer);
        }
        //if skill slot is fire totem
        else if (skillSlot == Constants.SKILL_SLOT_ONE)
        {
            //set method of get fire totem input in cultist fire totem
            cultistFireTotem.SetFireTotem(skillTimer);
        }
        //if skill slot is shock totem
        else if (skillSlot == Constants.SKILL_SLOT_TWO)
        {
            //set method of get shock totem input in cultist shock totem
            cultistShockTotem.SetShockTotem(skillTimer);
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name); //return current animator state
    }

    Vector3 GetTouchPosition()
    {
        Ray touchRay = Camera.main.ScreenPointToRay(Input.mousePosition); //get touch ray
        RaycastHit hitPoint; //result of ray
        Vector3 overPoint = Vector3.zero; //point of ray

        //if hit point of ray reached hit area
        if (Physics.Raycast(touchRay, out hitPoint, rayLength, groundMask))
        {
            overPoint = hitPoint.point; //set point of ray
            // Height is zeroed so later directions stay horizontal. A ray that hits no ground
            // leaves Vector3.zero.
            overPoint.y = 0.0f; //set height of ray
        }

        return overPoint;
    }

    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        Vector3 targetDirection = hitPoint - transform.position; //get target direction
        targetDirection.y = 0.0f; //set height of target direction

        return targetDirection;
    }

    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // Returns the horizontal direction to the first Player or Monster near the point that is
        // also within attack radius, in OverlapSphere order. Returns zero if none is found.
        Collider[] other = Physics.OverlapSphere(hitPoint, targetTouchRadius); //make other units as array
        Vector3 targetDirection = Vector3.zero; //result of target direction

        //until array is empty
        for (int i = 0; i < other.Length; i++)
        {
            //if other game object is not itself
            if (other[i].gameObject != gameObject)
            {
                //if target is player or monster
                if (other[i].CompareTag("Player") || other[i].CompareTag("Monster"))
                {
                    Vector3 direction = other[i].transform.position - transform.position; //get direction to target
                    direction.y = 0.0f; //set height of direction

                    float attackRadius = cultistAttack.GetAttackRadius(); //attack radius

                    //if target is within attack radius
                    if (direction.sqrMagnitude < attackRadius * attackRadius)
                    {
                        targetDirection = direction; //set target direction
                        break;
                    }
                }
            }
        }

        return targetDirection;
    }
}
