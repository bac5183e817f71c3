using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// AI joker duplicate skill. At most one duplicate exists, and it copies the body's attacks and
/// turning only while it stays within connectDistance.
/// </summary>
public class AIJokerDuplicate : NetworkBehaviour
{
    /*
    AI 조커 스킬1, 분신

    AIJokerDuplicate.cs
    */

    public AudioClip duplicateSound;
    public GameObject duplicateInstance;

    public float connectDistance; // 몸체 연결 체크 거리
    public float checkSkillInterval;
    public float duplicateInterval; // 특정 초 후에 다시 사용 가능, 시전 후 대기 시간

    public int castSkillProbability;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;

    GameObject jokerDuplication;
    Vector3 jokerDuplicationPosition;

    float skillTimer;

    /// <summary>
    /// Appended to the duplicate's unique name and raised on every spawn, giving
    /// "&lt;name&gt;JokerDuplication0", then "...1", and so on.
    /// </summary>
    int order;
    bool isConnected; // AI 조커 몸체와 분신 개체의 연결 체크

    GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        // The timer starts full, so the first cast is not held back by the cooldown.
        skillTimer = duplicateInterval;

        order = 0;
        isConnected = false;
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

    public void CheckCastDuplicate(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckDuplicate"))
        {
            InvokeRepeating("CheckDuplicate", checkSkillInterval, checkSkillInterval);
        }
    }

    void CheckDuplicate()
    {
        // 죽은 후에는 스킬을 시전하지 않음
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDuplicate"))
            {
                CancelInvoke("CheckDuplicate");
            }
            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee || // 중첩해서 발동하지 않음
            skillTimer < duplicateInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || // 떨림, 스턴 중에는 스킬을 시전하지 않음
            Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        // Only the cooldown and the Cast state are set here. The duplicate itself appears later in
        // Duplicate.
        skillTimer = 0.0f;
        aiMotion.StopNavMeshAgent();
        aiMotion.SetAIBehavior(AIBehavior.Cast);
        networkAnimator.SetTrigger("IsDuplicating");
    }

    void Duplicate()
    {
        // 스킬 확인을 서버에서 하기 때문에 클라이언트에서도 맞춰 줌
        networkAnimator.animator.ResetTrigger("IsDuplicating");
        // The attack trigger is reset too, so a queued attack does not fire straight after the
        // cast.
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = duplicateSound;
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        SetDuplicate(); // 서버에서 분신 생성
        aiMotion.SetAIBehavior(AIBehavior.Attack); // AIBehavior를 스킬 시전 상태에서 공격 상태로 바꿈
    }

    void SetDuplicate()
    {
        // 발동한 만큼 더 복제되지 않도록
        if (jokerDuplication != null)
        {
            // The previous duplicate is destroyed before a new one is made, keeping only one
            // alive.
            Destroy(jokerDuplication); // 기존 분신 삭제
        }

        jokerDuplication = Instantiate(duplicateInstance, transform.position, transform.rotation);
        jokerDuplication.GetComponent<JokerDuplication>().SetOwner(transform.name); // 생성자 전달
        NetworkServer.Spawn(jokerDuplication);

        // AI 분신 색깔 설정
        jokerDuplication.GetComponent<JokerDuplication>().SetDuplicateColor(GetComponent<AISetup>().GetAIColor());

        // The turning direction is measured from this spawn position, not from where the duplicate
        // currently is.
        jokerDuplicationPosition = transform.position; // 분신 회전 방향 계산에 쓰는 위치
        jokerDuplication.GetComponent<JokerDuplication>().SetUniqueName(transform.name + "JokerDuplication" + order);
        order++;
    }

    public void CheckDuplicateAttack(bool isAttacking)
    {
        if (!isAttacking)
        {
            return;
        }

        // 현재 조커 분신이 있는지 확인
        if (jokerDuplication == null)
        {
            isConnected = false;
        }
        else
        {
            // isConnected is refreshed in CheckDuplicateTurning, which SetAttack calls before
            // this.
            if (isConnected)
            {
                // 연결되어 있을 때 분신도 공격
                jokerDuplication.GetComponent<JokerDuplication>().SetAttack();
            }
        }
    }

    public void CheckDuplicateTurning(bool isTurning)
    {
        // 현재 조커 분신이 있는지 확인
        if (jokerDuplication == null)
        {
            isConnected = false;
        }
        else
        {
            CheckConnect();
            if (isConnected && targetSpot != null)
            {
                jokerDuplication.GetComponent<JokerDuplication>().SetTurning(GetDuplicationToTarget(isTurning));
            }
        }
    }

    void CheckConnect()
    {
        Vector3 connectPosition = jokerDuplication.transform.position - transform.position;
        // Only horizontal distance counts. Example: connectDistance 5 and an offset of (3, y, 4)
        // give 25, which is not below 25, so it is not connected.
        connectPosition.y = 0.0f;

        isConnected = connectPosition.sqrMagnitude < (connectDistance * connectDistance);
    }

    Vector3 GetDuplicationToTarget(bool isTurning)
    {
        Vector3 turnDirection = Vector3.zero;

        if (isTurning)
        {
            // When isTurning is false, the zero vector is sent instead.
            turnDirection = targetSpot.transform.position - jokerDuplicationPosition;
            turnDirection.y = 0.0f;
        }

        // 회전하지 않을 때는 0 벡터를 전달
        return turnDirection;
    }

    void UNetVersion() { }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
    public override void OnDeserialize(NetworkReader reader, bool initialState) { }
}
