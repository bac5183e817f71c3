/*
 * Casts a death ball at a locked target on the server: CheckCastDeathBall stores the target and
 * starts a repeating CheckDeathBall, which waits for cooldown, a clear state, a probability roll,
 * range and the aim lock from AINecromancerAttack, then turns toward the target and fires the
 * enchanting trigger. CastDeathBall plays the sound on every instance, and only the server spawns
 * the ball from shootPoint and returns behavior to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AINecromancerDeathBall : NetworkBehaviour
{
    public AudioClip deathBallSound;
    public GameObject deathBall;
    public Transform shootPoint;
    public float checkSkillInterval;
    public float deathBallMaxDistance;
    public float deathBallInterval;
    public int castSkillProbability;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;
    AINecromancerAttack aiNecromancerAttack;
    float skillTimer;
    GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiNecromancerAttack = GetComponent<AINecromancerAttack>();
        // Starting at the full interval allows a cast on the first check that passes the other
        // conditions.
        skillTimer = deathBallInterval;
    }

    [ServerCallback]
    void Update()
    {
        skillTimer += Time.deltaTime;
    }

    void CastDeathBall()
    {
        // Clearing the trigger keeps a leftover trigger from replaying the cast animation.
        networkAnimator.animator.ResetTrigger("IsEnchanting");

        audioSource.clip = deathBallSound;
        audioSource.Play();

        if (!isServer)
            return;

        GameObject deathBallGO = Instantiate(deathBall, shootPoint.position, shootPoint.rotation) as GameObject;
        DeathBall deathBallScript = deathBallGO.GetComponent<DeathBall>();
        deathBallScript.SetDeathBallOwner(transform.name);

        NetworkServer.Spawn(deathBallGO);

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    public void CheckCastDeathBall(GameObject spotGO)
    {
        targetSpot = spotGO;

        if (!IsInvoking("CheckDeathBall"))
            InvokeRepeating("CheckDeathBall", checkSkillInterval, checkSkillInterval);
    }

    void CheckDeathBall()
    {
        // Death, a skill slot other than two, or Patrol stop the repeat; the conditions after this
        // only skip one tick.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDeathBall"))
                CancelInvoke("CheckDeathBall");

            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            aiMotion.GetAIBehavior() == AIBehavior.Flee ||
            skillTimer < deathBallInterval ||
            aiEffect.CheckTremble() ||
            aiEffect.CheckStun() ||
            Random.Range(0, 10) >= castSkillProbability)
            return;

        Vector3 attackDirection = targetSpot.transform.position - transform.position;

        // Besides range, the basic attack's ray must currently hit the target, so a blocked target
        // is not cast at even when close enough.
        if (attackDirection.sqrMagnitude < deathBallMaxDistance * deathBallMaxDistance && aiNecromancerAttack.GetTargetLocked())
        {
            skillTimer = 0.0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            // Prevent fighter stopping attacking in changes from chase to attack. 
            if (!aiEffect.CheckCramp())
                transform.rotation = Quaternion.LookRotation(attackDirection);

            networkAnimator.SetTrigger("IsEnchanting");
        }
    }
}
