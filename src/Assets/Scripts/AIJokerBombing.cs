/*
 * Runs the joker's bombing skill on the server. CheckCastBombing stores the target and starts a
 * repeating check, which cancels itself when the joker is dead or patrolling, or its slot is no
 * longer two. Each tick can, after the cooldown, a probability roll and a range test, stop
 * movement, enter Cast, trigger the animation and fix an impact point on or ahead of the target.
 * CastBombing then plays the sound and, on the server, spawns a projectile above the joker aimed
 * at that point, and then returns to Attack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIJokerBombing : NetworkBehaviour
{
    /*
    AI 조커 폭격 스크립트

    AIJokerBombing.cs
    */

    public AudioClip bombingSound;
    public GameObject bombingInstance;

    public float bombingHeight; // 폭격을 만들 위치
    public float checkSkillInterval;
    /// <summary>
    /// Compared, squared, with the full 3D distance to the target.
    /// </summary>
    public float bombingMaxDistance;
    public float bombingInterval; // 특정 초 후에 다시 사용 가능, 시전 후 대기 시간
    
    /// <summary>
    /// Out of 10 per check: a value of 4 casts on rolls 0 to 3.
    /// </summary>
    public int castSkillProbability;
    /// <summary>
    /// Also out of 10; this is the chance to aim ahead of the target instead of at it.
    /// </summary>
    public int predictBombingProbability;
    /// <summary>
    /// Inclusive whole-unit lead range, because CheckBombing adds 1 to the maximum: 2 and 4 give a
    /// lead of 2, 3 or 4 units.
    /// </summary>
    public int predictBombingMaxOffset;
    public int predictBombingMinOffset;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    AIMotion aiMotion;
    AIEffect aiEffect;
    AISkill aiSkill;

    /// <summary>
    /// Fixed when the cast starts, so the impact point does not follow the target afterward.
    /// </summary>
    Vector3 bombingHitPosition;

    float skillTimer;

    GameObject targetSpot;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();

        bombingHitPosition = Vector3.zero;

        // Starting at the interval makes the skill usable on its first check.
        skillTimer = bombingInterval;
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

    void CastBombing()
    {
        // 폭격 스킬 확인을 서버에서 하기 때문에 클라이언트에서도 맞춰 줌
        networkAnimator.animator.ResetTrigger("IsBombing");
        audioSource.clip = bombingSound; // 컴포넌트에 설정할 필요가 없는 오디오
        audioSource.Play();

        if (!isServer)
        {
            return;
        }

        CastBombingDamage(); // 서버에서 폭격 생성
        aiMotion.SetAIBehavior(AIBehavior.Attack); // 폭격 소환 후에 AIBehavior를 스킬 시전 상태에서 공격 상태로 바꿈
    }

    void CastBombingDamage()
    {
        // The height is a fixed world Y, not an offset from the joker.
        Vector3 spawnPosition = new Vector3(transform.position.x, bombingHeight, transform.position.z);
        Vector3 direction = bombingHitPosition - spawnPosition;

        GameObject bombingBall = Instantiate(bombingInstance, spawnPosition, Quaternion.LookRotation(direction));
        BallBombing bombingScript = bombingBall.GetComponent<BallBombing>();
        bombingScript.SetOwner(transform.name, direction);
        NetworkServer.Spawn(bombingBall);
    }

    public void CheckCastBombing(GameObject spotGO)
    {
        targetSpot = spotGO;
        if (!IsInvoking("CheckBombing"))
        {
            // The first check waits one interval; repeated calls only update the target.
            InvokeRepeating("CheckBombing", checkSkillInterval, checkSkillInterval);
        }
    }

    void CheckBombing()
    {
        // 죽은 후에는 스킬을 시전하지 않음
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_TWO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckBombing"))
            {
                CancelInvoke("CheckBombing");
            }
            return;
        }

        if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee || // 중첩해서 발동하지 않음
            skillTimer < bombingInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || // 떨림, 스턴 중에는 스킬을 시전하지 않음
            Random.Range(0, 10) >= castSkillProbability)
        {
            return;
        }

        Vector3 monsterToPlayer = targetSpot.transform.position - transform.position;
        // A target out of range waits for the next tick, and the cooldown is not reset.
        if (monsterToPlayer.sqrMagnitude < (bombingMaxDistance * bombingMaxDistance))
        {
            // The cooldown restarts when the cast begins, not when the projectile appears.
            skillTimer = 0.0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            networkAnimator.SetTrigger("IsBombing");

            // 대상의 위치 또는 대상 정면의 예측 위치로 폭격
            if (Random.Range(0, 10) >= predictBombingProbability)
            {
                bombingHitPosition = targetSpot.transform.position;
            }
            else
            {
                Vector3 forwardMovement = targetSpot.transform.forward * Random.Range(predictBombingMinOffset, predictBombingMaxOffset + 1);
                bombingHitPosition = targetSpot.transform.position + forwardMovement;
            }
        }
    }

    void UNetVersion() { }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll) { return false; }
    public override void OnDeserialize(NetworkReader reader, bool initialState) { }
}
