/*
 * Runs a musketeer AI's multi-shot burst skill. CheckCastBurst stores a target and starts a
 * repeating CheckBurst poll. When that poll's conditions pass and AIMusketeerAttack has a locked
 * target, the AI stops, enters Cast, turns to the target and sets the animator's IsBursting flag.
 * Each Burst call plays its effects locally and, on the server, raycasts one shot, applies the hit
 * and counts it. After maxBurst shots the AI goes back to Attack, and a delayed Animating call
 * clears IsBursting. RpcBurst shows the impact effect on clients.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMusketeerBurst : NetworkBehaviour
{
    /// <summary>
    /// Prefab spawned on clients at each shot's hit point by RpcBurst; each copy is destroyed
    /// gunFireImpactDestroyDelay seconds later.
    /// </summary>
    public GameObject gunFireImpactInstance;
    public float burstRange;
    public AudioClip musketeerBurstSound;
    public ParticleSystem muzzleFireEffect;
    public Transform shootPoint;
    public float gunFireImpactDestroyDelay;
    public float burstOverDelay;
    public int burstDamage;
    public int maxBurst;
    public float checkSkillInterval;
    public float burstInterval;
    /// <summary>
    /// Compared with an integer roll of 0 to 9. A value of 3 makes a shot stray when the roll is 0,
    /// 1 or 2, so 3 shots in 10 stray.
    /// </summary>
    public float burstBiasProbability;
    public float burstBiasOffset;
    /// <summary>
    /// Chance out of 10 that a passing poll casts: the cast needs Random.Range(0, 10) below this,
    /// so 4 gives 4 in 10 and 10 or more always passes.
    /// </summary>
    public int castSkillProbability;
    private AudioSource audioSource;
    private Animator animator;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;
    private AIMusketeerAttack aiMusketeerAttack;
    /// <summary>
    /// Seconds since the last cast. It grows only on the server, and CheckBurst compares it with
    /// burstInterval.
    /// </summary>
    private float skillTimer;
    /// <summary>
    /// Shots fired in the current burst. CheckBurst resets it to 0 when a cast starts, and Burst
    /// raises it after each shot.
    /// </summary>
    private int currentBurst;
    private GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        aiMusketeerAttack = GetComponent<AIMusketeerAttack>();
        // Starting at the full interval means the first poll is not held back by the cooldown.
        skillTimer = burstInterval;
        currentBurst = 0;
    }

    /// <summary>
    /// Sets IsBursting true when no shot has been fired yet and false once maxBurst is reached;
    /// between the two it leaves the flag alone. Burst reschedules this call after every shot, so
    /// the flag drops burstOverDelay seconds after the last shot.
    /// </summary>
    private void Animating()
    {
        if (currentBurst == 0)
        {
            animator.SetBool("IsBursting", true);
        }
        else if (currentBurst >= maxBurst)
        {
            animator.SetBool("IsBursting", false);
        }
    }

    [ServerCallback]
    private void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }
        // The cooldown advances only where the server is active, which is also where CheckBurst's
        // cast decisions matter.
        skillTimer += Time.deltaTime;
    }

    /// <summary>
    /// Later calls only replace the target; the poll is started once and keeps running until
    /// CheckBurst cancels it.
    /// </summary>
    public void CheckCastBurst(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckBurst"))
        {
            InvokeRepeating("CheckBurst", checkSkillInterval, checkSkillInterval);
        }
    }

    private void CheckBurst()
    {
        // Dead, skill slot other than two, or patrolling ends the poll. Polling only resumes
        // through another CheckCastBurst call.
        if (aiEffect.CheckDead() || (aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO) || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckBurst"))
            {
                CancelInvoke("CheckBurst");
            }
        }
        else if (aiMotion.GetAIBehavior() != AIBehavior.Cast && aiMotion.GetAIBehavior() != AIBehavior.Flee && skillTimer >= burstInterval && !aiEffect.CheckTremble() && !aiEffect.CheckStun() && (Random.Range(0, 10) < castSkillProbability))
        {
            // Without a locked target nothing happens, and the cooldown is not reset, so the next
            // poll can try again.
            if (aiMusketeerAttack.GetTargetLocked())
            {
                skillTimer = 0;
                aiMotion.StopNavMeshAgent();
                aiMotion.SetAIBehavior(AIBehavior.Cast);
                Vector3 direction = targetSpot.transform.position - transform.position;
                // A cramped AI keeps its facing, but the cast still goes ahead.
                if (!aiEffect.CheckCramp())
                {
                    transform.rotation = Quaternion.LookRotation(direction);
                }
                // The count is reset before Animating so that Animating takes the zero branch and
                // turns IsBursting on.
                currentBurst = 0;
                Animating();
            }
        }
    }

    /// <summary>
    /// Sound and muzzle flash play on every instance that runs this method. Aiming, damage and the
    /// shot count run only on the server.
    /// </summary>
    private void Burst()
    {
        audioSource.clip = musketeerBurstSound;
        audioSource.Play();
        muzzleFireEffect.Play();
        if (!isServer)
        {
            return;
        }
        Vector3 direction;
        Vector3 biasOffset;
        Vector3 biasPoint;
        Vector3 biasDirection;
        Vector3 lookDirection = targetSpot.transform.position - transform.position;
        // The AI turns toward the target again before each shot, so the burst follows a moving
        // target unless the AI is cramped.
        if (!aiEffect.CheckCramp())
        {
            transform.rotation = Quaternion.LookRotation(lookDirection);
        }
        // A roll at or above burstBiasProbability fires straight along the shoot point's forward
        // axis; lower rolls take the stray branch.
        if (Random.Range(0, 10) >= burstBiasProbability)
        {
            direction = shootPoint.transform.forward;
        }
        else
        {
            // A stray shot picks the shoot point's left or right at even odds and scales it by
            // burstBiasOffset. With an offset of 1, the aim point is 1 unit beside the shoot
            // point.
            biasOffset = Random.Range(0, 2) != 0 ? -shootPoint.transform.right : shootPoint.transform.right;
            biasOffset *= burstBiasOffset;
            biasPoint = shootPoint.transform.position + biasOffset;
            // The stray direction is measured from the character's origin, not from the shoot
            // point. Its height is then zeroed, so stray shots travel level.
            biasDirection = (biasPoint - transform.position);
            biasDirection.y = 0;
            direction = biasDirection.normalized;
        }
        BurstDamage(direction);
        currentBurst++;
        // Only the newest shot's delayed Animating call is kept, so IsBursting is cleared relative
        // to the last shot.
        if (IsInvoking("Animating"))
        {
            CancelInvoke("Animating");
        }
        Invoke("Animating", burstOverDelay);
        // Reaching maxBurst ends the cast. Resetting IsAttacking clears any attack trigger left
        // set before the AI returns to Attack.
        if (currentBurst >= maxBurst)
        {
            animator.ResetTrigger("IsAttacking");
            aiMotion.SetAIBehavior(AIBehavior.Attack);
        }
    }

    /// <summary>
    /// Casts one ray from the shoot point up to burstRange; only the first collider hit is
    /// affected.
    /// </summary>
    private void BurstDamage(Vector3 direction)
    {
        GameObject hitObj;
        RaycastHit hit;
        Ray ray;
        PlayerHealth playerHealth;
        AIHealth aiHealth;
        WarriorBlock warriorBlock;
        GargoyleCure gargoyleCure;
        AIGargoyleCure aiGargoyleCure;
        GargoyleEvolve gargoyleEvolve;
        AIGargoyleEvolve aiGargoyleEvolve;
        ray = new Ray();
        ray.origin = shootPoint.transform.position;
        ray.direction = direction;

        if (Physics.Raycast(ray, out hit, burstRange))
        {
            hitObj = hit.collider.gameObject;
            if (hitObj == null)
            {
                return;
            }
            playerHealth = hitObj.GetComponent<PlayerHealth>();
            aiHealth = hitObj.GetComponent<AIHealth>();
            warriorBlock = hitObj.GetComponent<WarriorBlock>();
            gargoyleCure = hitObj.GetComponent<GargoyleCure>();
            aiGargoyleCure = hitObj.GetComponent<AIGargoyleCure>();
            int totalDamage = burstDamage;
            gargoyleEvolve = hitObj.GetComponent<GargoyleEvolve>();
            aiGargoyleEvolve = hitObj.GetComponent<AIGargoyleEvolve>();
            // The evolve components may change the damage; a player-side GargoyleEvolve is checked
            // before the AI version.
            if (gargoyleEvolve != null)
            {
                totalDamage = gargoyleEvolve.CheckGetEvolveDamage(true, burstDamage);
            }
            else if (aiGargoyleEvolve != null)
            {
                totalDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, burstDamage);
            }
            // A player takes damage unless a WarriorBlock blocks from this shooter's position or a
            // GargoyleCure is active. A kill returned by TakeDamage is credited to this AI's
            // AIScore.
            if (playerHealth != null && ((warriorBlock == null) || !warriorBlock.CheckBlocking(transform.position)) && ((gargoyleCure == null) || !gargoyleCure.CheckCure()))
            {
                if (playerHealth.TakeDamage(totalDamage))
                {
                    GetComponent<AIScore>().AddKill();
                }
            }
            else if (aiHealth != null && ((warriorBlock == null) || !warriorBlock.CheckBlocking(transform.position)) && ((aiGargoyleCure == null) || !aiGargoyleCure.CheckCure()))
            {
                if (aiHealth.TakeDamage(totalDamage))
                {
                    GetComponent<AIScore>().AddKill();
                }
            }
            else if (hitObj.GetComponent<Arrow>() != null)
            {
                hitObj.GetComponent<Arrow>().SetExpired();
            }
            else if (hitObj.GetComponent<VenomousArrow>() != null)
            {
                hitObj.GetComponent<VenomousArrow>().SetExpired();
            }
            else if (hitObj.GetComponent<Dart>() != null)
            {
                hitObj.GetComponent<Dart>().SetExpired();
            }
            else if (hitObj.GetComponent<Sling>() != null)
            {
                hitObj.GetComponent<Sling>().SetExpired();
            }
            else if (hitObj.GetComponent<QuakeTotem>() != null)
            {
                hitObj.GetComponent<QuakeTotem>().SetExpired();
            }
            else if (hitObj.GetComponent<FireTotem>() != null)
            {
                hitObj.GetComponent<FireTotem>().SetExpired();
            }
            else if (hitObj.GetComponent<ShockTotem>() != null)
            {
                hitObj.GetComponent<ShockTotem>().SetExpired();
            }
            else if (hitObj.GetComponent<JokerDuplication>() != null)
            {
                hitObj.GetComponent<JokerDuplication>().SetExpired();
            }
            else if (hitObj.GetComponent<PlantGuard>() != null)
            {
                hitObj.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (hitObj.GetComponent<WolfGuard>() != null)
            {
                hitObj.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (hitObj.GetComponent<BearGuard>() != null)
            {
                hitObj.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (hitObj.GetComponent<IceSpike>() != null)
            {
                hitObj.GetComponent<IceSpike>().SetExpired();
            }
            // The impact RPC is sent for every ray hit, including walls and targets that blocked
            // or were cured.
            RpcBurst(hit.point);
        }
    }

    [ClientRpc]
    private void RpcBurst(Vector3 point)
    {
        // Each client spawns the impact at the hit point, rotated like its own shootPoint.
        GameObject burstGO = Instantiate(gunFireImpactInstance, point, shootPoint.rotation) as GameObject;
        Destroy(burstGO, gunFireImpactDestroyDelay);
    }
}
