/*
 * Moves and turns the local player's rigidbody each physics step, using a direction set through
 * SetMotion. FixedUpdate turns first and then moves along the resulting facing, so while cramped
 * the movement follows a rotation that lags the input. Move applies the freezing slowdown and the
 * assassin back-stab lunge, then reports the distance moved to PlayerEffect. When venom deals
 * damage, Move asks the server through a Command to apply it and credit the kill.
 */
using UnityEngine;
using UnityEngine.Networking;


public class PlayerMotion : NetworkBehaviour
{
    // 玩家的移动速度
    public float moveSpeed;
    // 玩家的刚体组件
    Rigidbody rigBody;
    // 玩家的动画控制组件
    Animator animator;
    // 玩家的状态组件
    PlayerEffect playerEffect;
    // 刺客的攻击组件(只有刺客才有)
    AssassinAttack assassinAttack;

    // 玩家是否在移动
    bool isMoving;
    // 玩家移动或转向的方向
    Vector3 motionDirection;
    // 刺客背刺突进的当前速度
    float backStabSpeed;

    // 玩家预启动
    public override void PreStartClient()
    {
        // 刚体组件初始化
        rigBody = GetComponent<Rigidbody>();
        // 动画控件初始化
        animator = GetComponent<Animator>();
        // 状态组件初始化
        playerEffect = GetComponent<PlayerEffect>();
        // 刺客攻击组件初始化
        assassinAttack = GetComponent<AssassinAttack>();

        // 玩家移动状态初始化
        isMoving = false;
        // 玩家移动方向初始化
        motionDirection = Vector3.zero;
        // 背刺突进速度初始化
        backStabSpeed = 0;
    }

    // 本地玩家在物理帧中转向并移动
    void FixedUpdate()
    {
        // Only the owning client drives movement, so other copies do nothing here.
        if (!isLocalPlayer)
        {
            return;
        }

        Quaternion rotation = Turning();
        Move(rotation * Vector3.forward);
    }

    // 设置玩家是否移动以及移动或转向的方向
    public void SetMotion(bool isMotion, Vector3 direction)
    {
        isMoving = isMotion;
        motionDirection = direction;
        // The moving flag reaches the animator as soon as it is set, rather than on the next
        // physics step.
        Animating();
    }

    // 玩家转向移动方向，痉挛状态时缓慢转向
    Quaternion Turning()
    {
        if (motionDirection == Vector3.zero)
        {
            // With no direction the current rotation is kept, so Move continues along the present
            // facing.
            return rigBody.rotation;
        }

        Quaternion targetRotation = Quaternion.LookRotation(motionDirection);
        if (playerEffect.CheckCramp())
        {
            // Under cramp the player turns only part of the way each step; with a lerp rate of 5
            // and a 0.02 fixed step, t is 0.1, covering 10% of the remaining angle.
            targetRotation = Quaternion.Lerp(rigBody.rotation, targetRotation, playerEffect.GetCrampTurnLerpTime() * Time.fixedDeltaTime);
        }
        rigBody.MoveRotation(targetRotation);

        return targetRotation;
    }

    // 玩家向前移动，冻结状态时减速，剧毒状态时按移动距离扣血
    void Move(Vector3 forward)
    {
        float speed = moveSpeed;
        if (playerEffect.CheckFrozen())
        {
            // Freezing scales the speed; for example, moveSpeed 6 with a rate of 0.5 gives 3.
            speed = moveSpeed * playerEffect.GetFrozenBasicMoveRate();
        }

        // 刺客背刺时向前突进
        float speedSmoothVelocity = 0;
        if (assassinAttack != null && assassinAttack.CheckBackStab() && CheckCurrentAnimatorState("BackAttack"))
        {
            // backStabSpeed eases toward the current speed only while the back stab is active and
            // the animator is in the BackAttack state; otherwise it is reset to zero.
            backStabSpeed = Mathf.SmoothDamp(backStabSpeed, speed, ref speedSmoothVelocity, assassinAttack.GetBackStabSmoothTime());
        }
        else
        {
            backStabSpeed = 0;
        }

        if (!isMoving)
        {
            // Without input the assassin still lunges at backStabSpeed; with input the normal
            // speed applies.
            speed = backStabSpeed;
        }

        // Standing still returns early, so no venom damage is taken without movement.
        if (speed == 0)
        {
            return;
        }

        Vector3 movement = forward * speed * Time.fixedDeltaTime;
        rigBody.MovePosition(rigBody.position + movement);

        // Venom damage depends on the distance moved this step, and the venom owner's name is sent
        // so the server can credit the kill.
        int venomousDamage = playerEffect.CheckVenomous(movement.magnitude);
        if (venomousDamage > 0)
        {
            CmdMotionTakeVenomousDamage(playerEffect.GetVenomousOwner(), venomousDamage);
        }
    }

    // 设置移动动画
    void Animating()
    {
        animator.SetBool("IsMoving", isMoving);
    }

    // 判断当前的动画状态
    bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    // 服务器端剧毒扣血，玩家死亡时给剧毒的释放者增加击杀数
    [Command]
    void CmdMotionTakeVenomousDamage(string name, int damage)
    {
        // A kill is credited only when this damage kills the player and a venom owner name is
        // known; a PlayerScore takes precedence over an AIScore.
        if (GetComponent<PlayerHealth>().TakeDamage(damage) && name != string.Empty)
        {
            GameObject owner = GameObject.Find(name);
            if (owner != null)
            {
                PlayerScore ownerPlayerScore = owner.GetComponent<PlayerScore>();
                AIScore ownerAIScore = owner.GetComponent<AIScore>();
                if (ownerPlayerScore != null)
                {
                    ownerPlayerScore.AddKill();
                }
                else if (ownerAIScore != null)
                {
                    ownerAIScore.AddKill();
                }
            }
        }
    }
}
