/*
 * Lets the huntress cast its bear summon from the server. When AIHuntressAttack targets a player,
 * it calls CheckCastSummonBear, which starts CheckSummonBear repeating. Once the cooldown and a
 * random roll allow, that check enters Cast and sets the IsBearSummoning trigger. SummonBear then
 * plays the sound, and on the server spawns a BearGuard owned by this huntress and returns to
 * Patrol. The repeat stops itself on death or when the skill slot is no longer the bear.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Control how monster casts summon bear
public class AIHuntressSummonBear : NetworkBehaviour
{
    public AudioClip huntressSummonSound;
    public GameObject bearInstance;

    public float checkSkillInterval;
    public float summonBearInterval;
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

        // Starting the timer at the full interval lets the first cast happen without waiting out a
        // cooldown.
        skillTimer = summonBearInterval;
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

    public void CheckCastSummonBear()
    {
        if (IsInvoking("CheckSummonBear") == false)
        {
            // Only one repeat runs at a time, and the first check comes after checkSkillInterval
            // rather than at once.
            InvokeRepeating("CheckSummonBear", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckSummonBear()
    {
        if (aiEffect.CheckDead() == true
            || aiSkill.GetSkillSlot() != (int)AISkillSlot.Bear)
        {
            if (IsInvoking("CheckSummonBear") == true)
            {
                CancelInvoke("CheckSummonBear");
            }

            return;
        }

        // The cast is skipped while already casting, cooling down, trembling or stunned, or when
        // Random.Range(0, 10) is at least castSkillProbability. A value of 4 passes on 0 to 3, a
        // 40 percent chance per check.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast
            || skillTimer < summonBearInterval
            || aiEffect.CheckTremble() == true
            || aiEffect.CheckStun() == true
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        skillTimer = 0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsBearSummoning");
    }

    private void SummonBear()
    {
        networkAnimator.animator.ResetTrigger("IsBearSummoning");
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = huntressSummonSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        SetSummonBear();

        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }

    private void SetSummonBear()
    {
        GameObject instGO = Instantiate(bearInstance, transform.position, transform.rotation) as GameObject;
        instGO.GetComponent<BearGuard>().SetOwner(transform.name);

        NetworkServer.Spawn(instGO);

        // Each guard's unique name is built from the huntress name and a counter: from an object
        // named Huntress, the first is HuntressBearGuard0 and the next HuntressBearGuard1.
        instGO.GetComponent<BearGuard>().SetUniqueName(transform.name + "BearGuard" + order);
        order++;
    }
}
