using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 몬스터 AI를 가진 가고일의 Dive Attack 스킬을 관리하는 클래스
/// </summary>
public class AIGargoyleDiveAttack : NetworkBehaviour
{
    /// <summary>
    /// Dive Attack 시전 소리 할당
    /// </summary>
    public AudioClip diveAttackSound;

    /// <summary>
    /// 비행 소리 할당
    /// </summary>
    public AudioClip flySound;

    /// <summary>
    /// 비행 고도
    /// </summary>
    public float flyHeight;

    /// <summary>
    /// Dive Attack 범위
    /// </summary>
    public float attackRadius;

    /// <summary>
    /// Dive Attack 각도
    /// </summary>
    public float attackAngle;
    
    /// <summary>
    /// 다이브 공격 시작 거리
    /// </summary>
    public float diveStartDistance;

    /// <summary>
    /// 급강하 속도 조절 비율
    /// </summary>
    public float smoothRate;

    /// <summary>
    /// 공중 이동 속도
    /// </summary>
    public float flySpeed;

    /// <summary>
    /// Dive Attack 공격력
    /// </summary>
    public int diveAttackDamage;

    /// <summary>
    /// 스킬 사용 체크 간격
    /// </summary>
    public float checkSkillInterval;

    /// <summary>
    /// Dive Attack 시전 최소 거리
    /// </summary>
    public float diveAttackMinDistance;

    /// <summary>
    /// dive Attack 시전 간격
    /// </summary>
    public float diveAttackInterval;

    /// <summary>
    /// 스킬 시전 시의 확률
    /// </summary>
    public int castSkillProbability;

    /// <summary>
    /// 컴포넌트 캐싱
    /// </summary>
    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private CapsuleCollider capsuleCollider;
    private NavMeshAgent navMeshAgent;
    private Rigidbody rigBody;
    private AIMotion aiMotion;
    private AIEffect aiEffect;
    private AISkill aiSkill;

    /// <summary>
    /// 착지를 할 위치와 착지 위치를 기준으로 한 방향벡터
    /// </summary>
    private Vector3 hitPosition;
    private Vector3 playerToHit;

    /// <summary>
    /// 스킬 간격 타이머
    /// </summary>
    private float skillTimer;

    /// <summary>
    /// 비행 여부
    /// </summary>
    private bool isFlying;

    /// <summary>
    /// 날아오르고 내려오는 속도 (smooth damp)
    /// </summary>
    private float ySpeed;

    /// <summary>
    /// 타겟이된 스팟 게임오브젝트
    /// </summary>
    private GameObject targetSpot;

    /// <summary>
    /// 초기화
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        capsuleCollider = GetComponent<CapsuleCollider>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        rigBody = GetComponent<Rigidbody>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        hitPosition = Vector3.zero;
        playerToHit = Vector3.zero;
        // Starting at the full interval means the first dive is not held back by the cooldown.
        skillTimer = diveAttackInterval;
        isFlying = false;
    }

    /// <summary>
    /// 현재 시전 상태에 따라 비행 로직 작동
    /// </summary>
    void Update()
    {
        skillTimer += Time.deltaTime;
        // Flying is read from the animator state, and this Update is not limited to the server.
        // The height, collider and agent changes below therefore run on every instance.
        isFlying = CheckCurrentAnimatorState("Fly");

        Vector3 pos = transform.position;
        // The smooth time scales with the frame time. Height eases toward flyHeight while flying
        // and toward 0 otherwise.
        pos.y = Mathf.SmoothDamp(pos.y, isFlying ? flyHeight : 0f, ref ySpeed, smoothRate * Time.deltaTime);
        transform.position = pos;

        // These toggles run only on a state change, not every frame. While flying, the collider is
        // a trigger and the NavMeshAgent and AIMotion are off, so the rigidbody movement in
        // FixedUpdate drives the gargoyle.
        if (isFlying && !capsuleCollider.isTrigger)
        {
            capsuleCollider.isTrigger = true;
            navMeshAgent.enabled = false;
            aiMotion.enabled = false;
        }

        else if (!isFlying && capsuleCollider.isTrigger)
        {
            capsuleCollider.isTrigger = false;
            navMeshAgent.enabled = true;
            aiMotion.enabled = true;
        }

        // Vector3.zero in hitPosition means no dive target is set.
        if (isFlying && hitPosition != Vector3.zero)
        {
            Vector3 playerForward = hitPosition - transform.position;
            playerForward.y = 0f;
            playerToHit = playerForward;

            if (audioSource.clip != flySound)
            {
                audioSource.clip = flySound;
            }
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
            
            // Squared lengths are compared to avoid a square root, so a diveStartDistance of 3
            // compares against 9. Only horizontal distance counts because y was zeroed.
            if (playerToHit.sqrMagnitude < diveStartDistance * diveStartDistance)
            {
                networkAnimator.SetTrigger("IsLanding");

                // Clearing the target makes the landing fire only once per dive.
                hitPosition = Vector3.zero;
                playerToHit = Vector3.zero;

                if (CheckDiveAttackTarget())
                {
                    networkAnimator.SetTrigger("IsDiveAttacking");
                }
                

                else
                {
                    networkAnimator.SetTrigger("IsLandingEnd");
                    if (IsInvoking("ResetAttackLandEnd"))
                    {
                        CancelInvoke("ResetAttackLandEnd");
                    }
                    // Restarting the timer leaves only one reset pending. Behavior returns to
                    // Attack 0.5 seconds after a landing with no target.
                    Invoke("ResetAttackLandEnd", 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// 비행 로직
    /// </summary>
    void FixedUpdate()
    {
        // Only the server moves the body toward the target.
        if (isServer && isFlying && hitPosition != Vector3.zero)
        {
            rigBody.MoveRotation(Quaternion.LookRotation(playerToHit));
            rigBody.MovePosition(rigBody.position + transform.forward * flySpeed * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Dive Attack 사용 여부 체크
    /// </summary>
    public void CheckCastDiveAttack(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckDiveAttack"))
        {
            InvokeRepeating("CheckDiveAttack", checkSkillInterval, checkSkillInterval);
        }
    }

    /// <summary>
    /// 스킬 간격 타이머, 상태, 타겟 위치, 스킬 사용 확률 등에 따라 Dive Attack 스킬 사용
    /// </summary>
    void CheckDiveAttack()
    {
        if (aiEffect.CheckDead() || 
            aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ONE ||
            aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDiveAttack"))
            {
                CancelInvoke("CheckDiveAttack");
            }
            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            skillTimer < diveAttackInterval ||
            aiEffect.CheckTremble() ||
            aiEffect.CheckStun() ||
            Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        // A dive starts only when the target is at least diveAttackMinDistance away, so 5 means a
        // squared distance of 25 or more. targetSpot must first be set through
        // CheckCastDiveAttack.
        if ((targetSpot.transform.position - transform.position).sqrMagnitude >= diveAttackMinDistance * diveAttackMinDistance)
        {
            skillTimer = 0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);

            hitPosition = targetSpot.transform.position;
            networkAnimator.SetTrigger("IsFlying");
        }
    }

    /// <summary>
    /// Dive Attack 시전 전 쿨타임이 남아있는 트리거들의 리셋 작업
    /// </summary>
    void PreFly()
    {
        // Triggers left set from an earlier cast are cleared here so they cannot fire during the
        // new flight.
        networkAnimator.animator.ResetTrigger("IsFlying");
        networkAnimator.animator.ResetTrigger("IsLanding");
        networkAnimator.animator.ResetTrigger("IsLandingEnd");
    }

    /// <summary>
    /// Dive Attack 후 공격 로직
    /// </summary>
    void DiveAttack()
    {
        networkAnimator.animator.ResetTrigger("IsDiveAttacking");
        audioSource.clip = diveAttackSound;
        audioSource.Play();

        // The sound plays on every instance, but the hit test and damage run only on the server.
        if (!isServer) return;

        Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject != gameObject)
            {
                Vector3 dir = colliders[i].transform.position - transform.position;
                // A collider is hit if it lies inside the forward cone or is closer than half the
                // radius at any angle. An attackAngle of 90 covers 45° each side, and an
                // attackRadius of 4 hits anything nearer than 2.
                if (Vector3.Angle(transform.forward, dir) < attackAngle / 2 ||
                    dir.sqrMagnitude < (attackRadius / 2) * (attackRadius / 2))
                {
                    if (colliders[i].CompareTag("Player"))
                    {
                        DiveAttackDamage(colliders[i].gameObject);
                    }
                    
                    else if (colliders[i].CompareTag("Monster"))
                    {
                        // Monsters in range do not take damage. Those carrying one of the listed
                        // summon components expire instead, and other monsters are left untouched.
                        CheckSummons(colliders[i].gameObject);
                    }
                }
            }
        }

        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    /// <summary>
    /// 공격 위치에 몬스터가 있다면 해당 몬스터의 특정 스킬 리셋
    /// </summary>
    /// <param name="checkObj"></param>
    void CheckSummons(GameObject checkObj)
    {
        if (checkObj == null) return;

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
            checkObj.GetComponent<BearGuard>().SetExpired(2);
        }
    }

    /// <summary>
    /// Dive Attack에 의한 피해 서비스
    /// </summary>
    /// <param name="takeDamagePlayer"></param>
    void DiveAttackDamage(GameObject takeDamagePlayer)
    {
        // A target that is currently curing takes no dive damage at all.
        GargoyleCure gargoyleCure = takeDamagePlayer.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = takeDamagePlayer.GetComponent<AIGargoyleCure>();
        if (gargoyleCure != null && gargoyleCure.CheckCure())
        {
            return;
        }
        else if (aiGargoyleCure != null && aiGargoyleCure.CheckCure())
        {
            return;
        }

        PlayerHealth playerHealth = takeDamagePlayer.GetComponent<PlayerHealth>();
        AIHealth aiHealth = takeDamagePlayer.GetComponent<AIHealth>();

        int attackDamage = diveAttackDamage;
        GargoyleEvolve gargoyleEvolve = takeDamagePlayer.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = takeDamagePlayer.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
        {
            // Passing true marks this as a physical attack for the target's evolve form.
            attackDamage = gargoyleEvolve.CheckGetEvolveDamage(true, diveAttackDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            attackDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, diveAttackDamage);
        }

        // A kill is credited only when TakeDamage returns true.
        if (playerHealth != null && playerHealth.TakeDamage(attackDamage))
        {
            GetComponent<AIScore>().AddKill();
        }
        else if (aiHealth != null && aiHealth.TakeDamage(attackDamage))
        {
            GetComponent<AIScore>().AddKill();
        }

        // Clients look the target up by name, so names must be unique for the right object to play
        // the sound.
        RpcDiveAttack(takeDamagePlayer.name);
    }

    /// <summary>
    /// 몬스터가 공격 당했을 때 몬스터의 피격 사운드 출력
    /// </summary>
    /// <param name="name"></param>
    [ClientRpc]
    void RpcDiveAttack(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) return;

        PlayerHealth playerHealth = go.GetComponent<PlayerHealth>();
        AIHealth aiHealth = go.GetComponent<AIHealth>();

        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    /// <summary>
    /// 현재 애니메이터 상태 체크
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    bool CheckCurrentAnimatorState(string name)
    {
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <summary>
    /// 다이브 공격 시 Sphere 영역 체크를 통해 Player 또는 Monster 유무 체크
    /// </summary>
    /// <returns></returns>
    bool CheckDiveAttackTarget()
    {
        // The sphere is centred on the ground below the gargoyle, not at its flying height.
        Vector3 targetPosition = transform.position;
        targetPosition.y = 0f;
        Collider[] colliders = Physics.OverlapSphere(targetPosition, attackRadius);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject != gameObject)
            {
                if (colliders[i].CompareTag("Player") || colliders[i].CompareTag("Monster"))
                {
                    Vector3 dir = colliders[i].transform.position - transform.position;
                    dir.y = 0f;
                    // The first player or monster found turns the gargoyle toward it, and the
                    // search stops there.
                    GetComponent<Rigidbody>().MoveRotation(Quaternion.LookRotation(dir));
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 공격 착지 종료
    /// </summary>
    void ResetAttackLandEnd()
    {
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }
}
