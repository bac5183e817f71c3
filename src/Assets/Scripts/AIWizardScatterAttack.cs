/*
 * Handles the wizard's slot-zero skill, which fires all stored balls at once.
 * AIWizardAttack.SetSpot calls CheckCastScatterAttack, which records the target and starts a
 * repeating CheckScatterAttack. When that finds a locked aim and its conditions pass, it switches
 * AIMotion to Cast and sets the animator trigger. ScatterCast, run later from the animation side,
 * spawns one WizBall per ball on the server, empties the ammo and returns the AI to Attack.
 * skillTimer, advanced in Update, keeps at least scatterAttackInterval between casts.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWizardScatterAttack : NetworkBehaviour
{
    public AudioClip wizardScatterAttackSound;      // index = 17
    public GameObject wizBallInstance;
    public Transform[] shootPointsOdd;
    public Transform[] shootPointsEven;
    public float checkSkillInterval;
    public float scatterAttackInterval;
    /// <summary>
    /// Chance out of 10 per check; with 4, the roll passes 40 percent of the time.
    /// </summary>
    public int castSkillProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private AIMotion aiMotion;
    private AISkill aiSkill;
    private AIEffect aiEffect;
    private AIWizardAttack aiWizardAttack;
    private AIWizardBalls aiWizardBalls;
    private float skillTimer;
    private GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiWizardAttack = GetComponent<AIWizardAttack>();
        aiWizardBalls = GetComponent<AIWizardBalls>();

        // Starting the timer at the full interval allows the first cast without waiting out a
        // cooldown.
        skillTimer = scatterAttackInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    // by AIWizardAttack.cs, interface
    public void CheckCastScatterAttack(GameObject spotGO)
    {
        targetSpot = spotGO;
        // The first check comes after checkSkillInterval, not at once; the guard keeps a single
        // timer.
        if (!IsInvoking("CheckScatterAttack"))
            InvokeRepeating("CheckScatterAttack", checkSkillInterval, checkSkillInterval);
    }

    void CheckScatterAttack()
    {
        // Stops checking for good when dead, when the skill slot has changed or when patrolling; a
        // later SetSpot starts it again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckScatterAttack"))
                CancelInvoke("CheckScatterAttack");
            return;
        }
        // These only skip a tick: fleeing, cooldown, tremble, stun, ammo of 1 or less, or a failed
        // roll.
        if (aiMotion.GetAIBehavior() == AIBehavior.Flee || skillTimer < scatterAttackInterval ||
            aiEffect.CheckTremble() || aiEffect.CheckStun() || aiWizardBalls.GetAmmo() <= 1 || Random.Range(0, 10) >= castSkillProbability)
            return;

        if (aiWizardAttack.GetTargetLocked())
        {
            // The cooldown restarts only when a cast actually begins.
            skillTimer = 0;

            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            Vector3 diff = targetSpot.transform.position - transform.position;

            if (!aiEffect.CheckCramp())
                transform.rotation = Quaternion.LookRotation(diff);

            networkAnimator.SetTrigger("IsScattering");
            networkAnimator.animator.SetInteger("Ammo", aiWizardBalls.GetAmmo());
        }
    }

    // by AnimatingScatterHook() in AIMotion.cs
    void ScatterCast()
    {
        networkAnimator.animator.ResetTrigger("IsScattering");
        audioSource.clip = wizardScatterAttackSound;
        audioSource.Play();

        if (!isServer)
            return;

        ScatterShoot();
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    void ScatterShoot()
    {
        // here is for multiple spawn with many AI player instance per game
        int ammo = aiWizardBalls.GetAmmo();
        // Ammo parity picks the shoot point array; ammo 3 uses shootPointsOdd[0] to [2], so each
        // array needs as many entries as the largest ammo of its parity.
        if (ammo % 2 == 0)
        {
            for (int i = 0; i < ammo; i++)
            {
                GameObject goWizBall = Instantiate(wizBallInstance, shootPointsEven[i].position, shootPointsEven[i].rotation) as GameObject;
                WizBall wbWizBall = goWizBall.GetComponent<WizBall>();
                wbWizBall.SetOwner(transform.name);
                NetworkServer.Spawn(goWizBall);
            }
        }
        else
        {
            for (int i = 0; i < ammo; i++)
            {
                GameObject goWizBall = Instantiate(wizBallInstance, shootPointsOdd[i].position, shootPointsOdd[i].rotation) as GameObject;
                WizBall wbWizBall = goWizBall.GetComponent<WizBall>();
                wbWizBall.SetOwner(transform.name);
                NetworkServer.Spawn(goWizBall);
            }
        }

        // Spending all ammo here sets it to zero after every ball has spawned.
        aiWizardBalls.ConsumeAmmo(true);      // all ammo spend
    }
}
