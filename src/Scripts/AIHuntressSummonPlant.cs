/*
 * Lets the huntress summon a plant guard, driven from the server. When AIHuntressAttack targets a
 * player with the plant slot active, CheckCastSummonPlant starts CheckSummonPlant repeating. A
 * passing check resets the cooldown, stops the agent, enters Cast and fires the IsPlantSummoning
 * trigger. SummonPlant plays the sound on every instance and, on the server only, spawns a
 * PlantGuard owned by this huntress and sets Patrol again. The repeat cancels itself on death or
 * once the slot changes.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Control how monster casts summon plant
public class AIHuntressSummonPlant : NetworkBehaviour
{
    public AudioClip huntressSummonSound;
    public GameObject plantInstance;

    public float checkSkillInterval;
    public float summonPlantInterval;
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

        // Beginning at the full interval means the first summon needs no cooldown wait.
        skillTimer = summonPlantInterval;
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

    public void CheckCastSummonPlant()
    {
        if (IsInvoking("CheckSummonPlant") == false)
        {
            // Guarded so only one repeat exists; checks run every checkSkillInterval seconds, the
            // first after one full interval.
            InvokeRepeating("CheckSummonPlant", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckSummonPlant()
    {
        if (aiEffect.CheckDead() == true
            || aiSkill.GetSkillSlot() != (int)AISkillSlot.Plant)
        {
            if (IsInvoking("CheckSummonPlant") == true)
            {
                CancelInvoke("CheckSummonPlant");
            }

            return;
        }

        // Any of these skips the cast for this tick. The roll passes when Random.Range(0, 10),
        // which gives 0 to 9, is below castSkillProbability, so 7 means 70 percent per check and 0
        // never casts.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast
            || skillTimer < summonPlantInterval
            || aiEffect.CheckTremble() == true
            || aiEffect.CheckStun() == true
            || Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        skillTimer = 0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsPlantSummoning");
    }

    private void SummonPlant()
    {
        networkAnimator.animator.ResetTrigger("IsPlantSummoning");
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = huntressSummonSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        SetSummonPlant();

        aiMotion.SetAIBehavior(AIBehavior.Patrol);
    }

    private void SetSummonPlant()
    {
        GameObject instGO = Instantiate(plantInstance, transform.position, transform.rotation) as GameObject;
        instGO.GetComponent<PlantGuard>().SetOwner(transform.name);

        NetworkServer.Spawn(instGO);

        // The name is set after spawning and is built from this object's name, the type and a
        // per-component counter, such as HuntressPlantGuard0 and then HuntressPlantGuard1.
        instGO.GetComponent<PlantGuard>().SetUniqueName(transform.name + "PlantGuard" + order);
        order++;
    }
}
