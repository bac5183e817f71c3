/*
 * Lets the huntress summon a wolf guard from the server. AIHuntressAttack calls
 * CheckCastSummonWolf when it targets a player with the wolf slot active, which starts
 * CheckSummonWolf repeating. When allowed, that check zeroes the cooldown, halts the agent,
 * switches to Cast and sets the IsWolfSummoning trigger. SummonWolf plays the sound on every
 * instance, while only the server spawns a WolfGuard owned by this huntress and returns to Patrol.
 * The repeat ends itself on death or a slot change.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Control how monster casts summon wolf
public class AIHuntressSummonWolf : NetworkBehaviour
{
    public AudioClip huntressSummonSound;
    public GameObject wolfInstance;

    public float checkSkillInterval;
    public float summonWolfInterval;
    public int castSkillProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;

    private float skillTimer;
    private int order;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        // Starting at the full interval allows the first summon immediately, with no cooldown to
        // wait out.
        skillTimer = summonWolfInterval;
        order = 0;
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

    public void CheckCastSummonWolf()
    {
        if (IsInvoking("CheckSummonWolf") == false)
        {
            // Only one repeat is started; each check comes checkSkillInterval seconds after the
            // last, the first one included.
            InvokeRepeating("CheckSummonWolf", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckSummonWolf()
    {
        if (aiEffect.CheckDead() == true
            || aiSkill.GetSkillSlot() != (int)AISkillSlot.Wolf)
        {
            if (IsInvoking("CheckSummonWolf") == true)
            {
                CancelInvoke("CheckSummonWolf");
            }

            return;
        }

        // Each condition skips this tick. The roll succeeds only when Random.Range(0, 10), ranging
        // over 0 to 9, falls below castSkillProbability; for example, 5 passes on 0 to 4, a 50
        // percent chance.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast
            || skillTimer < summonWolfInterval
            || aiEffect.CheckTremble() == true
            || aiEffect.CheckStun() == true
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        skillTimer = 0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsWolfSummoning");
    }

    private void SummonWolf()
    {
        networkAnimator.animator.ResetTrigger("IsWolfSummoning");
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = huntressSummonSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        SetSummonWolf();

        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }

    private void SetSummonWolf()
    {
        GameObject instGO = Instantiate(wolfInstance, transform.position, transform.rotation) as GameObject;
        instGO.GetComponent<WolfGuard>().SetOwner(transform.name);

        NetworkServer.Spawn(instGO);

        // After spawning, the guard is named from this object's name plus a per-component counter,
        // so a huntress named Huntress yields HuntressWolfGuard0, then HuntressWolfGuard1.
        instGO.GetComponent<WolfGuard>().SetUniqueName(transform.name + "WolfGuard" + order);
        order++;
    }
}
