/*
 * Gives an AI wizard a timed, chance-based ward cast in skill slot one, polled by a repeating
 * check that CheckCastWizWard starts. Unlike the trap cast there is no animation step: a passing
 * check spawns the ward at once with the caster's name and ammo count, consumes ammo and tells
 * clients to play the sound. The check stops itself when the wizard dies, leaves slot one or
 * returns to patrol.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWizardWizWard : NetworkBehaviour
{
    public AudioClip wizardWizWardSound;
    public GameObject wizWardInstance;
    public float checkSkillInterval;
    public float wizWardInterval;
    public int castSkillProbability;

    private GameObject wizWard;
    private AudioSource audioSource;
    private AIMotion aiMotion;
    private AISkill aiSkill;
    private AIEffect aiEffect;
    private AIWizardBalls aiWizardBalls;
    private float skillTimer;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();

        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiWizardBalls = GetComponent<AIWizardBalls>();

        skillTimer = wizWardInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    public void CheckCastWizWard()
    {
        if (!IsInvoking("CheckWizWard"))
            InvokeRepeating("CheckWizWard", checkSkillInterval, checkSkillInterval);
    }

    void CheckWizWard()
    {
        // Patrol here cancels the schedule rather than just skipping one check.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckWizWard"))
                CancelInvoke("CheckWizWard");

            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < wizWardInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || aiWizardBalls.GetAmmo() <= 1 || Random.Range(0, 10) >= castSkillProbability)
            return;

        skillTimer = 0.0f;
        aiMotion.StopNavMeshAgent();
        WizWardCast();
    }

    void WizWardCast()
    {
        wizWard = Instantiate(wizWardInstance, transform.position, transform.rotation) as GameObject;
        WizWard wizWardScript = wizWard.GetComponent<WizWard>();
        // The owner is set before spawning and SetWizWard after it, with the ammo read before
        // ConsumeAmmo lowers it.
        wizWardScript.SetOwner(transform.name);
        NetworkServer.Spawn(wizWard);
        wizWardScript.SetWizWard(aiWizardBalls.GetAmmo(), transform.name);
        aiWizardBalls.ConsumeAmmo(true);

        RpcWizWardCast();
    }

    [ClientRpc]
    void RpcWizWardCast()
    {
        audioSource.clip = wizardWizWardSound;
        audioSource.Play();
    }

    /// <summary>
    /// Only the latest ward is tracked, since each cast overwrites wizWard.
    /// </summary>
    public void DestroyWizWard()
    {
        if (wizWard != null)
            Destroy(wizWard);
    }
}
