/*
 * Turns the local player's mouse or touch input into archer movement, target facing and drag-aimed
 * skills. Each frame it projects the pointer onto the ground, and the press, hold and release
 * phases share isPreSkill and isTargetTouch. A press near the player with a ready skill starts a
 * drag, a press on a target turns the player toward it on release, and other holds move the
 * player. The resulting move and direction go to PlayerMotion, and skillTimer goes every frame to
 * the component for the current slot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ArcherController : NetworkBehaviour
{
    // 拖动技能时显示的方向指引特效
    public ParticleSystem dirGuideParticleSystem;
    // 触摸射线的长度
    public float rayLength;
    // 触摸点检测攻击对象的半径
    public float targetTouchRadius;
    // 以玩家为中心可开始技能的触摸半径
    public float preSkillWithinRadius;
    // 发动拖动技能所需的拖动长度
    public float preSkillDragLength;
    // 多重射击的冷却时间
    public float multiAttackInterval;
    // 致命瞄准的冷却时间
    public float deadAimInterval;
    // 剧毒射击的冷却时间
    public float venomousAttackInterval;

    // 玩家的动画控制组件
    private Animator animator;
    // 玩家的移动组件
    private PlayerMotion playerMotion;
    // 玩家的技能栏组件
    private PlayerSkill playerSkill;
    // 玩家的状态效果组件
    private PlayerEffect playerEffect;
    // 多重射击组件（技能栏 0）
    private ArcherMultiAttack archerMultiAttack;
    // 致命瞄准组件（技能栏 1）
    private ArcherDeadAim archerDeadAim;
    // 剧毒射击组件（技能栏 2）
    private ArcherVenomousAttack archerVenomousAttack;
    // 上次发动技能后经过的时间
    private float skillTimer;
    // 只对地面层做射线检测
    private int groundMask;
    // 是否处于技能发动前
    private bool isPreSkill;
    // 按下时是否触摸到攻击对象
    private bool isTargetTouch;

    // 玩家预启动
    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        archerMultiAttack = GetComponent<ArcherMultiAttack>();
        archerDeadAim = GetComponent<ArcherDeadAim>();
        archerVenomousAttack = GetComponent<ArcherVenomousAttack>();
        // The timer starts at the multi attack cooldown, so with that skill selected the first
        // cast is ready immediately.
        skillTimer = multiAttackInterval;
        groundMask = LayerMask.GetMask("Ground");
    }

    // 每帧检查本地玩家的输入
    private void Update()
    {
        if (isLocalPlayer)
        {
            CheckInput();
        }
    }

    // 处理触摸输入：移动、转向目标和拖动技能
    private void CheckInput()
    {
        Vector3 playerToTouch = Vector3.zero;
        bool isMove = false;
        bool isDragging = false;
        int skillSlot = playerSkill.GetSkillSlot();

        // The timer runs only on the local player's instance, since CheckInput is called only
        // there.
        skillTimer += Time.deltaTime;

        // Slot zero uses the multi attack cooldown, slot one the dead aim cooldown, and any other
        // slot the venomous cooldown.
        playerSkill.SetSkillCoolDownEffect(skillTimer, skillSlot == Constants.SKILL_SLOT_ZERO ? multiAttackInterval :
            (skillSlot == Constants.SKILL_SLOT_ONE ? deadAimInterval : venomousAttackInterval));

        // Stun or death cancels a drag in progress and clears the guide effect before any input is
        // read.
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
            // && binds tighter than ||, so each slot is paired with its own cooldown. The chosen
            // skill must be ready and the press must land within preSkillWithinRadius of the
            // player; for example, a radius of 2 means closer than 2 units (squared 4).
            isPreSkill = (skillSlot == Constants.SKILL_SLOT_ZERO && skillTimer >= multiAttackInterval || skillSlot == Constants.SKILL_SLOT_ONE && skillTimer >= deadAimInterval || skillSlot == Constants.SKILL_SLOT_TWO && skillTimer >= venomousAttackInterval) && GetPlayerToTouch(touchPosition).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 toTouch = GetPlayerToTouch(GetTouchPosition());
            // The direction is passed on only while in Idle or Move; in any other animation state
            // it stays zero.
            playerToTouch = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? toTouch : playerToTouch;
            // Moving needs the finger outside the start radius and a hold that began neither as a
            // skill drag nor on a target.
            isMove = (toTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius) && !isPreSkill && !isTargetTouch && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
            isDragging = !playerEffect.CheckTremble() && isPreSkill && (toTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle");
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 touchPosition = GetTouchPosition();
            // After a drag the direction stays zero; otherwise the player turns toward a target
            // under the release point, or gets zero if there is none.
            playerToTouch = isPreSkill ? playerToTouch : GetPlayerToTouchTarget(touchPosition);
            // A release counts as a cast under the same conditions that show the guide while
            // dragging, and only then does it restart the cooldown at zero.
            skillTimer = !playerEffect.CheckTremble() && isPreSkill && (GetPlayerToTouch(touchPosition).sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle") ? 0f : skillTimer;
            isPreSkill = false;
            isTargetTouch = false;
        }

        // SetMotion runs every frame, including frames with no input, where it gets no move and a
        // zero direction.
        playerMotion.SetMotion(isMove, playerToTouch);

        if (skillSlot == Constants.SKILL_SLOT_ZERO)
        {
            archerMultiAttack.SetMultiAttack(skillTimer);
        }
        else if (skillSlot == Constants.SKILL_SLOT_ONE)
        {
            archerDeadAim.SetDeadAim(skillTimer);
        }
        else if (skillSlot == Constants.SKILL_SLOT_TWO)
        {
            archerVenomousAttack.SetVenomousAttack(skillTimer);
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

    // 比较当前动画状态的名称
    private bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    // 将触摸位置转换为地面上的世界坐标
    private Vector3 GetTouchPosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitGround;
        Vector3 hitPoint = Vector3.zero;

        // A ray that misses the ground layer within rayLength leaves the result at the world
        // origin.
        if (Physics.Raycast(ray, out hitGround, rayLength, groundMask))
        {
            hitPoint = hitGround.point;
            // Height is flattened to 0 so that later vectors stay horizontal.
            hitPoint.y = 0f;
        }

        return hitPoint;
    }

    // 返回玩家指向触摸点的水平向量
    private Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        Vector3 direction = hitPoint - transform.position;
        direction.y = 0f;

        return direction;
    }

    // 触摸点有攻击对象（玩家、怪物）时返回玩家指向它的水平向量
    private Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        Collider[] colliderArray = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 targetDirection = Vector3.zero;

        // The first Player or Monster collider other than the player's own object wins, and
        // OverlapSphere gives no order by distance.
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
