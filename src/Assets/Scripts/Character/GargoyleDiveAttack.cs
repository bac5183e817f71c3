using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Runs the dive ability. Flight follows the animator's "Fly" state; the local player steers toward
/// hitPosition, and damage is applied through server Commands.
/// </summary>
public class GargoyleDiveAttack : NetworkBehaviour
{
    public AudioClip diveAttackSound;     //첫 번째 특수 능력 - 다이브 어택 사운드
    public AudioClip flySound;            //첫 번째 특수 능력 - 비행 사운드

    public float flyHeight;               //첫 번째 특수 능력 - 날아오르는 높이
    public float attackRadius;            //첫 번째 특수 능력 - 공격 반경 (착지할 때 닿는 캐릭터 판별)
    public float attackAngle;             //첫 번째 특수 능력 - 착지했을 때 공격 범위 (정면 기준)
    public float diveStartDistance;       //첫 번째 특수 능력 - 다이브 어택 시작 거리
    public float smoothRate;              //첫 번째 특수 능력 - 날아오르게 되는 smooth rate
    public float flySpeed;                //첫 번째 특수 능력 - 날아가는 스피드
    public int diveAttackDamage;          //첫 번째 특수 능력 - 다이브 어택 공격력

    AudioSource audioSource;              //첫 번째 특수 능력 - 사운드 처리
    NetworkAnimator networkAnimator;      //첫 번째 특수 능력 - 에니메이션 처리
    CapsuleCollider capsuleCollider;      //첫 번째 특수 능력 - 비행 상태에 따른 충돌 처리
    Rigidbody rigBody;                    //첫 번째 특수 능력 - 물리 컨트롤

    Vector3 hitPosition;                  //첫 번째 특수 능력 - 착지해서 공격 해야 하는 포지션

    Vector3 playerToHit;                  //첫 번째 특수 능력 - 착지해서 공격 해야 하는 포지션을 향하는 벡터

    bool isFlying;                        //첫 번째 특수 능력 - 비행 상태 여부

    float ySpeed;                         //첫 번째 특수 능력 - 날아오르고 내려오는 속도 (smooth damp)

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        capsuleCollider = GetComponent<CapsuleCollider>();

        rigBody = GetComponent<Rigidbody>();

        hitPosition = Vector3.zero;           //첫 번째 특수 능력 - 착지해서 공격 해야 하는 포지션 초기화
        playerToHit = Vector3.zero;           //첫 번째 특수 능력 - 방향 벡터 초기화

        isFlying = false;                     //첫 번째 특수 능력 - 비행 상태 false로 초기화
    }

    void Update()
    {
        // Flight state comes from the animator every frame, so height, trigger mode and steering
        // follow the animation rather than SetDiveAttack.
        isFlying = CheckCurrentAnimatorState("Fly");

        // Height eases toward the absolute world height flyHeight, or 0 when not flying. Smooth
        // time is smoothRate * deltaTime, so it varies with frame rate: smoothRate 30 at 60 fps
        // gives 0.5 s.
        Vector3 newPosition = transform.position;

        //첫 번째 특수 능력 - 비행 상태 여부에 따라 날아오르거나 내려온다
        newPosition.y = Mathf.SmoothDamp(newPosition.y, isFlying ? flyHeight : 0.0f, ref ySpeed, smoothRate * Time.deltaTime);

        transform.position = newPosition;             //첫 번째 특수 능력 - 날아오르는 포지션 입력

        //첫 번째 특수 능력 - 비행 중이면 capsule collider를 trigger로, 비행이 끝나면 trigger 해제
        if (isFlying && !capsuleCollider.isTrigger)
        {
            // As a trigger, the capsule passes through other colliders in flight instead of being
            // blocked.
            capsuleCollider.isTrigger = true;
        }
        else if (!isFlying && capsuleCollider.isTrigger)
        {
            capsuleCollider.isTrigger = false;
        }

        //첫 번째 특수 능력 - 날아오른 상태에 타격 위치가 있다면, 그 위치를 향해서 날아가야 한다
        if (isFlying && hitPosition != Vector3.zero)
        {
            Vector3 playerForward = hitPosition - transform.position;
            // Only horizontal distance counts, so flight height never stops the landing check.
            playerForward.y = 0.0f;

            playerToHit = playerForward;            //첫 번째 특수 능력 - 계산된 벡터 값을 사용

            //첫 번째 특수 능력 - 사운드를 플라이 사운드로 변경
            if (audioSource.clip != flySound)
            {
                audioSource.clip = flySound;
            }

            if (!audioSource.isPlaying)
            {
                //첫 번째 특수 능력 - 플라이 사운드 실행
                audioSource.Play();
            }

            //첫 번째 특수 능력 - 착지해서 공격해야 하는 위치까지 도달하면, 착지 에니메이션 시작
            if (playerToHit.sqrMagnitude < diveStartDistance * diveStartDistance)
            {
                // Landing begins once horizontal distance drops below diveStartDistance. Squared
                // values avoid a square root: diveStartDistance 2 fires below sqrMagnitude 4.
                networkAnimator.SetTrigger("IsLanding");

                // Zero means "no target". Clearing it stops FixedUpdate steering and keeps this
                // branch from firing again. A hitPos exactly at the origin is never flown to.
                hitPosition = Vector3.zero;       //착지하면서 위치도 초기화

                playerToHit = Vector3.zero;       //Vector 값도 초기화

                //공격 범위에 있는 타겟이 있으면 그 타겟을 바라보도록 rotation 변경
                if (CheckDiveAttackTarget())
                {
                    //첫 번째 특수 능력 - dive attack 에니메이션 작동
                    networkAnimator.SetTrigger("IsDiveAttacking");
                }
                else                              //첫 번째 특수 능력 - 타겟이 없으면
                {
                    //첫 번째 특수 능력 - 착지 에니메이션 끝
                    networkAnimator.SetTrigger("IsLandingEnd");
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (isLocalPlayer && isFlying && hitPosition != Vector3.zero)
        {
            rigBody.MoveRotation(Quaternion.LookRotation(playerToHit));

            // Moves along the forward direction just set by MoveRotation. flySpeed is units per
            // second.
            rigBody.MovePosition(rigBody.position + transform.forward * flySpeed * Time.fixedDeltaTime);
        }
    }

    private void Animating()
    {
        networkAnimator.SetTrigger("IsFlying");
    }

    //첫 번째 특수 능력 - 비행, 착지 에니메이션 트리거 값을 끄는 역할
    void PreFly()
    {
        // Clears triggers that may still be pending, so a stale one does not fire the flight or
        // landing states again.
        networkAnimator.animator.ResetTrigger("IsFlying");
        networkAnimator.animator.ResetTrigger("IsLanding");
        networkAnimator.animator.ResetTrigger("IsLandingEnd");
    }

    //첫 번째 특수 능력 - dive attack - 정면 공격 범위 안의 플레이어는 데미지, 몬스터는 소멸 처리
    void DiveAttack()
    {
        // Sound plays on every instance, but only the local player detects hits and sends
        // Commands.
        networkAnimator.animator.ResetTrigger("IsDiveAttacking");
        audioSource.clip = diveAttackSound;
        audioSource.Play();

        if (!isLocalPlayer)
        {
            return;
        }

        // attackAngle is the full cone width: 90 hits targets within 45 degrees either side of
        // forward.
        Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);

        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject != gameObject)
            {
                Vector3 toOtherVec = colliders[i].transform.position - transform.position;

                if (Vector3.Angle(transform.forward, toOtherVec) < attackAngle / 2.0f)
                {
                    if (colliders[i].CompareTag("Player"))
                    {
                        // Targets are sent by name and found with GameObject.Find on the server,
                        // so names need to be unique.
                        CmdDiveAttack(colliders[i].name);
                    }
                    else if (colliders[i].CompareTag("Monster"))
                    {
                        CmdCheckSummons(colliders[i].name);
                    }
                }
            }
        }
    }

    //공격 받은 소환 몬스터가 expired 될 수 있도록 한다
    [Command]
    private void CmdCheckSummons(string name)
    {
        GameObject target = GameObject.Find(name);

        // The client sends only a name, so the server checks range and angle again with its own
        // positions.
        if (target == null || !IsWithinAttackRadius(target))
        {
            return;
        }

        if (target.GetComponent<QuakeTotem>() != null)
        {
            target.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (target.GetComponent<FireTotem>() != null)
        {
            target.GetComponent<FireTotem>().SetExpired();
        }
        else if (target.GetComponent<ShockTotem>() != null)
        {
            target.GetComponent<ShockTotem>().SetExpired();
        }
        else if (target.GetComponent<JokerDuplication>() != null)
        {
            target.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (target.GetComponent<PlantGuard>() != null)
        {
            target.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (target.GetComponent<WolfGuard>() != null)
        {
            target.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (target.GetComponent<BearGuard>() != null)
        {
            target.GetComponent<BearGuard>().SetExpired(2);
        }
    }

    //첫 번째 특수 능력 - 타격 위치를 정하고 비행 에니메이션 시작
    public void SetDiveAttack(float diveAttackTm, Vector3 hitPos)
    {
        if (diveAttackTm == 0)
        {
            hitPosition = hitPos;

            Animating();
        }
    }

    //다이브 어택 공격 데미지
    [Command]
    private void CmdDiveAttack(string name)
    {
        GameObject target = GameObject.Find(name);

        if (target == null || !IsWithinAttackRadius(target))
        {
            return;
        }

        // A target in cure state takes no damage and gets no hit-sound RPC.
        GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();

        if (gargoyleCure != null && gargoyleCure.CheckCure()
            || aiGargoyleCure != null && aiGargoyleCure.CheckCure())
        {
            return;
        }

        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();

        int diveDamage = diveAttackDamage;

        // Damage is adjusted by the target's evolve type, as a physical attack: 20 becomes 10
        // against type 1 and 40 against type 2.
        GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
        {
            diveDamage = gargoyleEvolve.CheckGetEvolveDamage(true, diveAttackDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            diveDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, diveAttackDamage);
        }

        // PlayerHealth wins over AIHealth. A kill is credited only when TakeDamage returns true.
        if (playerHealth != null && playerHealth.TakeDamage(diveDamage))
        {
            GetComponent<PlayerScore>().AddKill();
        }
        else if (aiHealth != null && aiHealth.TakeDamage(diveDamage))
        {
            GetComponent<PlayerScore>().AddKill();
        }

        RpcDiveAttack(name);
    }

    [ClientRpc]
    private void RpcDiveAttack(string name)
    {
        GameObject target = GameObject.Find(name);

        if (target == null)
        {
            return;
        }

        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();

        if (playerHealth != null)
        {
            playerHealth.PlayHitSound();
        }
        else if (aiHealth != null)
        {
            aiHealth.PlayHitSound();
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        // Only base layer 0 is checked. name must match the state name exactly.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    //타겟이 다이브 어택 공격 반경과 정면 공격 범위 안에 있는지 판별
    private bool IsWithinAttackRadius(GameObject target)
    {
        // The gargoyle can never count as its own target.
        if (target == gameObject)
        {
            return false;
        }

        Collider[] colliders = Physics.OverlapSphere(transform.position, attackRadius);

        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject == target && Vector3.Angle(transform.forward, target.transform.position - transform.position) < attackAngle / 2.0f)
            {
                return true;
            }
        }

        return false;
    }

    //공격 범위에 있는 타겟을 판별
    bool CheckDiveAttackTarget()
    {
        // The sphere is centered on the ground below the gargoyle, because this runs when landing
        // starts and the body is still in the air.
        Vector3 targetPosition = transform.position;
        targetPosition.y = 0.0f;

        Collider[] colliders = Physics.OverlapSphere(targetPosition, attackRadius);

        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject != gameObject)
            {
                if (colliders[i].CompareTag("Player") || colliders[i].CompareTag("Monster"))
                {
                    Vector3 targetForward = colliders[i].transform.position - transform.position;
                    targetForward.y = 0.0f;

                    // Faces the first Player or Monster found, turning horizontally only.
                    // OverlapSphere returns results in no defined order.
                    gameObject.GetComponent<Rigidbody>().MoveRotation(Quaternion.LookRotation(targetForward));

                    return true;
                }
            }
        }

        return false;
    }
}
