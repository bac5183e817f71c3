/*
 * Lets an AI enemy decide when to throw an ice spike at a target and, on the server, spawn that
 * spike. CheckCastIceSpike stores the target and starts a repeating CheckIceSpike poll every
 * checkSkillInterval seconds. The poll cancels itself once the AI is dead, has a skill slot other
 * than zero, or is patrolling. When the cooldown, random chance, distance and raycast tests all
 * pass, it faces the target, switches to Cast and fires the "IsSpiking" trigger. CastIceSpike
 * plays the sound on every instance, and only the server spawns the projectile and returns the
 * behavior to Attack. skillTimer is shared between the server Update, which counts it up, and the
 * poll, which resets it on a cast.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWinterIceSpike : NetworkBehaviour
{
    public AudioClip iceSpikeSound;
    public GameObject iceSpike;
    public Transform shootPoint;
    public float attackForce;
    public float checkSkillInterval;
    public float iceSpikeMinDistance;
    public float iceSpikeCheckOffset;
    public float iceSpikeCheckRange;
    public float iceSpikeInterval;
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
        // Starting the timer at the full interval means the first check is not held back by the
        // cooldown.
        skillTimer = iceSpikeInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
            return;

        // The timer advances only on the server, so the cooldown comparison in CheckIceSpike is
        // meaningful only there.
        skillTimer += Time.deltaTime;
    }

    void CastIceSpike()
    {
		networkAnimator.animator.ResetTrigger("IsSpiking");
		
		audioSource.clip = iceSpikeSound;
		audioSource.Play();

		// The sound plays on every instance, but only the server creates the damaging projectile
		// and changes behavior.
		if (!isServer)
			return;

		CastIceSpikeDmg();
		
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    void CastIceSpikeDmg()
    {
        // The spike gets this object's name as owner so kills can later be credited by name
        // lookup. Its speed is attackForce along shootPoint's forward axis, e.g. attackForce 20
        // gives 20 units per second.
        GameObject goIceSpike = (GameObject)Instantiate(this.iceSpike, shootPoint.position, shootPoint.rotation);
        IceSpike iceSpike = goIceSpike.GetComponent<IceSpike>();
        Rigidbody rigbody = goIceSpike.GetComponent<Rigidbody>();
        iceSpike.SetOwner(transform.name);
        rigbody.velocity = attackForce * shootPoint.forward;
        NetworkServer.Spawn(goIceSpike);
    }

    public void CheckCastIceSpike(GameObject spotGO)
    {
        targetSpot = spotGO;
        // The guard keeps repeated calls from stacking several repeating invokes. Later calls only
        // replace the stored target.
        if (!IsInvoking("CheckIceSpike"))
            InvokeRepeating("CheckIceSpike", checkSkillInterval, checkSkillInterval);
    }

    void CheckIceSpike()
    {
        // Cancelling here ends the poll until CheckCastIceSpike is called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckIceSpike"))
                CancelInvoke("CheckIceSpike");
            return;
        }

        // Random.Range(0, 10) returns an integer from 0 to 9, so castSkillProbability is a chance
        // out of ten. For example, 3 lets rolls 0, 1 and 2 pass, which is 30%.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < iceSpikeInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || UnityEngine.Random.Range(0, 10) >= castSkillProbability)
            return;

        if (targetSpot == null)
            return;

        Vector3 distance = targetSpot.transform.position - this.transform.position;
        // The ray origin is moved iceSpikeCheckOffset units from this object's position toward the
        // target.
        Vector3 directionOffset = distance.normalized * iceSpikeCheckOffset;
        Vector3 castPoint = this.transform.position + directionOffset;

        // Squared lengths avoid a square root. For example, a minimum distance of 3 rejects
        // targets whose squared distance is below 9.
        if (distance.sqrMagnitude < (iceSpikeMinDistance * iceSpikeMinDistance))
            return;

        Ray ray = new Ray();
        ray.origin = castPoint;
        ray.direction = distance;
        RaycastHit hitRay;
        
        if (Physics.Raycast(ray, out hitRay, iceSpikeCheckRange))
        {
            // The cast happens only when the first collider the ray hits is the target itself, so
            // anything in between blocks it.
            if (targetSpot != null && hitRay.collider.gameObject == targetSpot)
            {
                skillTimer = 0;
                aiMotion.StopNavMeshAgent();
                aiMotion.SetAIBehavior(AIBehavior.Cast);
                // While cramped, the AI still casts but keeps its current facing.
                if(!aiEffect.CheckCramp())
                    this.transform.rotation = Quaternion.LookRotation(distance);
                networkAnimator.SetTrigger("IsSpiking");
            }
        }
    }
}
