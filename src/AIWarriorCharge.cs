/*
 * Runs the warrior monster's charge skill, mostly on the server. CheckCastCharge, called from
 * AIWarriorAttack.SetSpot, starts repeated CheckCharge polling. When the cooldown, a probability
 * roll and a clear raycast to the target all pass, CheckCharge puts the warrior into Cast with
 * charge motion and schedules SetChargeOver after chargeDuration. While that invoke is pending,
 * Update applies venom damage based on the distance moved. ChargeCollide, driven from outside,
 * ends the charge early and stuns either the struck player or the warrior itself. isChargeExpired
 * is read by AIWarriorAttack to decide whether a Cast should halt movement.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWarriorCharge : NetworkBehaviour
{
    public AudioClip warriorChargeSound;                // Warrior Monster Charge Sound
    public AudioClip warriorChargeHitSound;            // Warrior Monster Charge Hit Sound
    public ParticleSystem chargeEffect;

    public float maxChargeSpeed;    
    public float stunDuration;
    public float chargeDuration;
    public float checkSkillInterval;
    public float chargeCheckOffset;
    public float chargeCheckRange;
    public float chargeInterval;

    /// <summary>
    /// Chance out of ten per CheckCharge tick that a charge is attempted, compared against
    /// Random.Range(0, 10) in the same way as monsterSpotProbability.
    /// </summary>
    public int castSkillProbability;

    private AudioSource audioSource;                    // Charge AudioSource

    private Animator animator;                          // Charge Monster Animator
    private AIMotion aiMotion;                          // Monster Motion
    private AIEffect aiEffect;                          // Monster Effect
    private AISkill aiSkill;

    /// <summary>
    /// Seconds since the last charge start; starting it at chargeInterval lets the first charge
    /// happen without waiting a full cooldown.
    /// </summary>
    private float skillTimer;
    /// <summary>
    /// Set false when a charge starts and true only in ChargeCollide.
    /// </summary>
    private bool isChargeExpired;
    private GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        skillTimer = chargeInterval;
        isChargeExpired = true;
    }

    [ServerCallback]
    void Update()
    {
        if(!NetworkServer.active)
            return;

        skillTimer += Time.deltaTime;

        // A pending SetChargeOver marks an active charge, so venom is only processed while
        // charging.
        if(IsInvoking("SetChargeOver"))
            CalcChargeVenomous();
    }

    public void ChargeCollide(GameObject collideObj)
    {
        // Collisions count only during an active charge that is in the Charge animator state and
        // not stunned; the listed projectiles and WizWardTrigger objects are ignored entirely.
        if (isChargeExpired || !CheckCurrentAnimatorState("Charge") || aiEffect.CheckStun())
            return;

        if (
            collideObj.name == "Arrow(Clone)" ||
            collideObj.name == "VenomousArrow(Clone)" ||
            collideObj.name == "FireBolt(Clone)" ||
            collideObj.name == "FireBall(Clone)" ||
            collideObj.name == "DarkBall(Clone)" ||
            collideObj.name == "DeathBall(Clone)" ||
            collideObj.name == "Dart(Clone)" ||
            collideObj.name == "Sling(Clone)" ||
            collideObj.name == "FirePath(Clone)" ||
            collideObj.name == "Bomb(Clone)" ||
            collideObj.name == "Potion(Clone)" ||
            collideObj.name == "BounceBall(Clone)" ||
            collideObj.name == "WoodArrow(Clone)" ||
            collideObj.name == "WizBall(Clone)" ||
            collideObj.GetComponent<WizWardTrigger>() != null ||
            collideObj.name == "DragonFire(Clone)" ||
            collideObj.name == "IceSpike(Clone)"
            )
            return;

        audioSource.clip = warriorChargeHitSound;
        audioSource.Play();

        if (!isServer)
            return;

        // The scheduled end is cancelled and the charge ends now, so SetChargeOver does not run a
        // second time later.
        if (IsInvoking("SetChargeOver"))
            CancelInvoke("SetChargeOver");

        SetChargeOver();

        if (collideObj.CompareTag("Player"))
        {
            SetStun(collideObj);         
        }
        else
        {
            // Striking a non-player expires it if it is a summon, and the warrior stuns itself
            // unless the object is one of the three guard summons.
            if(collideObj.CompareTag("Monster"))
                CheckSummons(collideObj);

            if((collideObj.GetComponent<PlantGuard>() == null) && (collideObj.GetComponent<WolfGuard>() == null) && (collideObj.GetComponent<BearGuard>() == null))
                SetStun(gameObject);
        }

        isChargeExpired = true;
    }

    private bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    public void CheckCastCharge(GameObject spotGO)
    {
        targetSpot = spotGO;

        if (!IsInvoking("CheckCharge"))
            InvokeRepeating("CheckCharge", checkSkillInterval, checkSkillInterval);
    }

    private void CheckCharge()
    {
        // Polling stops for good when the warrior is dead, its skill slot changes, it returns to
        // Patrol, or the target is gone; CheckCastCharge must be called again to resume.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol || targetSpot == null)
        {
            if (IsInvoking("CheckCharge"))
                CancelInvoke("CheckCharge");

            return;
        }

        // These conditions only skip the current tick and keep polling: already casting, cooldown
        // not elapsed, trembling, stunned, or a failed roll.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || skillTimer < chargeInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || Random.Range(0, 10) >= castSkillProbability)
            return;

        Vector3 rotateVector = targetSpot.transform.position - transform.position;
        // The ray starts chargeCheckOffset units toward the target rather than at the warrior's
        // own position.
        Vector3 offset = rotateVector.normalized * chargeCheckOffset;
        Vector3 offsetPos = transform.position + offset;
        Ray checkRay = new Ray();

        checkRay.origin = offsetPos;
        checkRay.direction = rotateVector;

        RaycastHit checkHit;

        // A charge starts only if the first collider hit within chargeCheckRange belongs to the
        // target, so any object in between blocks it.
        if (Physics.Raycast(checkRay, out checkHit, chargeCheckRange))
        {
            if(targetSpot != null && checkHit.collider.gameObject == targetSpot)
            {
                isChargeExpired = false;
                skillTimer = 0;

                if(!aiEffect.CheckCramp())
                    transform.rotation = Quaternion.LookRotation(rotateVector);

                aiMotion.SetAIBehavior(AIBehavior.Cast);
                aiMotion.SetMotionCharge(true, maxChargeSpeed);
                animator.SetBool("IsCharging", true);
                RpcChargeClientEffect();

                if (IsInvoking("SetChargeOver"))
                    CancelInvoke("SetChargeOver");

                Invoke("SetChargeOver", chargeDuration);
            }
        }
    }

    private void SetStun(GameObject stunObj)
    {
        GameObject targetPlayer = stunObj;

        GargoyleCure playerGargoyleCure = targetPlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = targetPlayer.GetComponent<AIGargoyleCure>();

        // When the intended victim has an active cure, the stun is applied to the warrior instead.
        if ((playerGargoyleCure != null && playerGargoyleCure.CheckCure()) || (aiGargoyleCure != null && aiGargoyleCure.CheckCure()))
            targetPlayer = transform.gameObject;

        PlayerEffect playerEffect = targetPlayer.GetComponent<PlayerEffect>();
        // This local variable refers to the stunned object's AIEffect, not the warrior's own field
        // of the same name. Objects without a PlayerEffect are assumed to have one.
        AIEffect aiEffect = targetPlayer.GetComponent<AIEffect>();

        if (playerEffect != null) {
            playerEffect.SetStun(stunDuration);
        } else {
            aiEffect.SetStun(stunDuration);
        }
    }

    [ClientRpc]
    void RpcChargeClientEffect()
    {
        // The particle effect is played only when stopped, so a running effect is not restarted.
        if(chargeEffect.isStopped)
            chargeEffect.Play();

        audioSource.clip = warriorChargeSound;
        audioSource.Play();
    }

    private void SetChargeOver()
    {
        animator.SetBool("IsCharging", false);
        aiMotion.SetMotionCharge(false, maxChargeSpeed);
        // The warrior drops back to Attack, which lets CheckCharge start another charge once the
        // cooldown allows.
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    private void CalcChargeVenomous()
    {
        // Venom is measured by the distance the warrior would cover this frame at full charge
        // speed. Positive damage is applied to the warrior, and a kill is credited to the venom
        // owner, found by name, unless the owner is empty or is the warrior itself.
        int venomousDamage = aiEffect.CheckVenomous(maxChargeSpeed * Time.deltaTime);

        if (venomousDamage > 0)
        {
            string owner = aiEffect.GetVenomousOwner();

            if (GetComponent<AIHealth>().TakeDamage(venomousDamage) && owner != string.Empty && transform.name != owner)
            {
                GameObject ownerObject = GameObject.Find(owner);

                if (ownerObject != null)
                {
                    PlayerScore playerScore = ownerObject.GetComponent<PlayerScore>();
                    AIScore aiScore = ownerObject.GetComponent<AIScore>();

                    if (playerScore != null)
                        playerScore.AddKill();
                    else if (aiScore != null)
                        aiScore.AddKill();
                }
            }
        }
    }

    public bool GetChargeExpired() {
		return isChargeExpired;
	}

    private void CheckSummons(GameObject checkObj)
    {
        if (checkObj == null)
            return;

        if (checkObj.GetComponent<QuakeTotem>() != null)
        {
            checkObj.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<FireTotem>() != null)
        {
            checkObj.GetComponent<FireTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<ShockTotem>() != null)
        {
            checkObj.GetComponent<ShockTotem>().SetExpired();
        }
        else if (checkObj.GetComponent<JokerDuplication>() != null)
        {
            checkObj.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (checkObj.GetComponent<PlantGuard>() != null)
        {
            checkObj.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (checkObj.GetComponent<WolfGuard>() != null)
        {
            checkObj.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (checkObj.GetComponent<BearGuard>() != null)
        {
            checkObj.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }
}
