/*
 * Runs a mage AI's chain-lightning skill over the network. On the server, CheckCastLightning
 * starts a repeating check that raises the animator bool once cooldown, state and a random roll
 * allow it. Update then waits for the Lightning animator state before picking a primary and a
 * secondary target. The targets are sent to clients by name, and the server hits them with a
 * repeating damage invoke. Every instance draws the beams from its synced client targets. If a
 * target is lost or goes out of range, SetLightningOver ends the cast.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AIMageLightning : NetworkBehaviour {
    // Child object
    public ParticleSystem lightningPrimaryEffect;
    public ParticleSystem lightningSecondaryEffect;
    // Common
    public float lightningRadius;
    public float lightningDamageRate;
    public float lightningInitialDelay;
    public float lightningBaseLength;
    public int lightningDamage;
    public float checkSkillInterval;
    public float lightningInterval;
    /// <summary>
    /// Chance out of ten for each check: CheckLightning casts only when Random.Range(0, 10), which
    /// yields 0 to 9, is below this value, so 3 gives 30% and 10 or more always passes the roll.
    /// </summary>
    public int castSkillProbability;
    // Client
    private GameObject lightningPrimaryTargetClient;
    private GameObject lightningSecondaryTargetClient;
    // Server
    private GameObject lightningPrimaryTargetServer;
    private GameObject lightningSecondaryTargetServer;
    // Other
    private AudioSource audioSourceLightning;
    private Animator animator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private float skillTimer;
    private bool isLightningStart;
    private GameObject targetSpot;

#region AIController    
    public override void PreStartClient() {
        // Child object
        audioSourceLightning = lightningPrimaryEffect.GetComponent<AudioSource>();
        //Parent object
        animator = GetComponent<Animator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // Starting at the full interval lets the first cast pass the cooldown check at once.
        skillTimer = lightningInterval;
        isLightningStart = false;
    }

    // Update is called once per frame
    void Update() {
        skillTimer += Time.deltaTime;
        // Effect
        Lightning();
        if (isServer) {
            CheckLightningInterrupt();
            // Set AI behavior
            if (aiEffect.CheckDead() == false) {
                // CheckLightning only raises the animator bool, so targets are picked here once
                // the animator has actually entered the Lightning state.
                if (isLightningStart == true && CheckCurrentAnimatorState("Lightning") == true) {
                    skillTimer = 0f;
                    aiMotion.StopNavMeshAgent();
                    aiMotion.SetAIBehavior(AIBehavior.Cast);
                    SetLightning();
                    isLightningStart = false;
                }
            }
        }
    }

    // Check skill
    public void CheckCastLightning(GameObject spotGO) {
        // The spot is replaced on every call, while the repeating check is started once and always
        // reads the latest spot.
        targetSpot = spotGO;
        if (IsInvoking("CheckLightning") == false) {
            InvokeRepeating("CheckLightning", checkSkillInterval, checkSkillInterval);
        }
    }

    // Check Lightning
    private void CheckLightning() {
        // Not yet
        if (aiEffect.CheckDead() == true || aiSkill.GetSkillSlot() != (int)AIMageSkillSlot.LIGHTNING || aiMotion.GetAIBehavior() == AIBehavior.Patrol) {
            // Death, another skill slot or patrolling stops polling altogether, and only a new
            // CheckCastLightning call resumes it.
            if (IsInvoking("CheckLightning") == true) {
                CancelInvoke("CheckLightning");
            }
            return;
        }
        // Cast condition
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee ||
         skillTimer < lightningInterval || aiEffect.CheckTremble() == true || aiEffect.CheckStun() == true || Random.Range(0, 10) >= castSkillProbability) {
            // Each of these only skips this tick (busy, cooldown not reached, tremble, stun or a
            // failed roll), and polling goes on.
            return;
        }
        // Check target, Cast hide
        if ((targetSpot.transform.position - transform.position).sqrMagnitude < lightningRadius * lightningRadius) {
            animator.SetBool("IsLightning", true);
            isLightningStart = true;
        }
    }
#endregion

#region Skill
    /// <summary>
    /// Clears targets on the server and the clients, which cancels the damage invoke, lowers the
    /// animator bool and returns a casting AI to Attack. If animator has not been fetched yet, it
    /// does nothing.
    /// </summary>
    private void SetLightningOver() {
        if (animator == null) {
            return;
        }
        // Clear target
        LightningTarget(string.Empty, string.Empty);
        // Set animator
        animator.SetBool("IsLightning", false);
        // Set AI behavior
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast) {
            aiMotion.SetAIBehavior(AIBehavior.Attack);
        }
    }

    // Cast Lightning skill START
    private void SetLightning() {
        // Calculate primary target
        GameObject primaryTargetObj = GetLightningTarget(gameObject);
        // The secondary search is centred on the primary, not on the mage, so the chain jumps
        // outward; without a primary there is no secondary.
        GameObject secondaryTargetObj = (primaryTargetObj != null) ? GetLightningTarget(primaryTargetObj) : null;
        // Targets travel as names so they can go through the RPC, and an empty string means none.
        // If no primary is found, the client target stays null and Lightning ends the cast on the
        // next frame.
        LightningTarget((primaryTargetObj != null) ? primaryTargetObj.name : string.Empty,
         (secondaryTargetObj != null) ? secondaryTargetObj.name : string.Empty);
    }
    
    // Calculate lightning start target by distance.
    private GameObject GetLightningTarget(GameObject targetObj) {
        GameObject selectedTargetObj = null;
        // Zero doubles as "nothing chosen yet", so the first valid collider is always taken.
        float sqrMinDistance = 0.0f;
        // The caster and the centre object are skipped, so a secondary search never returns the
        // primary or the mage.
        Collider[] hitColliders = Physics.OverlapSphere(targetObj.transform.position, lightningRadius);
        for (int i = 0; i < hitColliders.Length; i++) {
            if (hitColliders[i].gameObject == gameObject || hitColliders[i].gameObject == targetObj) {
                continue;
            }
            PlayerHealth playerHealth = hitColliders[i].GetComponent<PlayerHealth>();
            AIHealth aiHealth = hitColliders[i].GetComponent<AIHealth>();
            if (playerHealth != null && playerHealth.CheckDead() == false ||
             aiHealth != null && aiHealth.CheckDead() == false) {
                // Calculate target
                Vector3 targetDirection = hitColliders[i].transform.position - targetObj.transform.position;
                // OverlapSphere matches by collider bounds, so this checks again using the
                // transform position.
                if (targetDirection.sqrMagnitude < lightningRadius * lightningRadius) {
                    float distance = targetDirection.sqrMagnitude;
                    if (sqrMinDistance == 0f || distance < sqrMinDistance) {
                        sqrMinDistance = distance;
                        selectedTargetObj = hitColliders[i].gameObject;
                    }
                }
            }
        }
        // Nearest living player or AI by squared distance, or null when none qualifies.
        return selectedTargetObj;
    }
#endregion

#region Command
    // Set server target and synchronize it to clients
    private void LightningTarget(string primaryName, string secondaryName) {
        // An empty primary only cancels the damage invoke; the server target fields keep their
        // last values.
        if (primaryName == string.Empty) {
            if (IsInvoking("TakeLightningDamage") == true) {
                CancelInvoke("TakeLightningDamage");
            }
        }
        else {
            lightningPrimaryTargetServer = GameObject.Find(primaryName);
            lightningSecondaryTargetServer = (secondaryName != string.Empty) ? GameObject.Find(secondaryName) : null;
            // Started only once, so a later call with a new primary changes whom it hits without
            // restarting the initial delay.
            if (lightningPrimaryTargetServer != null && IsInvoking("TakeLightningDamage") == false) {
                InvokeRepeating("TakeLightningDamage", lightningInitialDelay, lightningDamageRate);
            }
        }
        // Clients always receive the names, empty or not, because their fields drive the effect.
        RpcLightningTarget(primaryName, secondaryName);
    }

    // Synchronize target
    [ClientRpc]
    private void RpcLightningTarget(string primaryTargetName, string secondaryTargetName) {
        // An unresolved name leaves the field null, which ends the effect on that client.
        lightningPrimaryTargetClient = (primaryTargetName != string.Empty) ? GameObject.Find(primaryTargetName) : null;
        lightningSecondaryTargetClient = (secondaryTargetName != string.Empty) ? GameObject.Find(secondaryTargetName) : null;
    }
#endregion

#region Particle
    // Trigger lightning effect from client
    private void Lightning() {
        // Clear target
        if (lightningPrimaryTargetClient == null) {
            // On the server this ends a cast whose targets came back empty or were cleared,
            // returning the AI to Attack.
            if (isServer == true && aiSkill.GetSkillSlot() == (int)AIMageSkillSlot.LIGHTNING && aiMotion.GetAIBehavior() == AIBehavior.Cast) {
                // Clear effect
                SetLightningOver();
            }
            if (lightningPrimaryEffect.isPlaying == true) {
                lightningPrimaryEffect.Stop();
                if (isServer == true) {
                    // Clear effect
                    SetLightningOver();
                }
            }
            if (lightningSecondaryEffect.isPlaying == true) {
                lightningSecondaryEffect.Stop();
            }
            if (audioSourceLightning.isPlaying == true) {
                audioSourceLightning.Stop();
            }
            return;
        }
        // Stop secondary lightning effect
        if (lightningSecondaryTargetClient == null && lightningSecondaryEffect.isPlaying == true) {
            lightningSecondaryEffect.Stop();
        }
        // Calculate direction by targetObj
        Vector3 lightningPrimaryTargetDirection = lightningPrimaryTargetClient.transform.position - transform.position;
        // Vector3.zero stands for "no secondary"; a secondary at exactly the primary's position is
        // treated the same.
        Vector3 lightningSecondaryTargetDirection = (lightningSecondaryTargetClient != null) ?
         lightningSecondaryTargetClient.transform.position - lightningPrimaryTargetClient.transform.position : Vector3.zero;
        // Trigger primary effect
        if (lightningPrimaryTargetDirection.sqrMagnitude < lightningRadius * lightningRadius) {
            // Set attack rotation
            Quaternion primaryTargetRotation = Quaternion.LookRotation(lightningPrimaryTargetDirection);
            lightningPrimaryEffect.transform.rotation = primaryTargetRotation;
            // Set attack range
            lightningPrimaryEffect.startSize = CalcStartSize(lightningPrimaryTargetDirection.sqrMagnitude);
            // Sound and particles start only from a stopped state, so the call made every frame
            // does not restart them.
            if (lightningPrimaryEffect.isStopped == true) {
                if (audioSourceLightning.isPlaying == false) {
                    audioSourceLightning.Play();
                }
                lightningPrimaryEffect.Play();
            }
            // Check second effect
            if (lightningSecondaryTargetDirection != Vector3.zero && lightningSecondaryTargetDirection.sqrMagnitude < lightningRadius * lightningRadius) {
                // Imitate lightning
                Quaternion secondaryTargetRotation = Quaternion.LookRotation(lightningSecondaryTargetDirection);
                // Set Y pos
                Vector3 secondaryTargetPos = lightningPrimaryTargetClient.transform.position;
                // The secondary beam starts above the primary in X and Z but keeps its own height.
                secondaryTargetPos.y = lightningSecondaryEffect.transform.position.y;
                lightningSecondaryEffect.transform.position = secondaryTargetPos;
                // Set rotation
                lightningSecondaryEffect.transform.rotation = secondaryTargetRotation;
                // Set attack range
                lightningSecondaryEffect.startSize = CalcStartSize(lightningSecondaryTargetDirection.sqrMagnitude);
                if (lightningSecondaryEffect.isStopped == true) {
                    lightningSecondaryEffect.Play();
                }
            }
            else if (lightningSecondaryEffect.isPlaying == true) {
                // Keep the effect of the new target
                if (isServer == true) {
                    // The secondary left range, so the server resends the primary alone, which
                    // also nulls the server secondary. The damage invoke keeps running because it
                    // is already active.
                    LightningTarget(lightningPrimaryTargetClient.name, string.Empty);
                }
                lightningSecondaryEffect.Stop();
            }
        }
        else if (lightningPrimaryEffect.isPlaying == true) {
            // Clear effect
            if (isServer == true) {
                // The primary moved out of range: the server ends the skill, and every instance
                // stops its beams and sound.
                SetLightningOver();
            }
            lightningPrimaryEffect.Stop();
            if (lightningSecondaryEffect.isPlaying == true) {
                lightningSecondaryEffect.Stop();
            }
            if (audioSourceLightning.isPlaying == true) {
                audioSourceLightning.Stop();
            }
        }
    }
    #endregion

#region Lightning Client
    private void CheckLightningInterrupt() {
        if (aiSkill.GetSkillSlot() == (int)AIMageSkillSlot.LIGHTNING && aiMotion.GetAIBehavior() == AIBehavior.Cast) {
            // Holding the timer at zero for the whole cast makes the cooldown count from the
            // cast's end.
            skillTimer = 0;
            if (aiEffect.CheckTremble() == true) {
                SetLightningOver();
            }
        }
    }

    // Set lightning chain length by distance
    float CalcStartSize(float sqrDistance) {
        float startSize = 0.0f;
        // Finds the largest whole i below lightningRadius with i*i not above sqrDistance and
        // returns (i+1)/lightningBaseLength. For sqrDistance 10, radius 6 and base 2, i passes 0
        // to 3 (9 ≤ 10) and stops at 4 (16), giving 4/2 = 2. A radius of 0 or less returns 0.
        for (int i = 0; i < lightningRadius; i++) {
            if (sqrDistance >= i * i) {
                startSize = (i + 1) / lightningBaseLength;
            } else {
                break;
            }
        }
        return startSize;
    }
#endregion

#region Lightning Server
    public void ClearLightning() {
        // Lets other components end the cast through the same path as an interrupt.
        SetLightningOver();
    }

    // Take lightning damage
    private void TakeLightningDamage() {
        // Check primary target status
        bool primaryTargetDead = false;
        // Each tick damages the primary and any secondary. A dead primary then clears both client
        // targets, and a dead secondary leaves only the primary. This goes straight to the RPC, so
        // server fields are untouched here. When the server's own instance gets a cleared primary,
        // Lightning calls SetLightningOver, which cancels this invoke.
        bool secondaryTargetDead = false;
        // Requires lightningPrimaryTargetServer to be set and to carry either PlayerHealth or
        // AIHealth.
        PlayerHealth primaryPlayerHealth = lightningPrimaryTargetServer.GetComponent<PlayerHealth>();
        AIHealth primaryAIHealth = lightningPrimaryTargetServer.GetComponent<AIHealth>();
        int primaryDamage = lightningDamage;
        // Check gargoyle evolve
        GargoyleEvolve gargoyleEvolveForPlayer = lightningPrimaryTargetServer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve gargoyleEvolveForAI = lightningPrimaryTargetServer.GetComponent<AIGargoyleEvolve>();
        // The player evolve component takes precedence over the AI one; without either, the base
        // damage is used.
        if (gargoyleEvolveForPlayer != null) {
            primaryDamage = gargoyleEvolveForPlayer.CheckGetEvolveDamage(false, lightningDamage);
        }
        else if (gargoyleEvolveForAI != null) {
            primaryDamage = gargoyleEvolveForAI.CheckGetEvolveDamage(false, lightningDamage);
        }
        if (primaryPlayerHealth != null) {
            if (primaryPlayerHealth.CheckDead() == true) {
                primaryTargetDead = true;
            }
            else if (primaryPlayerHealth.TakeDamage(primaryDamage) == true) {
                GetComponent<AIScore>().AddKill();
                primaryTargetDead = true;
            }
        }
        else {
            if (primaryAIHealth.CheckDead() == true) {
                primaryTargetDead = true;
            }
            else if (primaryAIHealth.TakeDamage(primaryDamage) == true) {
                GetComponent<AIScore>().AddKill();
                primaryTargetDead = true;
            }
        }
        // Check secondary target status
        if (lightningSecondaryTargetServer != null) {
            PlayerHealth secondaryPlayerHealth = lightningSecondaryTargetServer.GetComponent<PlayerHealth>();
            AIHealth secondaryAIHealth = lightningSecondaryTargetServer.GetComponent<AIHealth>();
            int secondaryDamage = lightningDamage;
            // Check gargoyle evolve
            GargoyleEvolve secondaryGargoyleEvolveForPlayer = lightningSecondaryTargetServer.GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve secondaryGargoyleEvolveForAI = lightningSecondaryTargetServer.GetComponent<AIGargoyleEvolve>();
            if (secondaryGargoyleEvolveForPlayer != null) {
                secondaryDamage = secondaryGargoyleEvolveForPlayer.CheckGetEvolveDamage(false, lightningDamage);
            }
            else if (secondaryGargoyleEvolveForAI != null) {
                secondaryDamage = secondaryGargoyleEvolveForAI.CheckGetEvolveDamage(false, lightningDamage);
            }
            if (secondaryPlayerHealth != null) {
                if (secondaryPlayerHealth.CheckDead() == true) {
                    secondaryTargetDead = true;
                }
                if (secondaryPlayerHealth.TakeDamage(secondaryDamage) == true) {
                    GetComponent<AIScore>().AddKill();
                    secondaryTargetDead = true;
                }
            }
            else {
                if (secondaryAIHealth.CheckDead() == true) {
                    secondaryTargetDead = true;
                }
                if (secondaryAIHealth.TakeDamage(secondaryDamage) == true) {
                    GetComponent<AIScore>().AddKill();
                    secondaryTargetDead = true;
                }
            }
        }
        // Change target
        if (primaryTargetDead == true) {
            // Clear target
            RpcLightningTarget(string.Empty, string.Empty);
        }
        else if (secondaryTargetDead == true) {
            // Change target
            RpcLightningTarget(lightningPrimaryTargetServer.name, string.Empty);
        }
    }
    #endregion

    // <summary>
    // Custom function
    // <summary>
    private bool CheckCurrentAnimatorState(string name) {
        // Only animator layer 0 is checked.
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }
}
