/*
 * Runs an AI fire-path skill on the server: CheckCastFirePath starts a repeating CheckFirePath
 * loop, which stops itself once the AI is dead or its skill slot no longer holds BURNING_PATH.
 * Each tick skips while the AI is casting, attacking, trembling or stunned, while skillTimer is
 * below firePathInterval, or when a random roll fails. A tick that passes resets the timer, stops
 * navigation and spawns a networked FirePath tagged with this object's name. LoseFirePath later
 * uses that name to have clients find a matching fire path.
 */
using UnityEngine;
using UnityEngine.Networking;
public class AIDemonFirePath : NetworkBehaviour {

    public GameObject firePath;
    public AudioClip demonFirePathSound;
    public float checkSkillInterval;
    public float firePathInterval;
    public int castSkillProbability;

    private AudioSource audioSource;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private float skillTimer;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        // Starting the timer at firePathInterval lets the very first passing check cast without
        // waiting a full interval.
        skillTimer = firePathInterval;
    }

    [ServerCallback]
    void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Counts up on the server only; CheckFirePath compares it with firePathInterval and sets
        // it back to 0 after a cast.
        skillTimer += Time.deltaTime;
    }

    public void CheckCastFirePath()
    {
        if (!IsInvoking("CheckFirePath"))
        {
            // The guard keeps repeated calls from stacking several repeating loops.
            InvokeRepeating("CheckFirePath", checkSkillInterval, checkSkillInterval);
        }
    }

    void CheckFirePath()
    {
        // Once cancelled here, the loop stays off until CheckCastFirePath is called again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != (int)EnumSet.AISkillState.BURNING_PATH)
        {
            if (IsInvoking("CheckFirePath"))
            {
                CancelInvoke("CheckFirePath");
            }
            return;
        }

        // Random.Range(0, 10) returns an integer from 0 to 9, so castSkillProbability 3 lets rolls
        // 0–2 through, a 30% chance; 10 or more always passes, 0 or less never does.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast
            || aiMotion.GetAIBehavior() == AIBehavior.Attack
            || skillTimer < firePathInterval
            || aiEffect.CheckTremble()
            || aiEffect.CheckStun()
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        skillTimer = 0;

        aiMotion.StopNavMeshAgent();
        SetFirePath();
    }

    void SetFirePath()
    {
        // Uses the demon's x and z and its facing, with the height fixed at 0.1.
        GameObject firePathInstance = Instantiate(firePath, new Vector3(transform.position.x, 0.1f, transform.position.z), transform.rotation) as GameObject;
        FirePath firePathScript = firePathInstance.GetComponent<FirePath>();
        // The owner is this object's name, the same key RpcLoseFirePath passes to
        // CheckLoseFirePath.
        firePathScript.SetOwner(transform.name);
        NetworkServer.Spawn(firePathInstance);
        RpcFirePathSound();
        
    }

    public void LoseFirePath()
    {
        RpcLoseFirePath();
    }

    [ClientRpc]
    void RpcLoseFirePath()
    {
        GameObject[] firePathGroup = GameObject.FindGameObjectsWithTag("FirePath");
        for (int i = 0; i < firePathGroup.Length; i++)
        {
            // The search ends at the first fire path reporting true, so later ones are not asked.
            if (firePathGroup[i].GetComponent<FirePath>().CheckLoseFirePath(transform.name))
            {
                break;
            }
        }
    }

    [ClientRpc]
    void RpcFirePathSound()
    {
        audioSource.clip = demonFirePathSound;
        audioSource.Play();
    }
}
