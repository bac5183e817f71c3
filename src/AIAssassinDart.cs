/*
 * Runs an AI's dart skill. CheckCastDart stores a target and starts a repeating check. When
 * cooldown, state and chance allow, the check raycasts toward the target and, if the target is the
 * first thing hit, stops the AI, switches it to Cast, faces the target and fires the dart
 * animation trigger. Dart plays the sound on every instance. On the server it also spawns the
 * projectile with a set velocity and switches to Attack. SetDartOver clears the motion-orientation
 * flag, either from Dart or from a 0.5 s fallback.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAssassinDart : NetworkBehaviour
{
    public AudioClip assassinDartSound;

    public GameObject dartInstance;
    public Transform shootPoint;    
    
    public float dartForce;
    public float checkSkillInterval;
    public float dartCheckOffset;
    public float dartCheckRange;
    public float dartInterval;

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
                
        // Starting at the full interval lets the first check pass the cooldown.
        skillTimer = dartInterval;
    }

    // Update is called once per frame
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The cooldown only advances on the server.
        skillTimer += Time.deltaTime;
    }

    public void CheckCastDart(GameObject spotGO)
    {
        // The target is replaced on every call, even when the check is already running.
        targetSpot = spotGO;

        if (!IsInvoking("CheckDart"))
        {
            InvokeRepeating("CheckDart", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckDart()
    {        
        // Unlike the other skills, a Patrol state also stops the repeating check; a new
        // CheckCastDart is needed to restart it.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDart"))
            {
                CancelInvoke("CheckDart");
            }
            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast)
        {
            return;
        }
        if (skillTimer < dartInterval || aiEffect.CheckTremble() || aiEffect.CheckStun())
        {
            return;
        }
        // With the integer Range of 0 to 9, a probability of 4 gives a 40% chance per tick.
        if (Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }
        if (targetSpot == null)
        {
            return;
        }
                                
        Vector3 directionRaycast = targetSpot.transform.position - transform.position;
        // The ray starts dartCheckOffset units from the AI toward the target, at the shoot point's
        // height. Its length is capped by dartCheckRange, not by the distance to the target.
        Vector3 offsetRaycast = directionRaycast.normalized * dartCheckOffset;
        Vector3 posRaycast = transform.position + offsetRaycast;
        posRaycast.y = shootPoint.position.y;

        RaycastHit hitData;
        if (Physics.Raycast(new Ray(posRaycast, directionRaycast), out hitData, dartCheckRange))
        {            
            // The dart fires only when nothing lies between the AI and the target.
            if (targetSpot != null && hitData.collider.gameObject == targetSpot)
            {
                skillTimer = 0.0f;

                aiMotion.StopNavMeshAgent();
                aiMotion.SetAIBehavior(AIBehavior.Cast);

                if (!aiEffect.CheckCramp())
                {
                    // Facing is skipped while cramped. Otherwise it follows the full direction,
                    // including any height difference.
                    transform.rotation = Quaternion.LookRotation(directionRaycast);
                }

                networkAnimator.SetTrigger("IsDarting");

                aiMotion.SetMotionOrientation(true);

                if (IsInvoking("SetDartOver"))
                {
                    CancelInvoke("SetDartOver");
                }
                // Fallback that clears the orientation flag if Dart does not run within half a
                // second.
                Invoke("SetDartOver", 0.5f);
            }            
        }
    }
    
    private void Dart()
    {
        networkAnimator.animator.ResetTrigger("IsDarting");                

        audioSource.clip = assassinDartSound;
        audioSource.Play();
                
        // Clients stop after the sound; only the server creates the projectile.
        if (!isServer)
        {
            return;
        }
                   
        GameObject dart = Instantiate(dartInstance, shootPoint.position, Quaternion.LookRotation(-shootPoint.forward)) as GameObject;
        dart.GetComponent<Dart>().SetOwner(transform.name);
        Rigidbody dartRigidbody = dart.GetComponent<Rigidbody>();
        // Velocity is set before Spawn so the projectile is launched with it.
        dartRigidbody.velocity = dartForce * shootPoint.forward;
        NetworkServer.Spawn(dart);

        aiMotion.SetAIBehavior(AIBehavior.Attack);

        // The shot is done, so the fallback is cancelled and the flag is cleared at once.
        if (IsInvoking("SetDartOver"))
        {
            CancelInvoke("SetDartOver");
        }
        SetDartOver();
    }

    private void SetDartOver()
    {
        aiMotion.SetMotionOrientation(false);
    }
}
