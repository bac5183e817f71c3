/*
 * Drives a networked melee attack that chooses between a normal stab and a back stab. SetAttack
 * works out the back-stab flag through CheckBackAttack when an attack starts and fires the
 * matching trigger through the NetworkAnimator. Stab and BackStab reset both triggers and play a
 * sound, and on the owning client they sweep the front cone for targets. Each hit becomes a
 * command, and the server repeats the range and back-stab checks before it damages players or
 * expires summons. An RPC then plays the hit sound on every client.
 */
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;

public class AssassinAttack : NetworkBehaviour {
    public AudioClip assassinAttackSound;
    public AudioClip assassinBackAttackSound;
    public int attackDamage;
    public int backAttackDamage;
    public float attackRadius;
    public float attackAngle;
    public float backAttackAngle;
    public float resetBackStabDelay;
    public float backStabSmoothTime;
    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    private PlayerEffect playerEffect;
    /// <summary>
    /// Set from CheckBackAttack when an attack starts and cleared by ResetBackStab after
    /// resetBackStabDelay. Animating reads it to pick the trigger, and CheckBackStab exposes it to
    /// other code.
    /// </summary>
    private bool isBackStab;

    public override void PreStartClient() {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        playerEffect = GetComponent<PlayerEffect>();
        isBackStab = false;
    }

    private void Animating() {
        if(!isBackStab)
            networkAnimator.SetTrigger("IsAttacking");
        else
            networkAnimator.SetTrigger("IsBackAttacking");
    }

    private void Stab() {
        // 重置动画状态
        networkAnimator.animator.ResetTrigger("IsAttacking");
        networkAnimator.animator.ResetTrigger("IsBackAttacking");
        // Both triggers are reset before the dead check, so a dead player is not left with a
        // pending attack trigger.
        if(playerEffect.CheckDead()) return;
        audioSource.clip = assassinAttackSound;
        audioSource.Play();
        // Only the owner searches for targets, so a hit sends one command instead of one from each
        // client that plays the animation.
        if(isLocalPlayer) {
            AttackFindTarget(attackDamage);
        }
    }

    private void BackStab() {
        // 重置动画状态
        networkAnimator.animator.ResetTrigger("IsAttacking");
        networkAnimator.animator.ResetTrigger("IsBackAttacking");
        if(playerEffect.CheckDead()) return;
        audioSource.clip = assassinBackAttackSound;
        audioSource.Play();
        if(isLocalPlayer) {
            AttackFindTarget(backAttackDamage);
        }
    }

    public void SetAttack(bool isAttacking) {
        if(isAttacking) {
            // Evaluated at the moment the attack is requested, so the trigger chosen matches the
            // positions at that time.
            isBackStab = CheckBackAttack();
            Animating();
            if(isBackStab) {
                // Cancelling the earlier timer means a repeated back stab gets a full
                // resetBackStabDelay and is not cleared early by the previous call.
                if(IsInvoking("ResetBackStab"))
                    CancelInvoke("ResetBackStab");
                Invoke("ResetBackStab", resetBackStabDelay);
            }
        }
    }

    [Command]
    private void CmdAssassinAtk(string name, int damage) {
        GameObject target = GameObject.Find(name);
        // The server repeats the cone test with its own transforms, so a named target that is out
        // of range here is ignored.
        if(!AttackRange.InCone(transform, target, attackRadius, attackAngle)) return;
        // 只有服务器自己也判定为背刺时才给背刺伤害
        damage = (damage == backAttackDamage && CheckBackAttack()) ? backAttackDamage : attackDamage;
        GargoyleCure gargoyleCure = target.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = target.GetComponent<AIGargoyleCure>();
        // A target whose cure is active takes nothing, and no hit-sound RPC is sent.
        if(gargoyleCure!=null && gargoyleCure.CheckCure() || aiGargoyleCure!=null && aiGargoyleCure.CheckCure())
            return;
        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();
        int trueDamage = damage;
        GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();
        // The evolve component can change the damage actually dealt. The player version is checked
        // before the AI version.
        if(gargoyleEvolve!=null)
            trueDamage = gargoyleEvolve.CheckGetEvolveDamage(true, damage);
        else if(aiGargoyleEvolve!=null)
            trueDamage = aiGargoyleEvolve.CheckGetEvolveDamage(true, damage);
        // A true return from TakeDamage counts as a kill for the attacker. The AI branch runs only
        // when the player branch did not report a kill.
        if(playerHealth != null && playerHealth.TakeDamage(trueDamage)) {
            GetComponent<PlayerScore>().AddKill();
        }
        else if(aiHealth != null && aiHealth.TakeDamage(trueDamage)) {
            GetComponent<PlayerScore>().AddKill();
        }
        RpcAssassinAtk(name);
    }

    [ClientRpc]
    private void RpcAssassinAtk(string name) {
        GameObject target = GameObject.Find(name);
        // The target is looked up by name, so a client that has no object with that name skips the
        // sound.
        if(target==null) return;
        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();
        if(playerHealth != null) {
            playerHealth.PlayHitSound();
        }
        else if(aiHealth != null) {
            aiHealth.PlayHitSound();
        }
    }

    /// <summary>
    /// Each collider in range that passes the cone and tag tests sends its own command, so one stab
    /// can hit several targets.
    /// </summary>
    private void AttackFindTarget(int damage) {
        Collider[] results = Physics.OverlapSphere(transform.position, attackRadius);
        for(int i=0; i<results.Length; i++) {
            if(results[i].gameObject != gameObject) {
                Vector3 targetVec = results[i].transform.position - transform.position;
                // Uses the half angle: with attackAngle 90, a target counts when it is less than
                // 45 degrees from forward.
                if(Vector3.Angle(transform.forward, targetVec) < attackAngle/2.0f) {
                    if(results[i].CompareTag("Player")) {
                        CmdAssassinAtk(results[i].name, damage);
                    }
                    else if(results[i].CompareTag("Monster")) {
                        CmdCheckSummons(results[i].name, damage);
                    }
                }
            }
        }
    }

    [Command]
    private void CmdCheckSummons(string name, int damage) {
        GameObject target = GameObject.Find(name);
        if(!AttackRange.InCone(transform, target, attackRadius, attackAngle)) return;
        if(target.GetComponent<QuakeTotem>() != null) {
            target.GetComponent<QuakeTotem>().SetExpired();
        }
        else if(target.GetComponent<FireTotem>() != null) {
            target.GetComponent<FireTotem>().SetExpired();
        }
        else if(target.GetComponent<ShockTotem>() != null) {
            target.GetComponent<ShockTotem>().SetExpired();
        }
        else if(target.GetComponent<JokerDuplication>() != null) {
            target.GetComponent<JokerDuplication>().SetExpired();
        }
        else if(target.GetComponent<PlantGuard>() != null) {
            target.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if(target.GetComponent<WolfGuard>() != null) {
            target.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if(target.GetComponent<BearGuard>() != null) {
            target.GetComponent<BearGuard>().SetExpired((damage==backAttackDamage && CheckBackAttack())?2:1);
        }
    }

    /// <summary>
    /// Returns true when some other Player inside attackRadius is in the attacker's front cone
    /// while the attacker is outside the defender's own front cone. For example, with
    /// backAttackAngle 180 the angle between the defender's forward and the direction to the
    /// attacker must be at least 90 degrees. Monsters never produce a back stab.
    /// </summary>
    private bool CheckBackAttack() {
        Collider[] results = Physics.OverlapSphere(transform.position, attackRadius);
        for(int i=0; i<results.Length; i++) {
            if(results[i].gameObject != gameObject && results[i].CompareTag("Player")) {
                Vector3 attackerToDefenderVec = results[i].transform.position - transform.position;
                Vector3 defenderToAttackerVec = transform.position - results[i].transform.position;
                if(Vector3.Angle(transform.forward, attackerToDefenderVec) < attackAngle/2.0f && Vector3.Angle(results[i].transform.forward, defenderToAttackerVec) >= backAttackAngle/2.0f) {
                    return true;
                }
            }
        }
        return false;
    }
    
    private void ResetBackStab() {
        isBackStab = false;
    }

    public bool CheckBackStab() {
        return isBackStab;
    }
    
    public float GetBackStabSmoothTime() {
        return backStabSmoothTime;
    }

    public float GetAttackRadius() {
        return attackRadius;
    }

    /// <summary>
    /// Runs the same radius and cone test as AttackFindTarget without sending anything. The input
    /// controller uses it to decide whether a release counts as an attack.
    /// </summary>
    public bool CheckTargetAttack() {
        Collider[] results = Physics.OverlapSphere(transform.position, attackRadius);
        for(int i=0; i<results.Length; i++) {
            if(results[i].gameObject != gameObject) {
                Vector3 targetVec = results[i].transform.position - transform.position;
                if(Vector3.Angle(transform.forward, targetVec) < attackAngle/2.0f) {
                    if(results[i].CompareTag("Player") || results[i].CompareTag("Monster")) {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
