using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-side shock totem skill for an AI cultist. A repeating check triggers the cast animation
/// while the skill slot is two, and ShockTotem spawns the totem.
/// </summary>
public class AICultistShockTotem : NetworkBehaviour
{
    public AudioClip cultistTotemSound; //cultist totem sound

    public GameObject shockTotemInstance; //shock totem instance
    public Transform totemPoint; //totem point
    public float shockTotemHeight; //height of totem
    public float checkSkillInterval; //check skill interval
    public float shockTotemInterval; //shock totem interval
    public int castSkillProbability; //cast skill probability

    private AudioSource audioSource; //audio component
    private NetworkAnimator networkAnimator; //network animator component

    private AIMotion aiMotion; //ai motion component
    private AIEffect aiEffect; //ai effect component
    private AISkill aiSkill; //ai skill component

    private float skillTimer; //timer of skill
    private int order; //order

    /// <summary>
    /// skillTimer starts at shockTotemInterval, so the first check may cast at once without waiting
    /// a full interval.
    /// </summary>
    public override void PreStartClient()
    {
        //get audio source component
        audioSource = GetComponent<AudioSource>();

        //get network animator component
        networkAnimator = GetComponent<NetworkAnimator>();

        //get ai motion component
        aiMotion = GetComponent<AIMotion>();

        //get ai effect component
        aiEffect = GetComponent<AIEffect>();

        //get ai skill component
        aiSkill = GetComponent<AISkill>();

        //initialize skill timer
        skillTimer = shockTotemInterval;

        //initialize order
        order = 0;
    }

    [ServerCallback]
    void Update()
    {
        //if server is not active
        if (!NetworkServer.active)
        {
            return; //do nothing
        }

        //update timer
        skillTimer += Time.deltaTime;
    }

    public void CheckCastShockTotem()
    {
        //if check is not running yet
        if (!IsInvoking("CheckShockTotem"))
        {
            // The guard keeps a single repeating check. Calling this again while it runs adds no
            // second schedule.
            InvokeRepeating("CheckShockTotem", checkSkillInterval, checkSkillInterval); //invoke check shock totem
        }
    }

    void CheckShockTotem()
    {
        //if monster is dead or ai skill slot is not two
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO)
        {
            //if check is running
            if (IsInvoking("CheckShockTotem"))
            {
                // The check cancels itself once the monster dies or its slot changes. Only another
                // CheckCastShockTotem call restarts it.
                CancelInvoke("CheckShockTotem"); //cancel invoke check shock totem
            }

            return; //get out
        }

        //if ai behavior is not cast and skill timer reached shock totem interval and monster is not trembling or stunned and skill is executed
        if (aiMotion.GetAIBehavior() != AIBehavior.Cast && skillTimer >= shockTotemInterval && !aiEffect.CheckTremble() && !aiEffect.CheckStun() && Random.Range(0, 10) < castSkillProbability)
        {
            // Reaching here also needed Random.Range(0, 10) < castSkillProbability. The int
            // overload yields 0 to 9, so a value of 3 casts on 30% of checks and 10 or more casts
            // on every check. The timer resets at cast start, not when the totem appears.
            skillTimer = 0.0f; //initialize skill timer

            //stop navmesh agent
            aiMotion.StopNavMeshAgent();

            //set ai behavior
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            //set trigger of shock totem animation
            networkAnimator.SetTrigger("IsShockToteming");
        }
    }

    void ShockTotem()
    {
        //reset animator trigger of shock totem animation
        networkAnimator.animator.ResetTrigger("IsShockToteming");
        // Clearing IsAttacking as well drops an attack trigger set during the cast, so it does not
        // play right after the totem.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        //set sound of cultist totem
        audioSource.clip = cultistTotemSound;
        audioSource.Play();

        //if this script instance does not belong to server object
        if (!isServer)
        {
            return; //do not run this method
        }

        // Every instance plays the sound, but only the server spawns the totem and puts the
        // monster back on Patrol.
        SetShockTotem(); //create shock totem

        //set ai behavior
        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }

    /// <summary>
    /// order is a per-owner counter that makes each totem name distinct. For owner "X", the names
    /// run "XShockTotem0", "XShockTotem1", and so on.
    /// </summary>
    void SetShockTotem()
    {
        //create shock totem instance
        GameObject totemInstance = Instantiate(shockTotemInstance, new Vector3(transform.position.x, shockTotemHeight, transform.position.z), Quaternion.LookRotation(totemPoint.up)) as GameObject;

        //set owner name of totem instance
        totemInstance.GetComponent<ShockTotem>().SetOwner(transform.name);

        //spawn totem instance
        NetworkServer.Spawn(totemInstance);

        //set unique name
        totemInstance.GetComponent<ShockTotem>().SetUniqueName(transform.name + "ShockTotem" + order);

        //update order
        order++;
    }
}
