/*
 * Drives a networked guard that follows a target, attacks players in front of it and dies after a
 * set lifetime or when expired. Two child trigger scripts feed it: one offers follow candidates
 * through SetSpot, the other reports players in reach through SetAttack. Update runs only on the
 * server. It steers the NavMeshAgent toward the chosen target and falls back to the owner, looked
 * up by object name, once that target dies. Damage in WolfGuardHit is applied only on the server,
 * and hit sounds and expiry are sent to clients through RPCs. The target, the owner and the lock
 * and out-of-range flags are shared between Update, SetSpot and the repeating checks CheckLock and
 * CheckWolfGuardAttack.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class WolfGuard : NetworkBehaviour
{
    public enum WeaponType { ARCHER = 1 }
    public AudioClip wolfGuardAttackSound;
    public AudioClip wolfGuardDieSound;

    /// <summary>
    /// Seconds after start at which the server calls WolfGuardLifeOut, which removes the guard's
    /// single life.
    /// </summary>
    public float lifeTime;
    /// <summary>
    /// Delay passed to Destroy once the guard has expired.
    /// </summary>
    public float destroyDelay;
    /// <summary>
    /// Repeat interval for CheckLock, which SetAttack starts.
    /// </summary>
    public float lockCheckInterval;
    /// <summary>
    /// Repeat interval for CheckWolfGuardAttack, which SetSpot starts when it replaces the owner as
    /// target.
    /// </summary>
    public float attackCheckInterval;
    /// <summary>
    /// Distance from the owner, compared squared, at or beyond which the current target is dropped
    /// in favour of the owner.
    /// </summary>
    public float attackMaxDistance;

    /// <summary>
    /// Used both as the hit sphere in WolfGuardHit and as the lock distance in CheckLock.
    /// </summary>
    public float attackRadius;
    /// <summary>
    /// Full cone width in degrees: a collider is hit only if its angle from forward is under half
    /// of this, so 90 allows 45 degrees to either side.
    /// </summary>
    public float attackAngle;
    public int attackDamage;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private Rigidbody rigBody;

    private NavMeshAgent navMeshAgent;
    private String owner;
    private float defaultSpeed;
    /// <summary>
    /// Remaining lives. It starts at 1, so one SetExpired(1) kills the guard, and any value at or
    /// below 0 means dead.
    /// </summary>
    private int expireCount;
    /// <summary>
    /// Tracks whether StopNavMeshAgent has stopped the agent, so Stop and Resume are each called
    /// only when the state changes.
    /// </summary>
    private bool isNavMeshAgentStopped = false;
    /// <summary>
    /// Set by CheckLock while the target is inside attackRadius, and Update keeps the agent stopped
    /// while it is true.
    /// </summary>
    private bool isTargetLocked = false;
    /// <summary>
    /// Set when CheckWolfGuardAttack pulls the guard back to its owner, and while true SetSpot
    /// won't swap the owner for a new target. The next check run clears it, so with
    /// attackCheckInterval 0.5 new candidates are refused for up to half a second.
    /// </summary>
    private bool isOutOfAttack = false;
    /// <summary>
    /// Current follow target. It may be the owner itself, in which case the guard just follows its
    /// owner.
    /// </summary>
    private GameObject playerSpot = null;
    private PlayerEffect playerSpotEffect = null;
    private AIEffect aiSpotEffect = null;

    /// <summary>
    /// Caches components and resets state. Only the server schedules the lifetime expiry, so
    /// clients learn of death through RpcWolfGuardExpired.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        rigBody = GetComponent<Rigidbody>();

        navMeshAgent = GetComponent<NavMeshAgent>();
        // Kept so SetMotionAttack can restore the speed after slowing to 1 for attacks.
        defaultSpeed = navMeshAgent.speed;
        expireCount = 1;
        isNavMeshAgentStopped = false;
        isTargetLocked = false;
        isOutOfAttack = false;

        if (isServer)
        {
            Invoke("WolfGuardLifeOut", lifeTime);
        }
    }

    /// <summary>
    /// The agent is stopped or resumed before the expiry check, so this still happens after death.
    /// Only a living guard picks destinations or updates the move animation.
    /// </summary>
    [ServerCallback]
    private void Update()
    {
        // Attack motion
        SetMotionAttack(CheckCurrentAnimatorState("Attack"));

        // NavMeshAgent
        if (isTargetLocked)
        {
            StopNavMeshAgent();
        }
        else
        {
            ResumeNavMeshAgent();
        }

        if (expireCount <= 0)
        {
            return;
        }
        // A dead target sends the guard back to its owner. If the dead target already is the
        // owner, or no object has the owner's name, nothing changes and no destination is set this
        // frame.
        if (playerSpotEffect != null && playerSpotEffect.CheckDead())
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
                // The destination is sent again every frame so the agent follows a moving target.
                navMeshAgent.SetDestination(playerSpot.transform.position);
            }
        }

        // Animation
        bool isMove = (navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance) && !isNavMeshAgentStopped;
        // The guard counts as moving while the agent has more than its stopping distance left and
        // isn't stopped by the lock.
        Animating(isMove);
    }

    /// <summary>
    /// Bumping a player that has no NavMeshAgent raises drag to 50 so the guard resists being
    /// pushed. It also schedules ResetRestrictDrag one second later unless a reset is already
    /// pending.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag("Player") && collision.collider.GetComponent<NavMeshAgent>() == null)
        {
            rigBody.drag = 50f;
            if (!IsInvoking("ResetRestrictDrag"))
            {
                Invoke("ResetRestrictDrag", 1f);
            }
        }
    }
    /// <summary>
    /// Every physics step of contact with any Player pushes the reset one second further, so drag
    /// stays high until contact ends or a second passes after the last stay.
    /// </summary>
    private void OnCollisionStay(Collision collisionInfo)
    {
        if (collisionInfo.collider.CompareTag("Player"))
        {
            if (IsInvoking("ResetRestrictDrag"))
            {
                CancelInvoke("ResetRestrictDrag");
            }
            Invoke("ResetRestrictDrag", 1f);
        }
    }
    /// <summary>
    /// Leaving a player restores the normal drag of 0.5 at once, without waiting for the pending
    /// reset.
    /// </summary>
    private void OnCollisionExit(Collision collisionInfo)
    {
        if (collisionInfo.collider.CompareTag("Player"))
        {
            rigBody.drag = 0.5f;
        }
    }
    private void ResetRestrictDrag()
    {
        rigBody.drag = 0.5f;
    }

    private void OnTriggerStay(Collider other)
    {
    }

    /// <summary>
    /// Ignores candidates with a Werewolf controller and dead candidates. A candidate is taken when
    /// there is no target; otherwise it can only replace the owner as target, and not right after
    /// an out-of-range pull-back.
    /// </summary>
    public void SetSpot(GameObject spotGO)
    {
        // Target
        if (!CheckWolfGuardTarget(spotGO))
        {
            return;
        }

        // 死没死啊 你说
        PlayerEffect spotPlayerEffect = spotGO.GetComponent<PlayerEffect>();
        AIEffect spotAIEffect = spotGO.GetComponent<AIEffect>();
        if (spotPlayerEffect != null && spotPlayerEffect.CheckDead())
        {
            return;
        }
        if (spotAIEffect != null && spotAIEffect.CheckDead())
        {
            return;
        }

        // Set target once
        if (playerSpot != spotGO)
        {
            // Set
            if (playerSpot == null)
            {
                // The first target is taken directly, and this branch doesn't start the
                // owner-distance watch.
                playerSpot = spotGO;
                playerSpotEffect = spotPlayerEffect;
                aiSpotEffect = spotAIEffect;
            }
            // Set owner
            else if (playerSpot.name == owner && !isOutOfAttack)
            {
                playerSpot = spotGO;
                playerSpotEffect = spotPlayerEffect;
                aiSpotEffect = spotAIEffect;
                // Starts the watch that returns the guard to its owner if this target gets too far
                // from the owner.
                if (!IsInvoking("CheckWolfGuardAttack"))
                {
                    InvokeRepeating("CheckWolfGuardAttack", 0f, attackCheckInterval);
                }
            }
        }
    }

    /// <summary>
    /// Acts only on the current target, never the owner. It starts the lock check and, when the
    /// animator is in Idle or Move, turns to face the target and triggers the attack.
    /// </summary>
    public void SetAttack(GameObject attackGO)
    {
        if (attackGO.name == owner)
        {
            return;
        }

        // Target
        if (!CheckWolfGuardTarget(attackGO))
        {
            return;
        }

        // Attack once
        if (attackGO == playerSpot)
        {
            if (!IsInvoking("CheckLock"))
            {
                InvokeRepeating("CheckLock", 0f, lockCheckInterval);
            }

            // Face & Attack motion
            if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
            {
                Vector3 targetDir = attackGO.transform.position - transform.position;
                // The direction includes height difference, so the guard can tilt toward targets
                // above or below it.
                transform.rotation = Quaternion.LookRotation(targetDir);
                AnimatingAttack();
                // Slows the agent right away rather than waiting for Update to see the Attack
                // state.
                SetMotionAttack(true);
            }
        }
    }

    /// <summary>
    /// The owner is held as an object name, and every owner lookup here uses GameObject.Find with
    /// it, so it must match the owner object's name.
    /// </summary>
    public void SetOwner(String name)
    {
        owner = name;
    }

    public String GetOwner()
    {
        return owner;
    }

    /// <summary>
    /// Subtracts count from the remaining lives. The first call that reaches zero or below tells
    /// clients to shut the guard down and fires the dying trigger, and later calls do nothing; with
    /// expireCount 1, SetExpired(1) leaves 0 and kills it.
    /// </summary>
    public void SetExpired(int count)
    {
        if (expireCount <= 0)
        {
            return;
        }

        expireCount -= count;
        if (expireCount <= 0)
        {
            RpcWolfGuardExpired();
            AnimatingDie();
        }
    }

    public bool GetExpired()
    {
        return expireCount <= 0;
    }

    /// <summary>
    /// Runs on every client. It turns off collisions and physics response, stops and disables
    /// navigation, plays the die sound after 0.1 seconds, cancels any pending lifetime call and
    /// destroys the object after destroyDelay.
    /// </summary>
    [ClientRpc]
    private void RpcWolfGuardExpired()
    {
        GetComponent<CapsuleCollider>().enabled = false;
        GetComponent<Rigidbody>().detectCollisions = false;
        GetComponent<Rigidbody>().isKinematic = true;
        // Must come before the agent is disabled, because StopNavMeshAgent does nothing on a
        // disabled agent.
        StopNavMeshAgent();
        GetComponent<NavMeshAgent>().enabled = false;

        if (IsInvoking("DieSound"))
        {
            CancelInvoke("DieSound");
        }
        Invoke("DieSound", 0.1f);

        if (IsInvoking("WolfGuardLifeOut"))
        {
            CancelInvoke("WolfGuardLifeOut");
        }
        Destroy(gameObject, destroyDelay);
    }

    private void DieSound()
    {
        audioSource.clip = wolfGuardDieSound;
        audioSource.Play();
    }

    /// <summary>
    /// Clears the attack trigger on every instance and plays the attack sound unless the guard is
    /// dead. Only the server then applies damage.
    /// </summary>
    private void WolfGuardHit()
    {
        // Server or DontDestroy
        networkAnimator.animator.ResetTrigger("IsAttacking");
        if (expireCount <= 0)
        {
            return;
        }

        // Audio
        audioSource.clip = wolfGuardAttackSound;
        audioSource.Play();

        // DontDestroy
        if (!isServer)
        {
            return;
        }

        // Get collectors
        Collider[] list = Physics.OverlapSphere(transform.position, attackRadius);

        // Get all able to be attacked monster
        for (int i = 0; i < list.Length; i++)
        {
            // Skips the guard's own object and the owner. Any other collider counts only if it
            // lies inside the forward cone and is tagged Player.
            if (list[i].gameObject != gameObject && list[i].gameObject.name != owner)
            {
                Vector3 targetDir = list[i].transform.position - transform.position;
                // The angle is measured in 3D, so height difference also counts against the cone.
                if (Vector3.Angle(transform.forward, targetDir) < attackAngle / 2f)
                {
                    if (list[i].CompareTag("Player"))
                    {
                        // 大宇宙如果正在披着人皮就不能打到后者
                        GargoyleCure gargoyleCure = list[i].GetComponent<GargoyleCure>();
                        AIGargoyleCure aiGargoyleCure = list[i].GetComponent<AIGargoyleCure>();
                        // A player whose cure check is active takes no damage and gets no hit
                        // effect.
                        if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
                        {
                            continue;
                        }
                        PlayerHealth playerHealth = list[i].GetComponent<PlayerHealth>();
                        AIHealth aiHealth = list[i].GetComponent<AIHealth>();

                        // Pre get damage if any
                        int damage = attackDamage;

                        // 大宇宙
                        GargoyleEvolve gargoyleEvolve = list[i].GetComponent<GargoyleEvolve>();
                        AIGargoyleEvolve aiGargoyleEvolve = list[i].GetComponent<AIGargoyleEvolve>();
                        // An evolve component may replace the base damage, with PlayerHealth-side
                        // GargoyleEvolve checked before AIGargoyleEvolve.
                        if (gargoyleEvolve != null)
                        {
                            damage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
                        }
                        else if (aiGargoyleEvolve != null)
                        {
                            damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
                        }

                        // Kill score
                        if (playerHealth != null && playerHealth.TakeDamage(damage))
                        {
                            // A true result from TakeDamage credits the owner with a kill through
                            // CheckAddKill.
                            CheckAddKill();
                        }
                        else if (aiHealth != null && aiHealth.TakeDamage(damage))
                        {
                            CheckAddKill();
                        }
                        // Visual effect for all
                        RpcWolfGuardHit(list[i].name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clients find the hit object by name and play its hit sound, preferring PlayerHealth over
    /// AIHealth. A name that matches no object is ignored.
    /// </summary>
    [ClientRpc]
    private void RpcWolfGuardHit(String name)
    {
        // Get target
        GameObject target = GameObject.Find(name);
        if (target == null)
        {
            return;
        }

        // PlayerHealth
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

    /// <summary>
    /// Repeats while the target stays inside attackRadius, keeping the lock on. A missing or
    /// farther target clears the lock and stops the repeat, and SetAttack must start it again; with
    /// attackRadius 2 and a target 1.5 away, 2.25 &lt; 4, so the guard stays locked.
    /// </summary>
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
        Vector3 between = playerSpot.transform.position - transform.position;
        if (between.sqrMagnitude < attackRadius * attackRadius)
        {
            isTargetLocked = true;
        }
        else
        {
            isTargetLocked = false;
            if (IsInvoking("CheckLock"))
            {
                CancelInvoke("CheckLock");
            }
        }
    }

    /// <summary>
    /// Looks up the owner by name and adds a kill through PlayerScore if it has one, otherwise
    /// through AIScore.
    /// </summary>
    private void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject != null)
            {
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
    }

    /// <summary>
    /// Renames the guard on all clients through the RPC.
    /// </summary>
    public void SetUniqueName(String name)
    {
        RpcSetUniqueName(name);
    }

    [ClientRpc]
    private void RpcSetUniqueName(String name)
    {
        transform.name = name;
    }

    /// <summary>
    /// Switches between the kept speed and an attack speed of 1, changing speed only from the other
    /// known value. If defaultSpeed is itself 1, both branches leave it at 1.
    /// </summary>
    private void SetMotionAttack(bool isAttack)
    {
        if (isAttack)
        {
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

    private bool CheckCurrentAnimatorState(String name)
    {
        // Reads only base layer 0's current state, so during a transition the state being left
        // still counts.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    private void StopNavMeshAgent()
    {
        // Skipped on a disabled agent or an inactive object, and then the flag stays unchanged.
        if (!isNavMeshAgentStopped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Stop();
            isNavMeshAgentStopped = true;
        }
    }

    private void ResumeNavMeshAgent()
    {
        if (isNavMeshAgentStopped && navMeshAgent.enabled && gameObject.activeSelf)
        {
            navMeshAgent.Resume();
            isNavMeshAgentStopped = false;
        }
    }

    private void Animating(bool isMove)
    {
        networkAnimator.animator.SetBool("IsMoving", isMove);
    }

    private void AnimatingAttack()
    {
        // Goes through the NetworkAnimator so the trigger is sent to the other instances.
        networkAnimator.SetTrigger( "IsAttacking");
    }

    private void AnimatingDie()
    {
        networkAnimator.SetTrigger("IsDying");
    }

    /// <summary>
    /// Scheduled once by the server, lifeTime seconds after start.
    /// </summary>
    private void WolfGuardLifeOut()
    {
        SetExpired(1);
    }

    /// <summary>
    /// Repeats while the guard chases a target other than its owner. A target at least
    /// attackMaxDistance from the owner is swapped for the owner and isOutOfAttack is set; the next
    /// run, seeing the owner as target, clears the flag and stops. With attackMaxDistance 10 and a
    /// target 12 away, 144 &gt;= 100, so the guard is pulled back.
    /// </summary>
    private void CheckWolfGuardAttack()
    {
        if (playerSpot == null || playerSpot.name == owner)
        {
            isOutOfAttack = false;
            if (IsInvoking("CheckWolfGuardAttack"))
            {
                CancelInvoke("CheckWolfGuardAttack");
            }
            return;
        }
        GameObject ownerObject = GameObject.Find(owner);
        if (ownerObject == null)
        {
            // A missing owner leaves the target and the repeat as they are.
            return;
        }
        Vector3 between = playerSpot.transform.position - ownerObject.transform.position;
        if (between.sqrMagnitude >= attackMaxDistance * attackMaxDistance)
        {
            isOutOfAttack = true;
            playerSpot = ownerObject;
            playerSpotEffect = ownerObject.GetComponent<PlayerEffect>();
            aiSpotEffect = ownerObject.GetComponent<AIEffect>();
        }
    }

    /// <summary>
    /// Rejects candidates whose animator controller is named Werewolf. Each candidate must have an
    /// Animator with a controller, since both are read without checks.
    /// </summary>
    private bool CheckWolfGuardTarget(GameObject go)
    {
        Animator animator = go.GetComponent<Animator>();
        String name = animator.runtimeAnimatorController.name;

        if (name == "Werewolf")
        {
            return false;
        }
        return true;
    }
}
