/*
 * Runs an AI's stun-trap skill and keeps at most stunTrapMaxNum traps. CheckCastStunTrap starts a
 * repeating check. When cooldown, state and chance allow, it stops the AI, switches it to Cast and
 * fires the trap animation trigger. StunTrap plays the sound on every instance. On the server it
 * places a trap and returns the AI to Patrol. Placing removes traps that are too close, shifts the
 * list so slot 0 is free, and drops the oldest trap when the list is full.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAssassinStunTrap : NetworkBehaviour
{
    public AudioClip assassinStunTrapSound;

    public GameObject stunTrapInstance;
    public float stunTrapMinApart;
    public int stunTrapMaxNum;
    public float checkSkillInterval;
    public float stunTrapInterval;
    
    public int castSkillProbability;
       
    private AudioSource audioSource;

    private NetworkAnimator networkAnimator;
    private AIMotion aiMotion;    
    private AIEffect aiEffect;
    private AISkill aiSkill;
            
    private float skillTimer;

    private GameObject[] stunTraps;

    public override void PreStartClient()
    {        
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        aiMotion = GetComponent<AIMotion>();        
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        skillTimer = stunTrapInterval;

        // Newest trap sits at index 0 and older ones toward the end.
        stunTraps = new GameObject[stunTrapMaxNum];
    }

    // Update is called once per frame
    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        skillTimer += Time.deltaTime;
    }

    public void CheckCastStunTrap()
    {        
        if (!IsInvoking("CheckStunTrap"))
        {
            InvokeRepeating("CheckStunTrap", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckStunTrap()
    {        
        // Death or a skill slot other than one stops the repeating check until CheckCastStunTrap
        // is called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE)
        {
            if (IsInvoking("CheckStunTrap"))
            {
                CancelInvoke("CheckStunTrap");
            }
            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Attack)
        {
            return;
        }
        if (skillTimer < stunTrapInterval || aiEffect.CheckTremble() || aiEffect.CheckStun())
        {
            return;
        }
        // With the integer Range of 0 to 9, a probability of 2 gives a 20% chance per tick.
        if (Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }
        
        skillTimer = 0.0f;

        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);

        networkAnimator.SetTrigger("IsStunTrapping");
    }
    
    private void StunTrap()
    {
        networkAnimator.animator.ResetTrigger("IsStunTrapping");
        // The attack trigger is cleared as well, so a queued attack does not play after the trap.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = assassinStunTrapSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        SetStunTrap();

        // Patrol is restored only on the server, which owns the behaviour state.
        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }

    private void SetStunTrap()
    {
        //delete too close trap
        int i;
        for (i = 0; i < stunTraps.Length ; i++)
        {
            if (stunTraps[i] == null)
            {
                continue;
            }

            Vector3 dir = stunTraps[i].transform.position - transform.position;
            // Only horizontal distance counts. With stunTrapMinApart 3, a trap 2 across and 1 deep
            // gives 5 < 9 and is removed.
            dir.y = 0.0f;

            if (dir.sqrMagnitude < stunTrapMinApart * stunTrapMinApart)
            {
                Destroy(stunTraps[i]);
                stunTraps[i] = null;
            }
        }

        //make sure index 0 is empty
        GameObject shiftedTrap = null;
        // Shifts entries right until the first empty slot. For [A,null,B] this gives [null,A,B].
        // For a full [A,B,C] it gives [null,A,B], with C left in shiftedTrap.
        for (int j = 0; j < stunTraps.Length ; j++)
        {
            if (j == 0 || shiftedTrap != null)
            {
                GameObject trap = stunTraps[j];
                stunTraps[j] = shiftedTrap;
                shiftedTrap = trap;
            }
        }
        //no empty spot left: drop the oldest trap
        if (shiftedTrap != null)
        {
            Destroy(shiftedTrap);
        }
                        
        // The new trap takes the freed slot 0 and is tagged with this AI's name as owner before
        // spawning.
        stunTraps[0] = Instantiate(stunTrapInstance, transform.position, transform.rotation) as GameObject;
        stunTraps[0].GetComponent<StunTrap>().SetOwner(transform.name);
        NetworkServer.Spawn(stunTraps[0]);
    }
}
