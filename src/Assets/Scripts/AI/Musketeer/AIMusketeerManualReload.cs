/*
 * Runs the reload skill for skill slot one and hands control back and forth with
 * AIMusketeerReload, which covers the other slots. CheckCastManualReload starts a repeating
 * CheckManualReload poll. When ammo is below full and the cooldown has passed, the poll can start
 * a reload if the AI is patrolling, or fleeing at enough distance from the target. In that case it
 * stops the AI, enters Cast and fires the IsReloading trigger. ManualReload then clears both
 * triggers, and on the server it refills ammo and returns the AI to Patrol.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMusketeerManualReload : NetworkBehaviour
{
    public float checkSkillInterval;
    public float manualReloadInterval;
    public float checkManualReloadDistance;
    private NetworkAnimator networkAnimator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIMusketeerReload aiMusketeerReload;
    private float skillTimer;
    private GameObject targetSpot;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiMusketeerReload = GetComponent<AIMusketeerReload>();
        // Starting at the full interval lets the first reload happen without waiting for the
        // cooldown.
        skillTimer = manualReloadInterval;
    }

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }
        skillTimer += Time.deltaTime;
    }

    public void CheckCastManualReload(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckManualReload"))
        {
            InvokeRepeating("CheckManualReload", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckManualReload()
    {
        if (aiEffect.CheckDead())
        {
            if (IsInvoking("CheckManualReload"))
            {
                CancelInvoke("CheckManualReload");
            }
        }
        else if (aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE)
        {
            // With another slot, the poll ends and polling moves to AIMusketeerReload's automatic
            // check. That check hands back here when slot one is active.
            if (IsInvoking("CheckManualReload"))
            {
                CancelInvoke("CheckManualReload");
            }
            aiMusketeerReload.CheckCastReload(targetSpot);
        }
        else if (aiMotion.GetAIBehavior() != AIBehavior.Cast && aiMotion.GetAIBehavior() != AIBehavior.Attack && skillTimer >= manualReloadInterval && !aiEffect.CheckTremble() && !aiEffect.CheckStun())
        {
            // A reload may start whenever ammo is below maxAmmo plus extraAmmo, not only when it
            // is empty.
            if (!aiMusketeerReload.CheckAmmoFull())
            {
                if (aiMotion.GetAIBehavior() == AIBehavior.Patrol)
                {
                    skillTimer = 0;
                    aiMotion.StopNavMeshAgent();
                    aiMotion.SetAIBehavior(AIBehavior.Cast);
                    networkAnimator.SetTrigger("IsReloading");
                }
                else if (aiMotion.GetAIBehavior() == AIBehavior.Flee)
                {
                    // Squared distances skip a square root. A distance of 5 compares against 25,
                    // so a fleeing AI reloads only when the target is at least 5 units away.
                    if ((targetSpot.transform.position - transform.position).sqrMagnitude >= checkManualReloadDistance * checkManualReloadDistance)
                    {
                        skillTimer = 0;
                        aiMotion.StopNavMeshAgent();
                        aiMotion.SetAIBehavior(AIBehavior.Cast);
                        networkAnimator.SetTrigger("IsReloading");
                    }
                }
            }
        }
    }

    private void ManualReload()
    {
        // Triggers are cleared on every instance; the ammo refill and the behavior change run only
        // on the server.
        networkAnimator.animator.ResetTrigger("IsReloading");
        networkAnimator.animator.ResetTrigger("IsAttacking");
        if (!isServer)
        {
            return;
        }
        aiMusketeerReload.ReloadAmmo();
        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }
}
