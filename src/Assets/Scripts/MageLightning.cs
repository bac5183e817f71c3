/*
 * Drives a mage's chaining lightning attack over Unity's legacy networking. The owning client
 * picks the nearest living target in range, plus a second one near that target, and sends their
 * names to the server. The server re-checks both targets by name and applies repeated damage on a
 * timer. It then broadcasts the names so every client aims and scales the two particle beams each
 * frame. When a beam ends on a client, the local player sends a stop command, so server timer,
 * server targets and client visuals are kept in step only through these name-based commands and
 * RPCs.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MageLightning : NetworkBehaviour
{
    public ParticleSystem lightningPrimaryEffect;                  // Reference to the particle system for the lightning.
    public ParticleSystem lightningSecondaryEffect;                // Reference to the secondary particle system for the lightning.
    public float lightningRadius;                                // How far the lightning system can reach.
    public float lightningDamageRate;                           // How often the player will take damage.
    public float lightningInitialDelay;						// Time between the ray being enabled and it being able to cause damage.
                                                               // This prevents an effect trigger on the first frame.
    public float lightningBaseLength;						// This is the base length of the particle system. To calulcate the length the beam shoudl be, devide by this.
    public int   lightningDamage;
    
    
    /// <summary>
    /// The client target pair is set only by RpcLightningTarget and drives the visuals, while the
    /// server pair below is set by CmdLightningTarget and drives damage; the two are linked only by
    /// the object names passed between them.
    /// </summary>
    private GameObject lightningPrimaryTargetClient;
    private GameObject lightningSecondaryTargetClient;
    private GameObject lightningPrimaryTargetServer;
    private GameObject lightningSecondaryTargetServer;

    private AudioSource audioSourceLightning;                  // Reference to the audio source for the lightning.
    private Animator   animator;
    private bool       isLightning;                             // Lightning on/off
    
    public override void PreStartClient()
    {           
        // The audio source lives on the primary effect's object, so the effect must carry one, or
        // the Stop/Play calls in Lightning will fail.
        audioSourceLightning = lightningPrimaryEffect.GetComponent<AudioSource>();
        animator  = GetComponent<Animator>();
        isLightning = false;
    }

    //-----------------------------------------------------------------------------------------------------------------

    [ClientCallback]
    void Update()
    {
        // ClientCallback already limits this to clients; this also skips frames while no client
        // connection is active.
        if (!NetworkClient.active)
            return;

        Lightning();
    }

    void Animating()
    {
        animator.SetBool("IsLightning", isLightning);
    }

    public void SetLightning(float lightningTm)
    {            
        // Lightning counts as on only when the passed time is exactly zero; any other value turns
        // it off, and only a change of state sends a command.
        bool isLightningCurr = (lightningTm == 0.0f);
        if (!isLightning && isLightningCurr)
        {
            // On
            GameObject lightningTargetCurr = GetLightningTarget(gameObject);
            // The secondary is searched around the primary target, not around the mage, which is
            // what makes the beam chain.
            GameObject lightningTargetSecondaryCurr = (lightningTargetCurr != null) ? GetLightningTarget(lightningTargetCurr) : null;
            CmdLightningTarget((lightningTargetCurr != null) ? lightningTargetCurr.name : string.Empty,
                               (lightningTargetSecondaryCurr != null) ? lightningTargetSecondaryCurr.name : string.Empty);
        }
        else if(isLightning && !isLightningCurr)
        {            
            // Off
            CmdLightningTarget(string.Empty, string.Empty);
        }
        isLightning = isLightningCurr;

        Animating();
    }


    /// <summary>
    /// Returns the closest living PlayerHealth or AIHealth holder within lightningRadius of
    /// targetObj, excluding this mage and targetObj itself, or null. For example, with radius 5 the
    /// squared limit is 25, and candidates 3 and 4 units away give 9 and 16, so the one at 3 is
    /// chosen.
    /// </summary>
    GameObject GetLightningTarget(GameObject targetObj)
    {
        GameObject lightningTarget = null;
        float range = 0.0f;

        // OverlapSphere matches colliders whose bounds touch the sphere, so the centre distance is
        // checked again below.
        Collider[] colliders = Physics.OverlapSphere(targetObj.transform.position, lightningRadius);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject != gameObject && colliders[i].gameObject != targetObj)
            {
                // 自分

                PlayerHealth targetPlayerHealth = colliders[i].GetComponent<PlayerHealth>();
                AIHealth targetAIHealth = colliders[i].GetComponent<AIHealth>();
                if ((targetPlayerHealth != null && targetPlayerHealth.CheckDead() == false) ||
                    (targetAIHealth != null && targetAIHealth.CheckDead() == false))
                {
                    // 生存
                    Vector3 dist = colliders[i].transform.position - targetObj.transform.position;
                    if (dist.sqrMagnitude < lightningRadius * lightningRadius)
                    {
                        // 距離以内
                        float distSqr = dist.sqrMagnitude;
                        // A range of zero doubles as "nothing chosen yet", so a candidate at zero
                        // distance can be replaced by any later one.
                        if (range == 0.0f || distSqr < range)
                        {
                            range = distSqr;
                            lightningTarget = colliders[i].gameObject;
                        }
                    }
                }
            }
        }
        return lightningTarget;
    }


    [Command]
    void CmdLightningTarget(string primaryName, string secondaryName)
    {
        // An empty primary name is the stop signal; the secondary name is then ignored.
        if (primaryName == string.Empty)
        {
            // Stop
            if (IsInvoking("TakeLightningDamage"))
                CancelInvoke("TakeLightningDamage");
        }
        else
        {
            // Start
            lightningPrimaryTargetServer = GameObject.Find(primaryName);
            // Targets arrive as names from the client, so the server re-checks that the primary is
            // alive and within range of this mage before any damage starts.
            if (!IsValidLightningTarget(lightningPrimaryTargetServer, gameObject))
            {
                lightningPrimaryTargetServer = null;
                lightningSecondaryTargetServer = null;
                if (IsInvoking("TakeLightningDamage"))
                    CancelInvoke("TakeLightningDamage");
                // Clients are told to clear both beams, so they don't keep drawing a target the
                // server refused.
                RpcLightningTarget(string.Empty, string.Empty);
                return;
            }
            lightningSecondaryTargetServer = (secondaryName != string.Empty) ? GameObject.Find(secondaryName) : null;
            // The secondary is measured from the primary target, not from the mage; if it fails,
            // the primary beam still runs alone.
            if (lightningSecondaryTargetServer != null && !IsValidLightningTarget(lightningSecondaryTargetServer, lightningPrimaryTargetServer))
            {
                lightningSecondaryTargetServer = null;
                secondaryName = string.Empty;
            }
            // Guarding with IsInvoking stops a retarget from stacking a second damage timer; a
            // running timer keeps its original phase.
            if (!IsInvoking("TakeLightningDamage"))
                InvokeRepeating("TakeLightningDamage", lightningInitialDelay, lightningDamageRate);
        }

        // Clients receive the names after validation, including an emptied secondary name.
        RpcLightningTarget(primaryName, secondaryName);
    }

    /// <summary>
    /// Shared server-side check: the target exists, is not this mage or the origin, has a living
    /// player or AI health component, and lies strictly inside lightningRadius of the origin.
    /// </summary>
    private bool IsValidLightningTarget(GameObject target, GameObject origin)
    {
        if (target == null || target == gameObject || target == origin)
            return false;

        PlayerHealth targetPlayerHealth = target.GetComponent<PlayerHealth>();
        AIHealth targetAIHealth = target.GetComponent<AIHealth>();
        if (!((targetPlayerHealth != null && targetPlayerHealth.CheckDead() == false) ||
              (targetAIHealth != null && targetAIHealth.CheckDead() == false)))
            return false;

        Vector3 dist = target.transform.position - origin.transform.position;
        return dist.sqrMagnitude < lightningRadius * lightningRadius;
    }


    /// <summary>
    /// Runs on the server on the InvokeRepeating timer. It damages the primary and then the
    /// secondary target, credits this mage's PlayerScore with a kill when TakeDamage returns true,
    /// and narrows the client beams when a target dies. It does not cancel its own timer; that
    /// happens when the local player's Lightning sees the cleared target and sends the stop
    /// command.
    /// </summary>
    void TakeLightningDamage()
    {
        bool isDeadPrimary = false;
        bool isDeadSecondary = false;

        // The primary target has left the game: wait for the stop command
        if (lightningPrimaryTargetServer == null)
            return;


        // Player or AI

        PlayerHealth primaryPlayerHealth = lightningPrimaryTargetServer.GetComponent<PlayerHealth>();
        AIHealth primaryAIHealth = lightningPrimaryTargetServer.GetComponent<AIHealth>();
        int primaryDamage = lightningDamage;
        // An evolve component, player first and then AI, may replace the base damage through
        // CheckGetEvolveDamage.
        GargoyleEvolve primaryGargoyleEvolve = lightningPrimaryTargetServer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve primaryAIGargoyleEvolve = lightningPrimaryTargetServer.GetComponent<AIGargoyleEvolve>();
        if (primaryGargoyleEvolve != null)
        {
            primaryDamage = primaryGargoyleEvolve.CheckGetEvolveDamage(false, lightningDamage);
        }
        else if (primaryAIGargoyleEvolve != null)
        {
            primaryDamage = primaryAIGargoyleEvolve.CheckGetEvolveDamage(false, lightningDamage);
        }
        if (primaryPlayerHealth != null)
        {
            if (primaryPlayerHealth.CheckDead())
                isDeadPrimary = true;
            else if (primaryPlayerHealth.TakeDamage(primaryDamage))
            {
                GetComponent<PlayerScore>().AddKill();
                isDeadPrimary = true;
            }
        }
        else
        {
            // Without a PlayerHealth the target is assumed to carry AIHealth, as the earlier
            // validity check required one of the two.
            if (primaryAIHealth.CheckDead())
                isDeadPrimary = true;
            else if (primaryAIHealth.TakeDamage(primaryDamage))
            {
                GetComponent<PlayerScore>().AddKill();
                isDeadPrimary = true;
            }
        }


        // Player or AI

        if (lightningSecondaryTargetServer != null)
        {
            PlayerHealth secondaryPlayerHealth = lightningSecondaryTargetServer.GetComponent<PlayerHealth>();
            AIHealth secondaryAIHealth = lightningSecondaryTargetServer.GetComponent<AIHealth>();
            int secondaryDamage = lightningDamage;
            GargoyleEvolve secondaryGargoyleEvolve = lightningSecondaryTargetServer.GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve secondaryAIGargoyleEvolve = lightningSecondaryTargetServer.GetComponent<AIGargoyleEvolve>();
            if (secondaryGargoyleEvolve != null)
            {
                secondaryDamage = secondaryGargoyleEvolve.CheckGetEvolveDamage(false, lightningDamage);
            }
            else if (secondaryAIGargoyleEvolve != null)
            {
                secondaryDamage = secondaryAIGargoyleEvolve.CheckGetEvolveDamage(false, lightningDamage);
            }
            if (secondaryPlayerHealth != null)
            {
                if (secondaryPlayerHealth.CheckDead())
                    isDeadSecondary = true;
                if (secondaryPlayerHealth.TakeDamage(secondaryDamage))
                {
                    GetComponent<PlayerScore>().AddKill();
                    isDeadSecondary = true;
                }
            }
            else
            {
                if (secondaryAIHealth.CheckDead())
                    isDeadSecondary = true;
                if (secondaryAIHealth.TakeDamage(secondaryDamage))
                {
                    GetComponent<PlayerScore>().AddKill();
                    isDeadSecondary = true;
                }
            }
        }


        // Dead
        if (isDeadPrimary)
            RpcLightningTarget(string.Empty, string.Empty);
        else if (isDeadSecondary)
            RpcLightningTarget(lightningPrimaryTargetServer.name, string.Empty);
    }

    [ClientRpc]
    void RpcLightningTarget(string primaryTargetName, string secondaryTargetName)
    {
        // Each client resolves the names on its own through GameObject.Find, so the beams depend
        // on targets having unique names that match across machines.
        lightningPrimaryTargetClient = (primaryTargetName != string.Empty) ? GameObject.Find(primaryTargetName) : null;
        lightningSecondaryTargetClient = (secondaryTargetName != string.Empty) ? GameObject.Find(secondaryTargetName) : null;
    }

    /// <summary>
    /// Runs every client frame. It stops every effect when there is no primary target, and
    /// otherwise points and sizes each beam along its target vector. When a beam is cut short by
    /// range or a missing target, the local player also sends the matching command, so the server
    /// stops or narrows its damage to match.
    /// </summary>
    void Lightning()
    {
        if (lightningPrimaryTargetClient == null)
        {
            // Stop
            if (lightningPrimaryEffect.isPlaying)
            {
                lightningPrimaryEffect.Stop();
                // Only the local player sends the command, because only the owning client may
                // issue commands for this object.
                if(isLocalPlayer)
                    CmdLightningTarget(string.Empty, string.Empty);
            }
            if (lightningSecondaryEffect.isPlaying)                            
                lightningSecondaryEffect.Stop();
            if (audioSourceLightning.isPlaying)
                audioSourceLightning.Stop();
            return;
        }
        else
        {
            if (lightningSecondaryTargetClient == null && lightningSecondaryEffect.isPlaying)
            {                
                lightningSecondaryEffect.Stop();
            }
        }
 
        // Start.
        Vector3 primaryDist = lightningPrimaryTargetClient.transform.position - transform.position;
        Vector3 secondaryDist = (lightningSecondaryTargetClient != null) ?
                                  lightningSecondaryTargetClient.transform.position - lightningPrimaryTargetClient.transform.position : Vector3.zero;
        // Range is judged again locally, so a target that walks out of range stops the beam on
        // this client even before the server reacts.
        if (primaryDist.sqrMagnitude < lightningRadius * lightningRadius)
        {
            // In Range
            Quaternion rotationPrimary = Quaternion.LookRotation(primaryDist);
            lightningPrimaryEffect.transform.rotation = rotationPrimary;
            // The beam's particle start size grows with distance, so one particle stretches to
            // reach the target.
            lightningPrimaryEffect.startSize = CalcStartSize(primaryDist.sqrMagnitude);
            if (lightningPrimaryEffect.isStopped)
            {
                if (!audioSourceLightning.isPlaying)
                    audioSourceLightning.Play();
                lightningPrimaryEffect.Play();
            }

            // A zero vector stands for "no secondary", so a secondary sitting exactly on the
            // primary is treated as absent.
            if (secondaryDist != Vector3.zero && secondaryDist.sqrMagnitude < lightningRadius * lightningRadius)
            {
                Quaternion rotationSecondary = Quaternion.LookRotation(secondaryDist);
                Vector3 secondaryPos = lightningPrimaryTargetClient.transform.position;
                // The secondary beam starts at the primary target's horizontal position but keeps
                // its own height.
                secondaryPos.y = lightningSecondaryEffect.transform.position.y;
                lightningSecondaryEffect.transform.position = secondaryPos;
                lightningSecondaryEffect.transform.rotation = rotationSecondary;
                lightningSecondaryEffect.startSize = CalcStartSize(secondaryDist.sqrMagnitude);
                if (lightningSecondaryEffect.isStopped)
                {
                    lightningSecondaryEffect.Play();
                }
            }
            else
            {
                // Secondary cancel
                if (lightningSecondaryEffect.isPlaying)
                {
                    if (isLocalPlayer)
                        CmdLightningTarget(lightningPrimaryTargetClient.name, string.Empty);
                    lightningSecondaryEffect.Stop();
                }
            }
        }
        else
        {
            // Out of Range
            if (lightningPrimaryEffect.isPlaying)
            {
                if (isLocalPlayer)
                    CmdLightningTarget(string.Empty, string.Empty);
                lightningPrimaryEffect.Stop();
                if (lightningSecondaryEffect.isPlaying)
                   lightningSecondaryEffect.Stop();
                if (audioSourceLightning.isPlaying)
                    audioSourceLightning.Stop();
            }
        }
    }

    /// <summary>
    /// Finds the largest whole i below lightningRadius with i squared at most the squared distance,
    /// and returns (i + 1) / lightningBaseLength. For example, with radius 10, base 2 and distance
    /// 3.5 (squared 12.25), i runs 0 to 3, stops at 4 because 16 &gt; 12.25, and gives 4 / 2 = 2. A
    /// radius of zero or less returns 0.
    /// </summary>
    float CalcStartSize(float sqrDistance)
    {
        float startsize = 0;
        for (int i = 0; i < lightningRadius; i++)
        {
            if (sqrDistance >= i * i)
            {
                startsize = (i + 1.0f) / lightningBaseLength;
            }
            else
            {
                break;
            }
        }

        return startsize;
    }

    /// <summary>
    /// Unlike SetLightning, this sends the stop command even if the lightning was already off.
    /// </summary>
    public void ClearLightning()
    {
        isLightning = false;
        CmdLightningTarget(string.Empty, string.Empty);
        Animating();
    }
}
