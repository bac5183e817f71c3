/*
 * Runs the werewolf's basic melee attack over the network. SetAttack fires the networked
 * "IsAttacking" trigger. WerewolfHit plays the swing sound on every client, but only the owning
 * client scans a sphere and forward cone and sends one command per Player or Monster found. On the
 * server, each command finds the target by name and re-checks range with AttackRange. It then
 * either expires a summon, or applies damage (skipped by an active gargoyle cure and adjusted by
 * gargoyle evolve), credits a kill and broadcasts a hit-sound RPC. CheckTargetAttack runs the same
 * cone scan without sending anything, so the controller can decide whether a release becomes an
 * attack.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class WerewolfAttack : NetworkBehaviour
{
    public AudioClip werewolfAttackSound;
    public int attackDamage;
    public float attackRadius; // 공격 범위
    /// <summary>
    /// Full width of the cone in degrees; targets are compared against half of it, so 90 accepts
    /// anything within 45° of forward on either side.
    /// </summary>
    public float attackAngle; // 공격 각도

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    PlayerEffect playerEffect;

    /// <summary>
    /// Caches the components that every other method uses without null checks, so this must run
    /// before any attack code.
    /// </summary>
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        playerEffect = GetComponent<PlayerEffect>();
    }

    // 애니메이션 출력
    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    // 공격 애니메이션의 Hit시 호출
    void WerewolfHit()
    {
        // 공격 상태 초기화
        networkAnimator.animator.ResetTrigger("IsAttacking");

        // The trigger is reset before this check, so a dead werewolf still clears it but makes no
        // sound and hits nothing.
        if (playerEffect.CheckDead())
        {
            // 죽었으면 아래 코드 리턴
            return;
        }

        audioSource.clip = werewolfAttackSound;
        audioSource.Play();

        // The sound plays on every client running the animation, but only the owner searches for
        // targets, so each hit is sent to the server once.
        if (!isLocalPlayer)
        {
            return;
        }

        Collider[] targets = Physics.OverlapSphere(transform.position, attackRadius); // 범위 설정

        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameObject == gameObject) // 공격자가 주인인 경우 건너뜀
            {
                continue;
            }

            // 공격 각도 구하기
            Vector3 attackDir = targets[i].transform.position - transform.position;
            // Vector3.Angle gives 0–180°. The vector keeps its height difference, so a target far
            // above or below counts as further off-angle.
            float angle = Vector3.Angle(transform.forward, attackDir);

            // With attackAngle 120 the limit is 60°, so a target at 59° is hit and one at 61° is
            // not.
            if (angle < attackAngle / 2.0f)
            {
                // Players go to the damage command and Monsters to the summon check; colliders
                // with any other tag are ignored.
                if(targets[i].CompareTag("Player"))
                {
                    CmdWerewolfHit(targets[i].name);
                }
                else if(targets[i].CompareTag("Monster"))
                {
                    CmdCheckSummons(targets[i].name);
                }
            }
        }
    }

    /// <summary>
    /// Runs on the server. After the range re-check, only the first listed summon component found
    /// is expired; guard types also receive CHANGE. A target with none of these components is left
    /// untouched.
    /// </summary>
    [Command]
    void CmdCheckSummons(string name) // 소환수 소환을 막기 위한 함수
    {
        // 타겟 찾기
        GameObject target = GameObject.Find(name);

        // 서버에서도 공격 범위와 각도 안인지 확인
        if (!AttackRange.InCone(transform, target, attackRadius, attackAngle))
        {
            return;
        }

        if (target.GetComponent<QuakeTotem>() != null)
        {
            target.GetComponent<QuakeTotem>().SetExpired();
        }
        else if(target.GetComponent<FireTotem>() != null)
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
            target.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }

    // 공격 설정을 해주는 함수
    public void SetAttack(bool isAttacking)
    {
        // False does nothing, so the controller can call this every frame and the trigger is only
        // set on the frame an attack is chosen.
        if (isAttacking)
        {
            // 공동으로 출력하여 동기화
            Animating();
        }
    }

    /// <summary>
    /// Runs on the server for a Player-tagged target named by the owning client.
    /// </summary>
    [Command]
    void CmdWerewolfHit(string name) // 전원
    {
        GameObject target = GameObject.Find(name);

        // 서버에서도 공격 범위와 각도 안인지 확인
        if (!AttackRange.InCone(transform, target, attackRadius, attackAngle))
        {
            return;
        }

        GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();

        // An active cure on either the player or AI gargoyle blocks the whole hit, including the
        // kill credit and the hit-sound RPC.
        if (gargoyleCure != null && gargoyleCure.CheckCure())
        {
            return;
        }

        if (aiGargoyleCure != null && aiGargoyleCure.CheckCure())
        {
            return;
        }

        PlayerHealth enemyHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiEnemyHealth = target.GetComponent<AIHealth>();
        int calculatedDamage = attackDamage;

        GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();

        // Damage starts at attackDamage and is replaced by the evolve component's value; the
        // player version is checked before the AI version.
        if (gargoyleEvolve != null)
        {
            calculatedDamage = gargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            calculatedDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, attackDamage);
        }

        // A true return from TakeDamage is treated as a kill and credited to this attacker's
        // PlayerScore. AIHealth is tried whenever this first condition is false.
        if (enemyHealth != null && enemyHealth.TakeDamage(calculatedDamage))
        {
            // kill ++
            GetComponent<PlayerScore>().AddKill();
        }
        else if (aiEnemyHealth != null && aiEnemyHealth.TakeDamage(calculatedDamage))
        {
            // kill ++
            GetComponent<PlayerScore>().AddKill();
        }

        // Sent once the range and cure checks have passed, even if the target had no health
        // component.
        RpcWerewolfHit(name); // Rpc 호출
    }

    [ClientRpc]
    void RpcWerewolfHit(string name)
    {
        GameObject target = GameObject.Find(name);

        // A client that cannot find the target by name, for example because it is gone, simply
        // skips the sound.
        if (target == null)
        {
            return;
        }

        PlayerHealth enemyHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiEnemyHealth = target.GetComponent<AIHealth>();

        if (enemyHealth != null)
        {
            // 타격 사운드 플레이
            enemyHealth.PlayHitSound();
        }
        else if (aiEnemyHealth != null)
        {
            // 타격 사운드 플레이
            aiEnemyHealth.PlayHitSound();
        }
    }

    /// <summary>
    /// Shared with the controller's target picking and the dodge attack's server range check.
    /// </summary>
    public float GetAttackRadius()
    {
        return attackRadius;
    }

    /// <summary>
    /// Returns true at the first Player or Monster inside the same sphere and half-angle cone as
    /// WerewolfHit, and false when nothing qualifies.
    /// </summary>
    public bool CheckTargetAttack()
    {
        Collider[] targets = Physics.OverlapSphere(transform.position, attackRadius); // 범위 설정

        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameObject == gameObject) // 공격자가 주인인 경우 건너뜀
            {
                continue;
            }

            // 공격 각도 구하기
            Vector3 attackDir = targets[i].transform.position - transform.position;
            float angle = Vector3.Angle(transform.forward, attackDir);

            if (angle < attackAngle / 2.0f)
            {
                if(targets[i].CompareTag("Player") || targets[i].CompareTag("Monster"))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
