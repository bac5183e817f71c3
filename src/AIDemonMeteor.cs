/*
 * Runs an AI meteor skill that aims at a stored target, sometimes at where the target is heading.
 * CheckCastMeteor stores the target and starts a repeating CheckMeteor, which stops when the AI is
 * dead, patrolling, or its skill slot is not slot two. A passing tick with the target inside a
 * distance ring resets the cooldown, stops navigation, enters Cast, fires the "IsMeteoring"
 * trigger, picks meteorHitPosition and opens a wait window read by CheckWaitMeteor. CastMeteor
 * plays the sound on every instance, but only the server spawns the meteor from meteorHitPosition;
 * before any successful check that field is still Vector3.zero.
 */
using UnityEngine;
using UnityEngine.Networking;
public class AIDemonMeteor : NetworkBehaviour {

    public AudioClip meteorSound;
    public GameObject meteorInstance;
    public Transform meteorHitTransform;
    public float meteorHeight;
    public float checkSkillInterval;
    public float meteorMaxDistance;
    public float meteorMinDistance;
    public float meteorInterval;
    public float meteorWaitTime;
    public int castSkillProbability;
    public int predictMeteorProbability;
    public int predictMeteorMaxOffset;
    public int predictMeteorMinOffset;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private Vector3 meteorHitPosition;
    private float skillTimer;
    private bool isWaitMeteor;
    private GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        meteorHitPosition = Vector3.zero;
        // Starting at meteorInterval means the first eligible check is not held back by the
        // cooldown.
        skillTimer = meteorInterval;
        isWaitMeteor = false;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        skillTimer += Time.deltaTime;      
    }   

    void CastMeteor()
    {
        // Clears the trigger in case it is still set, so the meteor animation is not fired again.
        networkAnimator.animator.ResetTrigger("IsMeteoring");
        audioSource.clip = meteorSound;
        audioSource.Play();

        // Everything below runs on the server only; clients stop after the sound.
        if (!isServer)
        {
            return;
        }

        
        // The spawn point is moved back by meteorHitTransform's local x and z offset; a hit at
        // (10, 0, 5) with local offset (2, 0, 1) spawns at (8, meteorHeight, 4).
        Vector3 newPosition = new Vector3(meteorHitPosition.x - meteorHitTransform.localPosition.x, meteorHeight, meteorHitPosition.z - meteorHitTransform.localPosition.z);
        GameObject spawnedMeteor = Instantiate(meteorInstance, newPosition, Quaternion.identity) as GameObject;
        Meteor meteorScript = spawnedMeteor.GetComponent<Meteor>();
        meteorScript.SetOwner(transform.name); 
        NetworkServer.Spawn(spawnedMeteor);
        // Ends the Cast state set in CheckMeteor.
        aiMotion.SetAIBehavior(AIBehavior.Attack);        
    }

    public void CheckCastMeteor(GameObject spotGO)
    {
        // The target is replaced on every call, even while the loop already runs, so the next tick
        // uses the newest one.
        targetSpot = spotGO;
        if (!IsInvoking("CheckMeteor"))
        {
            InvokeRepeating("CheckMeteor", checkSkillInterval, checkSkillInterval);
        }
    }

    void CheckMeteor()
    {
        // Any of these ends the loop; CheckCastMeteor must be called again to restart it.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckMeteor"))
            {
                CancelInvoke("CheckMeteor");
            }
            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast
            || aiMotion.GetAIBehavior() == AIBehavior.Flee
            || skillTimer < meteorInterval
            || aiEffect.CheckTremble()
            || aiEffect.CheckStun()
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        Vector3 directionVec = targetSpot.transform.position - transform.position;
        // Squared lengths avoid a square root; the ring includes the minimum and excludes the
        // maximum, so with 5 and 20 a distance of 5 passes and 20 fails. The vector includes
        // height.
        if (directionVec.sqrMagnitude >= meteorMinDistance * meteorMinDistance && directionVec.sqrMagnitude < meteorMaxDistance * meteorMaxDistance)
        {
            skillTimer = 0;

            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            networkAnimator.SetTrigger("IsMeteoring");
             
            // With predictMeteorProbability 4, rolls 0–3 (40%) predict a lead and rolls 4–9 aim at
            // the current position.
            if (Random.Range(0, 10) >= predictMeteorProbability)
            {
                meteorHitPosition = targetSpot.transform.position;
            }
            else
            {
                // The integer Random.Range excludes its maximum, hence the +1; min 2 and max 4
                // give a lead of 2, 3 or 4 along the target's forward.
                Vector3 forwardMovement = targetSpot.transform.forward * Random.Range(predictMeteorMinOffset, predictMeteorMaxOffset + 1);
                meteorHitPosition = targetSpot.transform.position + forwardMovement;
                // A lead that lands closer than the minimum distance falls back to the target's
                // current position.
                if ((meteorHitPosition - transform.position).sqrMagnitude < meteorMinDistance * meteorMinDistance)
                {
                    meteorHitPosition = targetSpot.transform.position;
                }
            }

            isWaitMeteor = true;
            // Restarts the wait window from now rather than letting an earlier timer clear it
            // early.
            if (IsInvoking("ResetWaitMeteor"))
            {
                CancelInvoke("ResetWaitMeteor");
            }
            Invoke("ResetWaitMeteor", meteorWaitTime);
        }     
    }  

    void ResetWaitMeteor()
    {
        isWaitMeteor = false;
    }

    public bool CheckWaitMeteor()
    {
        return isWaitMeteor;
    }
}
