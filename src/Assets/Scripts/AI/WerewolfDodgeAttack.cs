/*
 * Runs the werewolf's backward-hop-then-dash skill. SetDodgeAttack fires the networked trigger
 * when the shared skill timer is exactly 0. Dodge pushes the body backward, and DodgeAttack plays
 * the sound, pushes it forward and, on the owner only, arms isDodgeAttack. While armed, the
 * owner's collisions send a damage command for a Player, which ends the dash, or a summon check
 * for a Monster. The server re-validates every command with CheckDodgeAttackTarget before expiring
 * a summon, or applying damage with the same cure, evolve and kill rules as the basic attack and
 * then broadcasting the hit sound.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WerewolfDodgeAttack : NetworkBehaviour
{
    public AudioClip dodgeAttackSound;
    public float forwardForce;
    public float dodgeForce;
    public int dodgeAttackDamage;
  
    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    Rigidbody rigBody;
    PlayerEffect playerEffect;

    /// <summary>
    /// Set only on the owning client; collisions elsewhere never reach the hit logic.
    /// </summary>
    bool isDodgeAttack;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        rigBody = GetComponent<Rigidbody>();
        playerEffect = GetComponent<PlayerEffect>();

        isDodgeAttack = false;
    }

    /// <summary>
    /// An armed flag outliving the DodgeAttack animation is cleared on the next collision without
    /// hitting, so bumping into someone after the dash deals no damage.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        // 다른 사람에게 출력되어서는 안됨
        if (!isLocalPlayer)
        {
            return;
        }

        // 돌진공격이 아닌 경우
        if (isDodgeAttack)
        {
            if (!CheckCurrentAnimatorState("DodgeAttack"))
            {
                isDodgeAttack = false;
                return;
            }
        }
        else
        {
            return;
        }

        // 기절 상태인 경우
        if (playerEffect.CheckStun())
        {
            return;
        }

        // A Player hit disarms the dash, so at most one player is damaged per dash. Monster hits
        // leave it armed, so one dash can break several summons.
        if (collision.collider.CompareTag("Player")) // Monster to Player
        {
            // 돌진 끝
            isDodgeAttack = false;

            // 공격 판정
            CmdDodgeAttack(collision.collider.name);
        }
        else if (collision.collider.CompareTag("Monster")) // Player to Monster
        {
            CmdCheckSummons(collision.collider.name);
        }
    }

    // 모두에게 출력됨
    void Animating()
    {
        networkAnimator.SetTrigger("IsDodgeAttacking");
    }

    void Dodge()
    {
        // Clears the trigger so it does not start the animation a second time.
        networkAnimator.animator.ResetTrigger("IsDodgeAttacking");
        // Force is applied along the werewolf's back, opposite the later forward push.
        rigBody.AddForce(dodgeForce * -transform.forward);
    }

    void DodgeAttack()
    {
        audioSource.clip = dodgeAttackSound;
        audioSource.Play();
        // Sound and push happen on every client, but only the owner arms collision hits.
        rigBody.AddForce(forwardForce * transform.forward);
        
        if(isLocalPlayer)
        {
            isDodgeAttack = true;
        }
    }

    /// <summary>
    /// Runs on the server; expires only the first listed summon component found, passing CHANGE to
    /// the guard types.
    /// </summary>
    [Command]
    void CmdCheckSummons(string name) // 소환수 소환을 막기 위한 함수
    {
        // 타겟 찾기
        GameObject target = GameObject.Find(name);

        if (!CheckDodgeAttackTarget(target))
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
            target.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
    }

    public void SetDodgeAttack(float dodgeAttackTm)
    {
        // Exact equality works because the controller assigns a literal 0 only on the firing
        // frame.
        if (dodgeAttackTm == 0.0f)
        {
            Animating();
        }
    }

    /// <summary>
    /// Runs on the server for a Player-tagged collider; damage starts from dodgeAttackDamage.
    /// </summary>
    [Command]
    void CmdDodgeAttack(string name) // 전원
    {
        GameObject target = GameObject.Find(name);

        if (!CheckDodgeAttackTarget(target))
        {
            return;
        }

        GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();

        // An active cure on either gargoyle variant cancels the damage, the kill credit and the
        // hit-sound RPC.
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

        int calculatedDamage = dodgeAttackDamage;
        GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
        {
            calculatedDamage = gargoyleEvolve.CheckGetEvolveDamage(true, dodgeAttackDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            calculatedDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, dodgeAttackDamage);
        }

        // Player or AI to Player or AI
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

        RpcDodgeAttack(name); // Rpc 호출
    }

    [ClientRpc]
    void RpcDodgeAttack(string name)
    {
        GameObject target = GameObject.Find(name);

        // Clients that can no longer find the target skip the sound.
        if(target == null)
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

    // 서버에서도 돌진공격 중이고 기절 상태가 아니며 타겟이 늑대인간 공격 범위 안인지 체크하는 함수
    bool CheckDodgeAttackTarget(GameObject target)
    {
        // Checks distance only, with no angle, using WerewolfAttack's radius, and requires the
        // server's animator to still be in DodgeAttack.
        return CheckCurrentAnimatorState("DodgeAttack") && !playerEffect.CheckStun()
            && AttackRange.InRadius(transform, target, GetComponent<WerewolfAttack>().GetAttackRadius());
    }

    // 애니메이션의 상태를 체크하는 함수
    bool CheckCurrentAnimatorState(string name)
    {
        // Reads layer 0 of the animator behind the NetworkAnimator.
        return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }
}
