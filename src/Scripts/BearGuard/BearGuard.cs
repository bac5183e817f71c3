/*
 * Runs a summoned bear guard on the server. It follows a target's position each frame, attacks
 * when told, and can be killed by hits or by its lifetime running out. It switches between
 * following its owner and chasing an enemy. The owner is stored only as a GameObject name and
 * found again with GameObject.Find, so owner lookups, kill credit and hit sounds rely on names
 * being unique. Two repeating timers, CheckLock and CheckBearGuardAttack, set the isTargetLocked
 * and isOutOfAttack flags. Update and SetSpot read those flags to stop or resume the NavMeshAgent
 * and to decide whether a new target may replace the owner.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BearGuard : NetworkBehaviour
{
    // 击中熊守卫的武器类型，数值为一次命中减少的次数
    public enum WeaponType
    {
        ARCHER = 1,
        JOKER = 2
    }

    // 熊守卫攻击的音效
    public AudioClip bearGuardAttackSound;
    // 熊守卫死亡的音效
    public AudioClip bearGuardDieSound;

    // 熊守卫的存在时间
    public float lifeTime;
    // 熊守卫死亡后延迟销毁的时间
    public float destroyDelay;
    // 检查目标是否进入攻击范围的间隔
    public float lockCheckInterval;
    // 检查目标是否离主人太远的间隔
    public float attackCheckInterval;
    // 目标离主人的最大追击距离
    public float attackMaxDistance;

    // 攻击半径
    public float attackRadius;
    // 攻击角度
    public float attackAngle;
    // 攻击伤害
    public int attackDamage;

    // 熊守卫的音效组件
    private AudioSource audioSource;
    // 服务器同步的动画组件
    private NetworkAnimator networkAnimator;
    // 熊守卫的刚体组件
    private Rigidbody rigBody;

    // 熊守卫的寻路组件
    private NavMeshAgent navMeshAgent;
    // 熊守卫主人的名称
    private string owner;
    // 寻路的默认速度
    private float defaultSpeed;
    // 熊守卫还能承受的命中次数
    private int expireCount;
    // 寻路是否已停止
    private bool isNavMeshAgentStopped = false;
    // 目标是否在攻击范围内
    private bool isTargetLocked = false;
    // 目标是否离主人太远
    private bool isOutOfAttack = false;
    // 当前跟随或攻击的目标
    private GameObject playerSpot = null;
    // 目标玩家的状态组件
    private PlayerEffect playerSpotEffect = null;
    // 目标机器人的状态组件
    private AIEffect aiSpotEffect = null;

    // 熊守卫预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        rigBody = GetComponent<Rigidbody>();

        navMeshAgent = GetComponent<NavMeshAgent>();
        // The agent's inspector speed is captured before any slowdown. SetMotionAttack compares
        // against it for exact equality to know when to restore it.
        defaultSpeed = navMeshAgent.speed;
        // Two units of life. A call of SetExpired(1) leaves 1, and a second one reaches 0 and
        // kills the guard. BearGuardLifeOut passes 2, so it always finishes a fresh guard in one
        // call.
        expireCount = 2;
        isNavMeshAgentStopped = false;
        isTargetLocked = false;
        isOutOfAttack = false;

        // PreStartClient also runs on a host, so the lifetime timer is scheduled only where
        // isServer holds. This keeps death authority with the server.
        if (isServer)
        {
            Invoke("BearGuardLifeOut", lifeTime);
        }
    }

    // 服务器端每帧更新追击和动画
    [ServerCallback]
    private void Update()
    {
        // 攻击时减速
        SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // 目标在攻击范围内时停止寻路
        if (isTargetLocked)
        {
            // StopNavMeshAgent and ResumeNavMeshAgent are guarded by isNavMeshAgentStopped, so
            // calling them every frame only changes the agent on a real transition.
            StopNavMeshAgent();
        }
        else
        {
            ResumeNavMeshAgent();
        }

        // A dead guard still runs the slowdown and stop logic above but no longer retargets or
        // moves. This return keeps it from walking while the death animation and delayed Destroy
        // play.
        if (expireCount <= 0)
        {
            return;
        }
        // When the target has died, the guard falls back to its owner. No destination is set on
        // that frame, and the owner is followed from the next frame. If the owner itself is dead,
        // neither inner branch changes anything, so the guard stops updating its destination.
        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
        {
            if (playerSpot != null && playerSpot.name != owner)
            {
                // If the owner object cannot be found, the dead target stays in playerSpot and
                // this branch repeats every frame.
                GameObject ownerObject = GameObject.Find(owner);
                if (ownerObject != null)
                {
                    playerSpot = ownerObject;
                    playerSpotEffect = ownerObject.GetComponent<PlayerEffect>();
                    aiSpotEffect = ownerObject.GetComponent<AIEffect>();
                }
            }
        }
        else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
        {
            if (playerSpot != null && playerSpot.name != owner)
            {
                GameObject ownerObject = GameObject.Find(owner);
                if (ownerObject != null)
                {
                    playerSpot = ownerObject;
                    playerSpotEffect = ownerObject.GetComponent<PlayerEffect>();
                    aiSpotEffect = ownerObject.GetComponent<AIEffect>();
                }
            }
        }
        else
        {
            if (playerSpot != null)
            {
                // The destination is refreshed every frame because the target keeps moving.
                navMeshAgent.SetDestination(playerSpot.transform.position);
            }
        }

        // 移动动画
        bool isMove = (navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance) && !isNavMeshAgentStopped;
        Animating(isMove);
    }

    // 被玩家推挤时增大阻力
    private void OnCollisionEnter(Collision collision)
    {
        // Only Player-tagged colliders without a NavMeshAgent raise the drag to 50, which makes
        // the guard hard to shove. The one-second reset is scheduled only if none is pending.
        if (collision.collider.CompareTag("Player") && collision.collider.GetComponent<NavMeshAgent>() == null)
        {
            rigBody.drag = 50f;
            if (!IsInvoking("ResetRestrictDrag"))
            {
                Invoke("ResetRestrictDrag", 1f);
            }
        }
    }

    // 持续被玩家推挤时延后恢复阻力
    private void OnCollisionStay(Collision collisionInfo)
    {
        // This runs on every physics step of contact and reschedules the reset. The drag therefore
        // drops back one second after the last contact rather than after the first.
        if (collisionInfo.collider.CompareTag("Player"))
        {
            if (IsInvoking("ResetRestrictDrag"))
            {
                CancelInvoke("ResetRestrictDrag");
            }
            Invoke("ResetRestrictDrag", 1f);
        }
    }

    // 玩家离开时恢复阻力
    private void OnCollisionExit(Collision collisionInfo)
    {
        if (collisionInfo.collider.CompareTag("Player"))
        {
            // 0.5 is the same resting value that ResetRestrictDrag restores, so leaving contact
            // and the timer both end in the same state.
            rigBody.drag = 0.5f;
        }
    }

    // 恢复阻力
    private void ResetRestrictDrag()
    {
        rigBody.drag = 0.5f;
    }

    // 设置跟随或攻击的目标
    public void SetSpot(GameObject spotGO)
    {
        // 死去的目标不理会
        PlayerEffect spotPlayerEffect = spotGO.GetComponent<PlayerEffect>();
        AIEffect spotAIEffect = spotGO.GetComponent<AIEffect>();
        // spotGO must be non-null. A dead player or AI is refused before any state changes.
        if (spotPlayerEffect != null && spotPlayerEffect.CheckDead())
        {
            return;
        }
        if (spotAIEffect != null && spotAIEffect.CheckDead())
        {
            return;
        }

        // 只设置一次目标
        if (playerSpot != spotGO)
        {
            // 第一个目标
            if (playerSpot == null)
            {
                playerSpot = spotGO;
                playerSpotEffect = spotPlayerEffect;
                aiSpotEffect = spotAIEffect;
            }
            // 跟随主人时换成新目标
            else if (playerSpot.name == owner && !isOutOfAttack)
            {
                playerSpot = spotGO;
                playerSpotEffect = spotPlayerEffect;
                aiSpotEffect = spotAIEffect;
                if (!IsInvoking("CheckBearGuardAttack"))
                {
                    InvokeRepeating("CheckBearGuardAttack", 0f, attackCheckInterval);
                }
            }
        }
    }

    // 攻击进入攻击范围的目标
    public void SetAttack(GameObject attackGO)
    {
        if (attackGO.name == owner)
        {
            return;
        }

        // 只攻击当前目标
        if (attackGO == playerSpot)
        {
            if (!IsInvoking("CheckLock"))
            {
                // CheckLock cancels itself once the target leaves attackRadius, and each new
                // SetAttack restarts it.
                InvokeRepeating("CheckLock", 0f, lockCheckInterval);
            }

            // 面向目标并攻击
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
            {
                Vector3 targetDir = attackGO.transform.position - transform.position;
                // LookRotation uses the full offset, including any height difference, so the guard
                // may tilt toward a target above or below it.
                transform.rotation = Quaternion.LookRotation(targetDir);
                AnimatingAttack();
                SetMotionAttack(true);
            }
        }
    }

    // 设置主人的名称
    public void SetOwner(string name)
    {
        owner = name;
    }

    // 返回主人的名称
    public string GetOwner()
    {
        return owner;
    }

    // 减少熊守卫还能承受的命中次数，用完则死亡
    public void SetExpired(int count)
    {
        // Hits that arrive after death do nothing, so the death RPC and animation fire only once.
        if (expireCount <= 0)
        {
            return;
        }

        expireCount -= count;
        if (expireCount <= 0)
        {
            // The RPC disables physics and schedules destruction on clients. The die trigger goes
            // through NetworkAnimator so every instance plays it.
            RpcBearGuardExpired();
            AnimatingDie();
        }
    }

    // 检查熊守卫是否已死亡
    public bool GetExpired()
    {
        return expireCount <= 0;
    }

    // 熊守卫死亡后关闭碰撞和寻路并销毁
    [ClientRpc]
    private void RpcBearGuardExpired()
    {
        GetComponent<CapsuleCollider>().enabled = false;
        GetComponent<Rigidbody>().detectCollisions = false;
        GetComponent<Rigidbody>().isKinematic = true;
        // The stop happens before the agent is disabled. StopNavMeshAgent skips disabled agents,
        // so reversing the order would leave the stopped flag unset.
        StopNavMeshAgent();
        GetComponent<NavMeshAgent>().enabled = false;

        // The sound is rescheduled instead of stacked, so a repeated RPC still plays it only once,
        // 0.1 s later.
        if (IsInvoking("DieSound"))
        {
            CancelInvoke("DieSound");
        }
        Invoke("DieSound", 0.1f);

        // The lifetime timer exists only on the server instance. Cancelling it stops a later
        // SetExpired(2), which would be ignored anyway since the count is already at or below
        // zero.
        if (IsInvoking("BearGuardLifeOut"))
        {
            CancelInvoke("BearGuardLifeOut");
        }
        Destroy(gameObject, destroyDelay);
    }

    // 播放死亡音效
    private void DieSound()
    {
        audioSource.clip = bearGuardDieSound;
        audioSource.Play();
    }

    // 攻击动画事件：对前方扇形内除主人以外的玩家造成伤害
    private void BearGuardHit()
    {
        // Clearing the trigger here stops a trigger queued during the swing from starting a second
        // attack right away.
        networkAnimator.animator.ResetTrigger("IsAttacking");
        if (expireCount <= 0)
        {
            return;
        }

        // 攻击音效
        audioSource.clip = bearGuardAttackSound;
        audioSource.Play();

        // The attack sound plays on every instance that runs the animation event, but damage is
        // resolved only on the server.
        if (!isServer)
        {
            return;
        }

        // 攻击范围内的碰撞体
        Collider[] list = Physics.OverlapSphere(transform.position, attackRadius);

        for (int i = 0; i < list.Length; i++)
        {
            if (list[i].gameObject != gameObject && list[i].gameObject.name != owner)
            {
                Vector3 targetDir = list[i].transform.position - transform.position;
                // A collider counts if it lies inside half the attack angle on either side of
                // forward. For example, attackAngle 90 accepts targets less than 45° off the
                // facing direction.
                if (Vector3.Angle(transform.forward, targetDir) < attackAngle / 2f)
                {
                    // Only Player-tagged objects are damaged. Monster-tagged colliders in the cone
                    // are passed over.
                    if (list[i].CompareTag("Player"))
                    {
                        // 石像鬼治疗中不受伤害
                        GargoyleCure gargoyleCure = list[i].GetComponent<GargoyleCure>();
                        AIGargoyleCure aiGargoyleCure = list[i].GetComponent<AIGargoyleCure>();
                        if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
                        {
                            continue;
                        }
                        PlayerHealth playerHealth = list[i].GetComponent<PlayerHealth>();
                        AIHealth aiHealth = list[i].GetComponent<AIHealth>();

                        int damage = attackDamage;

                        // 石像鬼进化后的物理伤害
                        GargoyleEvolve gargoyleEvolve = list[i].GetComponent<GargoyleEvolve>();
                        AIGargoyleEvolve aiGargoyleEvolve = list[i].GetComponent<AIGargoyleEvolve>();
                        if (gargoyleEvolve != null)
                        {
                            // A gargoyle's evolve component may replace the base damage, and the
                            // player version is checked before the AI version.
                            damage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
                        }
                        else if (aiGargoyleEvolve != null)
                        {
                            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
                        }

                        // 击杀计分
                        if (playerHealth != null && playerHealth.TakeDamage(damage))
                        {
                            CheckAddKill();
                        }
                        else if (aiHealth != null && aiHealth.TakeDamage(damage))
                        {
                            CheckAddKill();
                        }
                        RpcBearGuardHit(list[i].name);
                    }
                }
            }
        }
    }

    // 在所有客户端播放被击中的音效
    [ClientRpc]
    private void RpcBearGuardHit(string name)
    {
        // The target is found by name, so this needs names that are unique on every client.
        GameObject target = GameObject.Find(name);
        if (target == null)
        {
            return;
        }

        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();
        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    // 检查目标是否在攻击范围内
    private void CheckLock()
    {
        if (playerSpot == null)
        {
            isTargetLocked = false;
            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }
            return;
        }
        // Squared lengths avoid a square root. With attackRadius 3, the target counts as locked
        // while the squared distance is below 9.
        Vector3 between = playerSpot.transform.position - transform.position;
        if (between.sqrMagnitude < attackRadius * attackRadius)
        {
            isTargetLocked = true;
        }
        else
        {
            // Going out of range both unlocks, which lets Update resume the agent, and stops the
            // timer until the next SetAttack.
            isTargetLocked = false;
            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }
        }
    }

    // 给主人增加击杀数
    private void CheckAddKill()
    {
        if (!string.IsNullOrEmpty(owner))
        {
            // Kill credit goes to the owner looked up by name. If no owner is set or it is gone,
            // the kill is simply not counted.
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject == null)
            {
                return;
            }
            PlayerScore playerScore = ownerObject.GetComponent<PlayerScore>();
            AIScore aiScore = ownerObject.GetComponent<AIScore>();
            if (playerScore != null)
            {
                playerScore.AddKill();
            }
            else if (aiScore != null)
            {
                aiScore.AddKill();
            }
        }
    }

    // 设置唯一的名称
    public void SetUniqueName(string name)
    {
        // The rename is carried out only through the ClientRpc. It takes effect on the instances
        // that run that RPC.
        RpcSetUniqueName(name);
    }

    // 在所有客户端设置唯一的名称
    [ClientRpc]
    private void RpcSetUniqueName(string name)
    {
        transform.name = name;
    }

    // 攻击时减速，攻击结束恢复速度
    private void SetMotionAttack(bool isAttack)
    {
        if (isAttack)
        {
            // The speed toggles only between defaultSpeed and 1. If something else has set another
            // value, neither branch changes it. For example, with defaultSpeed 3.5, attacking
            // drops the speed to 1 and it goes back to 3.5 afterwards.
            if (navMeshAgent.speed == defaultSpeed)
            {
                navMeshAgent.speed = 1f;
            }
        }
        else
        {
            if (navMeshAgent.speed == 1f)
            {
                navMeshAgent.speed = defaultSpeed;
            }
        }
    }

    // 检查当前的动画状态
    private bool CheckCurrentAnimatorState(string name)
    {
        // Only layer 0's current state is checked. A state that is still being blended into does
        // not match yet.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    // 停止寻路
    private void StopNavMeshAgent()
    {
        // These guards skip the call when the agent has already been disabled (as after death) or
        // the object is inactive.
        if (!isNavMeshAgentStopped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Stop();
            isNavMeshAgentStopped = true;
        }
    }

    // 恢复寻路
    private void ResumeNavMeshAgent()
    {
        if (isNavMeshAgentStopped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Resume();
            isNavMeshAgentStopped = false;
        }
    }

    // 移动动画
    private void Animating(bool isMove)
    {
        // The bool is set on the local Animator, while triggers below go through
        // NetworkAnimator.SetTrigger.
        networkAnimator.animator.SetBool("IsMoving", isMove);
    }

    // 攻击动画
    private void AnimatingAttack()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    // 死亡动画
    private void AnimatingDie()
    {
        networkAnimator.SetTrigger("IsDying");
    }

    // 存在时间结束
    private void BearGuardLifeOut()
    {
        // 2 equals the starting expireCount, so lifetime expiry is always fatal.
        SetExpired(2);
    }

    // 目标离主人太远时回到主人身边
    private void CheckBearGuardAttack()
    {
        // If the guard is back on its owner or has no target, the pull-back state is cleared and
        // this timer stops until SetSpot starts it again.
        if (playerSpot == null || playerSpot.name == owner)
        {
            isOutOfAttack = false;
            if (IsInvoking("CheckBearGuardAttack"))
            {
                CancelInvoke("CheckBearGuardAttack");
            }
            return;
        }
        GameObject ownerObject = GameObject.Find(owner);
        // While the owner cannot be found, the check does nothing and keeps repeating.
        if (ownerObject == null)
        {
            return;
        }
        // The distance is taken between the target and the owner, not the guard. With
        // attackMaxDistance 10, a target whose squared distance to the owner reaches 100 is
        // dropped and the guard returns to the owner.
        Vector3 between = playerSpot.transform.position - ownerObject.transform.position;
        if (between.sqrMagnitude >= attackMaxDistance * attackMaxDistance)
        {
            isOutOfAttack = true;
            playerSpot = ownerObject;
            playerSpotEffect = ownerObject.GetComponent<PlayerEffect>();
            aiSpotEffect = ownerObject.GetComponent<AIEffect>();
        }
    }
}
