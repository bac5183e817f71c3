/*
 * Gives an AI wizard a timed, chance-based trap cast. Once CheckCastWizTrap starts a repeating
 * check, each check tests death, skill slot, behavior, cooldown, status effects, ammo and a random
 * roll before it starts the trap animation. The server-side skillTimer counts up every frame and
 * is reset on each cast, so wizTrapInterval acts as a cooldown. WizTrap then plays the sound on
 * every instance and, on the server only, spawns a WizTrap object that carries the caster's name
 * and current ammo count, then consumes ammo.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWizardWizTrap : NetworkBehaviour
{
    public GameObject wizTrapInstance;
    public AudioClip wizardWizTrapSound;
    public float checkSkillInterval;
    public float wizTrapInterval;
    public int castSkillProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIWizardBalls aiWizardBalls;
    private float skillTimer;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiWizardBalls = GetComponent<AIWizardBalls>();

        // Starting at the full interval lets the first check pass the cooldown at once.
        skillTimer = wizTrapInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    public void CheckCastWizTrap()
    {
        // The guard keeps repeated calls from stacking several schedules.
        if (!IsInvoking("CheckWizTrap"))
            InvokeRepeating("CheckWizTrap", checkSkillInterval, checkSkillInterval);
    }

    void CheckWizTrap()
    {
        // The repeating check stops until CheckCastWizTrap is called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO)
        {
            if (IsInvoking("CheckWizTrap"))
                CancelInvoke("CheckWizTrap");

            return;
        }

        // Random.Range(0, 10) yields 0 to 9, so a castSkillProbability of 3 casts on rolls 0, 1
        // and 2, about 30% per check.
        if (aiMotion.GetAIBehavior() == AIBehavior.Attack || skillTimer < wizTrapInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || aiWizardBalls.GetAmmo() <= 1 || Random.Range(0, 10) >= castSkillProbability)
            return;

        skillTimer = 0.0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsWizTrapping");
        networkAnimator.animator.SetInteger("Ammo", aiWizardBalls.GetAmmo());
    }

    void WizTrap()
    {
        networkAnimator.animator.ResetTrigger("IsWizTrapping");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = wizardWizTrapSound;
        audioSource.Play();

        if (!isServer)
            return;

        SetWizTrap();
        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }

    void SetWizTrap()
    {
        GameObject wizTrap = Instantiate(wizTrapInstance, transform.position, Quaternion.LookRotation(transform.up, -transform.forward)) as GameObject;
        wizTrap.GetComponent<WizTrap>().SetOwner(transform.name, aiWizardBalls.GetAmmo());
        NetworkServer.Spawn(wizTrap);
        aiWizardBalls.ConsumeAmmo(true);
    }
}
