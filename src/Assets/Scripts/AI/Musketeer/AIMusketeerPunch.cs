/*
 * Runs a musketeer AI's close-range stun punch, used while the skill slot is zero. A repeating
 * CheckPunch poll decides to punch when the target is within punchRadius. It then stops the AI,
 * enters Cast, turns to the target and fires the IsPunching trigger. While the punch runs, motion
 * orientation is switched on. Punch then sweeps a sphere in front of the AI. It stuns
 * Player-tagged targets inside the cone, expires Monster-tagged summons, returns the AI to Attack
 * and switches orientation off.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMusketeerPunch : NetworkBehaviour
{
    public AudioClip musketeerPunchSound;
    public float punchRadius;
    public float punchAngle;
    public float stunDuration;
    public float checkSkillInterval;
    public float punchInterval;
    /// <summary>
    /// Chance out of 10: a cast needs Random.Range(0, 10) below this value.
    /// </summary>
    public int castSkillProbability;
    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private float skillTimer;
    private GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // Starting at the full interval lets the first punch skip the cooldown.
        skillTimer = punchInterval;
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

    public void CheckCastPunch(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckPunch"))
        {
            InvokeRepeating("CheckPunch", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckPunch()
    {
        // Dead, skill slot other than zero, or patrolling ends the poll until CheckCastPunch is
        // called again.
        if (aiEffect.CheckDead() || (aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO) || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckPunch"))
            {
                CancelInvoke("CheckPunch");
            }
        }
        else if (aiMotion.GetAIBehavior() != AIBehavior.Cast && skillTimer >= punchInterval && !aiEffect.CheckTremble() && !aiEffect.CheckStun() && (Random.Range(0, 10) < castSkillProbability))
        {
            Vector3 direction = targetSpot.transform.position - transform.position;
            // Squared range check: with a punchRadius of 2, the target must be less than 4 squared
            // units, meaning under 2 units away.
            if (direction.sqrMagnitude < punchRadius * punchRadius)
            {
                skillTimer = 0;
                aiMotion.StopNavMeshAgent();
                aiMotion.SetAIBehavior(AIBehavior.Cast);
                if (!aiEffect.CheckCramp())
                {
                    transform.rotation = Quaternion.LookRotation(direction);
                }
                networkAnimator.SetTrigger("IsPunching");
                // Motion orientation stays on during the punch. If Punch has not run after 0.5
                // seconds, the scheduled SetPunchOver turns it off.
                aiMotion.SetMotionOrientation(true);
                if (IsInvoking("SetPunchOver"))
                {
                    CancelInvoke("SetPunchOver");
                }
                Invoke("SetPunchOver", 0.5f);
            }
        }
    }

    private void Punch()
    {
        networkAnimator.animator.ResetTrigger("IsPunching");
        audioSource.clip = musketeerPunchSound;
        audioSource.Play();
        if (!isServer)
        {
            return;
        }
        // The sphere is centred on the AI and skips this object's own colliders.
        Collider[] targets = Physics.OverlapSphere(transform.position, punchRadius);
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameObject != gameObject)
            {
                if (targets[i].CompareTag("Player"))
                {
                    Vector3 targetDirection = targets[i].transform.position - transform.position;
                    // Cone test on the full 3D angle: a punchAngle of 90 accepts targets within 45
                    // degrees of forward.
                    if (Vector3.Angle(transform.forward, targetDirection) < punchAngle / 2)
                    {
                        PunchDamage(targets[i].gameObject);
                    }
                }
                else if (targets[i].CompareTag("Monster"))
                {
                    Vector3 summonDirection = targets[i].transform.position - transform.position;
                    if (Vector3.Angle(transform.forward, summonDirection) < punchAngle / 2)
                    {
                        CheckSummons(targets[i].gameObject);
                    }
                }
            }
        }
        // The AI returns to Attack even if nothing was hit. The pending SetPunchOver is replaced
        // by a call right away.
        aiMotion.SetAIBehavior(AIBehavior.Attack);
        if (IsInvoking("SetPunchOver"))
        {
            CancelInvoke("SetPunchOver");
        }
        SetPunchOver();
    }

    /// <summary>
    /// An active GargoyleCure or AIGargoyleCure cancels both the stun and the hit sound.
    /// </summary>
    private void PunchDamage(GameObject punchObj)
    {
        GargoyleCure gargoyleCure = punchObj.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = punchObj.GetComponent<AIGargoyleCure>();
        if ((gargoyleCure != null && gargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
        {
            return;
        }
        PlayerEffect playerEffect = punchObj.GetComponent<PlayerEffect>();
        AIEffect aiEffect = punchObj.GetComponent<AIEffect>();
        if (playerEffect != null)
        {
            playerEffect.SetStun(stunDuration);
        }
        else
        {
            // A Player-tagged target without PlayerEffect must carry AIEffect, which this branch
            // uses.
            aiEffect.SetStun(stunDuration);
        }
        // The target is sent by name. A client that finds no object with that name plays no sound.
        RpcPunch(punchObj.name);
    }

    [ClientRpc]
    private void RpcPunch(string name)
    {
        GameObject punchObj = GameObject.Find(name);
        if (punchObj == null)
        {
            return;
        }
        PlayerHealth playerHealth = punchObj.GetComponent<PlayerHealth>();
        AIHealth aiHealth = punchObj.GetComponent<AIHealth>();
        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    private void SetPunchOver()
    {
        aiMotion.SetMotionOrientation(false);
    }

    /// <summary>
    /// Monster-tagged targets are not stunned. A matching summon is expired, only the first match
    /// in this chain acts, and any other Monster is left alone.
    /// </summary>
    private void CheckSummons(GameObject checkObj)
    {
        if (checkObj == null)
        {
            return;
        }
        if (checkObj.GetComponent<QuakeTotem>() != null)
        {
            checkObj.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<FireTotem>() != null)
        {
            checkObj.GetComponent<FireTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<ShockTotem>() != null)
        {
            checkObj.GetComponent<ShockTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<JokerDuplication>() != null)
        {
            checkObj.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (checkObj.GetComponent<PlantGuard>() != null)
        {
            checkObj.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (checkObj.GetComponent<WolfGuard>() != null)
        {
            checkObj.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (checkObj.GetComponent<BearGuard>() != null)
        {
            checkObj.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }
}
