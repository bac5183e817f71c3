/*
 * Runs an AI's cloak skill and its fade effect over the network. CheckCastCloak starts a repeating
 * roll that, when the skill slot, behaviour, cooldown and chance allow, sets the synced isCloaking
 * flag. The flag's hook swaps in fade materials, hides the arcane effect and plays the sound. On
 * the server, the hook also schedules the timed LoseCloak and a repeating proximity check that
 * ends the cloak early when a Player-tagged collider comes near. Every frame the renderers'
 * materials are lerped toward the fade target, and after an uncloak the original materials are
 * restored following a delay.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAssassinCloak : NetworkBehaviour
{      
    public AudioClip assassinCloakSound;

    public Material materialOtherFadein;
    public Material materialOtherFadeout;
    
    public Material weaponMaterialOtherFadein;
    public Material weaponMaterialOtherFadeout;

    public SkinnedMeshRenderer bodyMeshRenderer;    
    public MeshRenderer eyeMeshRenderer;
    public MeshRenderer weaponMeshRenderer;

    public float cloakDuration;
    public float cloakCheckDelay;
    public float cloakCheckInterval;
    public float cloakCheckRadius;
    public float cloakLerpTime;
    public float cloakResetMaterialDelay;
    public float checkSkillInterval;
    public float cloakInterval;

    public int castSkillProbability;

    private AudioSource audioSource;

    private Material bodyInitialMaterial;
    private Material weaponInitialMaterial;
                
    private AIMotion aiMotion;           
    private AIEffect aiEffect;
    private AISkill aiSkill;

    private float skillTimer;

    /// <summary>
    /// With a hook set, UNet does not assign the field itself, so OnHookCloak must store the new
    /// value.
    /// </summary>
    [SyncVar(hook = "OnHookCloak")]
    private bool isCloaking;
   
    public override void PreStartClient()
    {        
        audioSource = GetComponent<AudioSource>();
                
        // Kept so ResetCloakMaterial can put these back after the fade materials have replaced
        // them.
        bodyInitialMaterial = bodyMeshRenderer.material;
        weaponInitialMaterial = weaponMeshRenderer.material;

        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        // Starting at the full interval means the first roll is not blocked by the cooldown.
        skillTimer = cloakInterval;
    }

    // Update is called once per frame
    void Update()
    {
        skillTimer += Time.deltaTime;

        Cloaking();
    }

    private void Cloaking()
    {      
        Material bodyMat = null;
        Material weaponMat = null;

        if (isCloaking)
        {
            // While cloaked the target is the fade-out material; the hook has just set fade-in as
            // the starting point, so the fade runs from one toward the other.
            bodyMat = materialOtherFadeout;
            weaponMat = weaponMaterialOtherFadeout;
        }
        else
        {
            bodyMat = materialOtherFadein;
            weaponMat = weaponMaterialOtherFadein;
        }

        // Each frame moves a fraction cloakLerpTime * deltaTime of the remaining gap. For example,
        // 3 at 60 fps gives 0.05 per frame. The eye uses the body target.
        bodyMeshRenderer.material.Lerp(bodyMeshRenderer.material, bodyMat, cloakLerpTime * Time.deltaTime);
        eyeMeshRenderer.material.Lerp(eyeMeshRenderer.material, bodyMat, cloakLerpTime * Time.deltaTime);
        weaponMeshRenderer.material.Lerp(weaponMeshRenderer.material, weaponMat, cloakLerpTime * Time.deltaTime);
    }

    public void CheckCastCloak()
    {        
        // Guard against stacking a second repeating invocation when this is called again.
        if (!IsInvoking("CheckCloak"))
        {
            InvokeRepeating("CheckCloak", checkSkillInterval, checkSkillInterval);
        }        
    }

    private void CheckCloak()
    {        
        // Stops the repeating roll for good on death or when the skill slot is not zero; only
        // another CheckCastCloak restarts it.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO)
        {
            if (IsInvoking("CheckCloak"))
            {
                CancelInvoke("CheckCloak");
            }
            return;
        }

        // Skips this tick without cancelling, so the roll resumes once casting or attacking ends.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Attack)
        {
            return;
        }
        if (skillTimer < cloakInterval || aiEffect.CheckTremble() || aiEffect.CheckStun())
        {
            return;
        }
        // The integer Range returns 0 to 9, so a probability of 3 passes on rolls 0 to 2, a 30%
        // chance; 10 or more always passes.
        if (Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        skillTimer = 0.0f;
        aiMotion.StopNavMeshAgent();

        isCloaking = true;
    }

    private void OnHookCloak(bool isCloak)
    {
        isCloaking = isCloak;

        if (isCloak)
        {
            bodyMeshRenderer.material = materialOtherFadein;
            eyeMeshRenderer.material = materialOtherFadein;
            weaponMeshRenderer.material = weaponMaterialOtherFadein;

            aiSkill.HideArcane(true);

            audioSource.clip = assassinCloakSound;
            audioSource.Play();
        }
        else
        {
            // Restarting the delay means repeated uncloaks restore the materials only once, after
            // the latest one.
            if (IsInvoking("ResetCloakMaterial"))
            {
                CancelInvoke("ResetCloakMaterial");
            }
            Invoke("ResetCloakMaterial", cloakResetMaterialDelay);
        }

        if (isServer)
        {
            if (isCloak)
            {                
                // A recloak replaces the pending timeout, so the full duration counts again from
                // now.
                if (IsInvoking("LoseCloak"))
                {
                    CancelInvoke("LoseCloak");
                }                      
                Invoke("LoseCloak", cloakDuration);

                if (!IsInvoking("CheckNearTarget"))
                {
                    InvokeRepeating("CheckNearTarget", cloakCheckDelay, cloakCheckInterval);
                }                
            }
        }
    }

    private void CheckNearTarget()
    {
        // Once the flag is cleared, the repeating proximity check cancels itself.
        if (!isCloaking)
        {
            if (IsInvoking("CheckNearTarget"))
            {
                CancelInvoke("CheckNearTarget");
            }
            return;
        }

        Collider[] viewColliders = Physics.OverlapSphere(transform.position, cloakCheckRadius);

        int i = 0;
        while (i < viewColliders.Length)
        {
            // The sphere also returns this object's own collider, which is skipped here.
            if (viewColliders[i].gameObject != gameObject)
            {
                if (viewColliders[i].CompareTag("Player"))
                {
                    // Ending now makes the pending timed end unneeded.
                    if (IsInvoking("LoseCloak"))
                    {
                        CancelInvoke("LoseCloak");
                    }                    
                    LoseCloak();
                    break;
                }
            }
            i++;
        }
    }

    public void LoseCloak()
    {
        if (isCloaking)
        {
            isCloaking = false;
        }
    }

    private void ResetCloakMaterial()
    {
        bodyMeshRenderer.material = bodyInitialMaterial;
        // The eye has no stored material of its own and takes the body's original.
        eyeMeshRenderer.material = bodyInitialMaterial;
        weaponMeshRenderer.material = weaponInitialMaterial;

        aiSkill.HideArcane(false);
    }

    /// <summary>
    /// Re-hides the arcane effect only while cloaked, for callers that may have shown it again.
    /// </summary>
    public void CheckCloakHideArcane()
    {
        if (isCloaking)
        {
            aiSkill.HideArcane(true);
        }
    }

    public bool CheckCloaking()
    {
        return isCloaking;
    }
}
