/*
 * Runs the demon's fire nova skill. AIDemonAttack calls CheckCastFireNova with the target, which
 * stores it and starts a repeating CheckFireNova poll. Each poll stops itself once the demon is
 * dead, the slot changed or it is patrolling. Otherwise, when the cooldown has passed, the demon
 * is free, the roll succeeds and the target is in range, it switches to Cast and triggers the
 * animation. The FireNova animation event plays effect and sound everywhere, and on the server
 * damages characters in the sphere, expires projectiles and summons, pushes characters through an
 * RPC, then returns to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIDemonFireNova : NetworkBehaviour
{
    public AudioClip demonFireNovaSound;

    public ParticleSystem fireNovaEffect;

    /// <summary>
    /// Used as the cast range, the damage sphere and the explosion force radius.
    /// </summary>
    public float fireNovaRadius;
    /// <summary>
    /// Halved for targets that have a NavMeshAgent.
    /// </summary>
    public float fireNovaForce;
    public int fireNovaDamage;

    /// <summary>
    /// Both the first poll delay and the poll period.
    /// </summary>
    public float checkSkillInterval;

    /// <summary>
    /// Cooldown in seconds between casts.
    /// </summary>
    public float fireNovaInterval;

    /// <summary>
    /// Compared with Random.Range(0, 10): 4 means a 40% chance per eligible poll.
    /// </summary>
    public int castSkillProbability;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;

    /// <summary>
    /// Seconds since the last cast, advanced only on the server.
    /// </summary>
    private float skillTimer;

    private GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent <AIEffect>();
        aiSkill = GetComponent<AISkill>();

        // Starting at the full interval makes the first cast available at once.
        skillTimer = fireNovaInterval;
    }

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;
    }

    public void CheckCastFireNova(GameObject spotGO)
    {
        targetSpot = spotGO;

        // Repeated calls only replace the target; the poll is never duplicated.
        if (!IsInvoking("CheckFireNova"))
            InvokeRepeating("CheckFireNova", checkSkillInterval, checkSkillInterval);
    }

    private void CheckFireNova()
    {
        // These conditions end the poll; CheckCastFireNova must be called again to restart it.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != (int)EnumSet.AISkillState.FIRE_NOVA 
            || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckFireNova"))
                CancelInvoke("CheckFireNova");

            return;
        }

        // This is a probabibility of cast times for FireNova.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee
            || skillTimer < fireNovaInterval
            || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
            return;

        // Example: radius 5 and target 4 away gives 16 < 25 and casts; at 6 away, 36 fails and the
        // next poll retries without resetting the cooldown.
        if ((targetSpot.transform.position - transform.position).sqrMagnitude < fireNovaRadius * fireNovaRadius)
        {
            // The cooldown runs from the cast start, not from the hit.
            skillTimer = 0.0f;

            aiMotion.StopNavMeshAgent();
            // Cast makes AIDemonAttack.Update keep the agent halted and blocks further casts until
            // FireNova sets Attack.
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            networkAnimator.SetTrigger("IsFireNovaing");
        }
    }

    // This is called by an animation event.
    private void FireNova()
    {
        networkAnimator.animator.ResetTrigger("IsFireNovaing");
        // Also clears a pending melee trigger so no basic attack fires right after the nova.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        // Play effect client side.
        if (fireNovaEffect.isStopped)
            fireNovaEffect.Play();

        // Heard on every instance; damage below is server-only.
        audioSource.clip = demonFireNovaSound;
        audioSource.Play();

        if (!isServer)
            return;

        // Each collider other than the demon's own is checked; the first matching branch handles
        // it.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, fireNovaRadius);
        for (int nCounter = 0; nCounter < hitColliders.Length; ++nCounter)
        {
            if(hitColliders[nCounter].gameObject != gameObject)
            {
                GameObject takeDamagePlayer = hitColliders[nCounter].gameObject;

                if(takeDamagePlayer == null)
                    continue;

                PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
                AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();

                int finalAttackDamage = fireNovaDamage;

                GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
                AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();

                if (gargoyleEvolve != null)
                    finalAttackDamage = gargoyleEvolve.CheckGetEvolveDamage(false, fireNovaDamage);
                else if (aiGargoyleEvolve != null)
                    finalAttackDamage = aiGargoyleEvolve.CheckGetEvolveDamage(false, fireNovaDamage);

                if (playerHealth != null)
                {
                    // The push is sent even when the block succeeds; only damage depends on the
                    // block check.
                    RpcAddExplosionForce(takeDamagePlayer.name);

                    WarriorBlock warriorBlock = takeDamagePlayer.GetComponent<WarriorBlock>();

                    // Blocking is judged against the demon's position.
                    if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                    {
                        if(playerHealth.TakeDamage(finalAttackDamage))
                            GetComponent<AIScore>().AddKill();
                    }
                }
                else if (aiHealth != null)
                {
                    RpcAddExplosionForce(takeDamagePlayer.name);

                    WarriorBlock warriorBlock = takeDamagePlayer.GetComponent<WarriorBlock>();

                    if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                    {
                        if (aiHealth.TakeDamage(finalAttackDamage))
                            GetComponent<AIScore>().AddKill();
                    }
                }
                else if (takeDamagePlayer.GetComponent<Arrow>() != null)
                    takeDamagePlayer.GetComponent<Arrow>().SetExpired();
                else if (takeDamagePlayer.GetComponent<VenomousArrow>() != null)
                    takeDamagePlayer.GetComponent<VenomousArrow>().SetExpired();
                else if (takeDamagePlayer.GetComponent<Dart>() != null)
                    takeDamagePlayer.GetComponent<Dart>().SetExpired();
                else if (takeDamagePlayer.GetComponent<Sling>() != null)
                    takeDamagePlayer.GetComponent<Sling>().SetExpired();
                else if (takeDamagePlayer.GetComponent<QuakeTotem>() != null)
                    takeDamagePlayer.GetComponent<QuakeTotem>().SetExpired();
                else if (takeDamagePlayer.GetComponent<FireTotem>() != null)
                    takeDamagePlayer.GetComponent<FireTotem>().SetExpired();
                else if (takeDamagePlayer.GetComponent<ShockTotem>() != null)
                    takeDamagePlayer.GetComponent<ShockTotem>().SetExpired();
                else if (takeDamagePlayer.GetComponent<Bomb>() != null)
                    takeDamagePlayer.GetComponent<Bomb>().SetExpired();
                else if (takeDamagePlayer.GetComponent<JokerDuplication>() != null)
                    takeDamagePlayer.GetComponent<JokerDuplication>().SetExpired();
                else if (takeDamagePlayer.GetComponent<PlantGuard>() != null)
                    takeDamagePlayer.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                else if (takeDamagePlayer.GetComponent<WolfGuard>() != null)
                    takeDamagePlayer.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                else if (takeDamagePlayer.GetComponent<BearGuard>() != null)
                    takeDamagePlayer.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                else if (takeDamagePlayer.GetComponent<IceSpike>() != null)
                    takeDamagePlayer.GetComponent<IceSpike>().SetExpired();
            }
        }

        // Ends Cast so the demon resumes attacking; this runs only on the server.
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    [ClientRpc]
    private void RpcAddExplosionForce(string name)
    {
        // Runs on clients; nothing happens if the name or a Rigidbody is not found.
        GameObject takeDamagePlayer = GameObject.Find(name);

        if (takeDamagePlayer == null)
            return;

        Rigidbody fireNovaReceivedRigidbody = takeDamagePlayer.GetComponent<Rigidbody>();

        if (fireNovaReceivedRigidbody != null)
        {
            // Example: fireNovaForce 600 pushes a NavMeshAgent target with 300, others with 600,
            // from the demon's position.
            fireNovaReceivedRigidbody.AddExplosionForce(
                (takeDamagePlayer.GetComponent<NavMeshAgent>() == null) ? fireNovaForce : fireNovaForce / 2.0f,
                transform.position, fireNovaRadius);
        }
    }
}
