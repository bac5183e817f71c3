/*
 * Holds the musketeer AI's ammo and runs automatic reloading for skill slots other than one. The
 * server starts with maxAmmo, ConsumeAmmo spends one round per call, and Update writes idle time
 * and ammo into the animator every frame. A repeating CheckReload poll puts the AI into Cast once
 * ammo is empty while it is patrolling, or while it is fleeing far enough from the target. Reload
 * then refills ammo and returns the AI to Patrol. When slot one becomes active, control passes to
 * AIMusketeerManualReload.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMusketeerReload : NetworkBehaviour
{
    public int maxAmmo;
    /// <summary>
    /// Bonus rounds added on a reload only while the skill slot is one.
    /// </summary>
    public int extraAmmo;
    public float checkReloadInterval;
    public float checkReloadDistance;
    private Animator animator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIMusketeerManualReload aiMusketeerManualReload;
    /// <summary>
    /// Seconds spent in the animator state named Idle on layer 0; the count resets to 0 on any
    /// other state.
    /// </summary>
    private float idleTimer;
    private int ammo;
    private GameObject targetSpot;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiMusketeerManualReload = GetComponent<AIMusketeerManualReload>();
        idleTimer = 0;
    }

    public override void OnStartServer()
    {
        // Ammo is set only on the server, so ConsumeAmmo and GetAmmo reflect server values.
        ammo = maxAmmo;
    }

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }
        if (CheckCurrentAnimatorState("Idle"))
        {
            idleTimer += Time.deltaTime;
        }
        else
        {
            idleTimer = 0;
        }
        
        // Animator parameters are written every server frame, after the idle timer is updated.
        Animating();
    }

    private void Reload()
    {
        animator.ResetTrigger("IsAttacking");
        animator.ResetTrigger("IsReloading");
        if (!isServer)
        {
            return;
        }
        ReloadAmmo();
        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }

    public bool CheckAmmoFull()
    {
        // Full means maxAmmo plus extraAmmo, the amount ReloadAmmo gives in slot one.
        return ammo == maxAmmo + extraAmmo;
    }

    public void ReloadAmmo()
    {
        // With maxAmmo 3 and extraAmmo 2, a slot-one reload sets ammo to 5 and any other slot sets
        // 3.
        ammo = maxAmmo + (aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE ? 0 : extraAmmo);
    }

    private void Animating()
    {
        animator.SetFloat("IdleTime", idleTimer);
        animator.SetInteger("Ammo", ammo);
    }

    public int GetAmmo()
    {
        return ammo;
    }

    public bool ConsumeAmmo()
    {
        // At zero or below nothing is spent and false is returned, so callers can refuse the shot.
        if (ammo <= 0)
        {
            return false;
        }
        ammo -= 1;
        return true;
    }

    private bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    public void CheckCastReload(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckReload"))
        {
            InvokeRepeating("CheckReload", checkReloadInterval, checkReloadInterval);
        }
    }

    private void CheckReload()
    {
        if (aiEffect.CheckDead())
        {
            if (IsInvoking("CheckReload"))
            {
                CancelInvoke("CheckReload");
            }
        }
        else if (aiSkill.GetSkillSlot() == Constants.SKILL_SLOT_ONE)
        {
            if (IsInvoking("CheckReload"))
            {
                CancelInvoke("CheckReload");
            }
            // The poll ends and slot-one reloading moves to AIMusketeerManualReload's poll.
            aiMusketeerManualReload.CheckCastManualReload(targetSpot);
        }
        else if (aiMotion.GetAIBehavior() != AIBehavior.Cast && aiMotion.GetAIBehavior() != AIBehavior.Attack && !aiEffect.CheckTremble() && !aiEffect.CheckStun())
        {
            // Unlike the manual path, this waits for an empty magazine, uses no cooldown and sets
            // no animator trigger. The Ammo parameter is the only value it feeds the animator.
            if (ammo <= 0)
            {
                if (aiMotion.GetAIBehavior() == AIBehavior.Patrol)
                {
                    aiMotion.StopNavMeshAgent();
                    aiMotion.SetAIBehavior(AIBehavior.Cast);
                }
                else if (aiMotion.GetAIBehavior() == AIBehavior.Flee)
                {
                    // With a checkReloadDistance of 4, a fleeing AI reloads only when the target
                    // is at least 4 units away, which is 16 squared.
                    if ((targetSpot.transform.position - transform.position).sqrMagnitude >= checkReloadDistance * checkReloadDistance)
                    {
                        aiMotion.StopNavMeshAgent();
                        aiMotion.SetAIBehavior(AIBehavior.Cast);
                    }
                }
            }
        }
    }
}
