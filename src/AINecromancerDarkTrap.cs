/*
 * Places a dark trap at a target's position on the server: CheckCastDarkTrap stores the target and
 * starts a repeating CheckDarkTrap, which waits for cooldown, a clear state, a probability roll
 * and range, then switches to Cast and fires the trapping trigger. CastDarkTrap then spawns the
 * trap at the position recorded when the cast began and returns behavior to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AINecromancerDarkTrap : NetworkBehaviour
{
    public GameObject darkTrap;
    public float darkTrapHeight;
    public float checkSkillInterval;
    public float darkTrapMaxDistance;
    public float darkTrapInterval;
    public int castSkillProbability;

    NetworkAnimator networkAnimator;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    Vector3 darkTrapPosition;
    float skillTimer;
    GameObject targetSpot;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        darkTrapPosition = Vector3.zero;
        // Starting the timer at the full interval lets the first cast happen without waiting out a
        // cooldown.
        skillTimer = darkTrapInterval;
    }

    [ServerCallback]
    void Update()
    {
        // Server only, and counts up without limit; a cast resets it to zero.
        skillTimer += Time.deltaTime;
    }

    void CastDarkTrap()
    {
        networkAnimator.animator.ResetTrigger("IsTrapping");

        if (!isServer)
            return;

        GameObject darkTrapGO = Instantiate(darkTrap, darkTrapPosition, Quaternion.identity) as GameObject;
        DarkTrap darkTrapScript = darkTrapGO.GetComponent<DarkTrap>();
        darkTrapScript.SetDarkTrapOwner(transform.name);

        NetworkServer.Spawn(darkTrapGO);

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    /// <summary>
    /// Each call replaces the target, but the repeat is started only once and keeps running until
    /// CheckDarkTrap cancels it.
    /// </summary>
    public void CheckCastDarkTrap(GameObject spotGO)
    {
        targetSpot = spotGO;

        if (!IsInvoking("CheckDarkTrap"))
            InvokeRepeating("CheckDarkTrap", checkSkillInterval, checkSkillInterval);
    }

    void CheckDarkTrap()
    {
        // Death, a skill slot other than one, or Patrol end the checks entirely, and a later
        // CheckCastDarkTrap is needed to start them again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDarkTrap"))
                CancelInvoke("CheckDarkTrap");

            return;
        }

        // These conditions only skip this tick; the repeat keeps running and retries after
        // checkSkillInterval.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            aiMotion.GetAIBehavior() == AIBehavior.Flee ||
            skillTimer < darkTrapInterval ||
            aiEffect.CheckTremble() ||
            aiEffect.CheckStun() ||
            Random.Range(0, 10) >= castSkillProbability)
            return;

        Vector3 attackDirection = targetSpot.transform.position - transform.position;

        // Squared distances avoid a square root: with darkTrapMaxDistance 5, a target 4 units away
        // gives 16 < 25 and the cast starts.
        if (attackDirection.sqrMagnitude < darkTrapMaxDistance * darkTrapMaxDistance)
        {
            skillTimer = 0.0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            networkAnimator.SetTrigger("IsTrapping");
            // Position is captured at cast start with a fixed height, so a target that moves
            // during the animation is not followed.
            darkTrapPosition = targetSpot.transform.position;
            darkTrapPosition.y = darkTrapHeight;
        }
    }
}
