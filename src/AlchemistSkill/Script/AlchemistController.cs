/*
 * Turns the local player's mouse or touch input into movement, targeted attacks and three
 * drag-to-aim throwing skills. Each frame CheckInput ray-casts the pointer onto the ground and
 * sorts the press, hold and release phases into a move direction, an attack flag or a skill
 * release. It then pushes the results to PlayerMotion, AlchemistAttack and the component for the
 * selected slot: AlchemistBomb, AlchemistMolotov or AlchemistPotion. The shared skillTimer counts
 * up every frame and is set to zero only on the frame a skill drag is released. The skill
 * components treat that zero as the signal to throw.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AlchemistController : NetworkBehaviour
{
    public ParticleSystem dirGuideParticleSystem;
    public float rayLength;
    public float targetTouchRadius;
    public float preSkillWithinRadius;
    public float preSkillDragLength;
    public float bombInterval;
    public float molotovInterval;
    public float potionInterval;

    Animator animator;
    PlayerMotion playerMotion;
    PlayerSkill playerSkill;
    PlayerEffect playerEffect;
    AlchemistAttack alchemistAttack;
    AlchemistBomb alchemistBomb;
    AlchemistMolotov alchemistMolotov;
    AlchemistPotion alchemistPotion;
    /// <summary>
    /// Seconds since the last skill release; it both gates the cooldown and signals a throw to the
    /// skill components.
    /// </summary>
    float skillTimer;
    float holdTargetTouchTime;
    int groundMask;
    bool isPreSkill;
    bool isTargetTouch;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
        playerMotion = GetComponent<PlayerMotion>();
        playerSkill = GetComponent<PlayerSkill>();
        playerEffect = GetComponent<PlayerEffect>();
        alchemistAttack = GetComponent<AlchemistAttack>();
        alchemistBomb = GetComponent<AlchemistBomb>();
        alchemistMolotov = GetComponent<AlchemistMolotov>();
        alchemistPotion = GetComponent<AlchemistPotion>();
        // Starting at bombInterval makes the bomb slot ready at once.
        skillTimer = bombInterval;
        groundMask = LayerMask.GetMask("Ground");
    }

    void Update()
    {
        if (isLocalPlayer) CheckInput();
    }

    void CheckInput()
    {
        Vector3 playerToTouch = Vector3.zero;
        bool isMove = false, isAttack = false, isPreSkilling = false;
        // These locals are reset every frame, so motion, attack and the aim guide switch off
        // unless this frame's input sets them.
        int skillIdx = playerSkill.GetSkillSlot();
        skillTimer += Time.deltaTime;
        // A slot other than zero or one falls through to potionInterval for the cooldown display.
        playerSkill.SetSkillCoolDownEffect(skillTimer, skillIdx == Constants.SKILL_SLOT_ZERO ? bombInterval : skillIdx == Constants.SKILL_SLOT_ONE ? molotovInterval : potionInterval);

        // Stun or death cancels any pending aim and hides the guide. The early return means
        // motion, attack and skills receive no update this frame.
        if (playerEffect.CheckStun() || playerEffect.CheckDead())
        {
            isPreSkill = false;
            isTargetTouch = false;
            if (dirGuideParticleSystem.isPlaying)
            {
                dirGuideParticleSystem.Stop();
                dirGuideParticleSystem.Clear();
            }
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 hitPoint = GetTouchPosition();
            isTargetTouch = GetPlayerToTouchTarget(hitPoint) != Vector3.zero;
            // Aiming starts only if the selected slot's cooldown has elapsed and the press lands
            // within preSkillWithinRadius of the player on the flat plane. For example, with a
            // radius of 2 a press 1.5 units away gives 2.25 < 4, so aiming begins.
            isPreSkill = ((skillIdx == Constants.SKILL_SLOT_ZERO && skillTimer >= bombInterval) || (skillIdx == Constants.SKILL_SLOT_ONE && skillTimer >= molotovInterval) || (skillIdx == Constants.SKILL_SLOT_TWO && skillTimer >= potionInterval)) && GetPlayerToTouch(hitPoint).sqrMagnitude < preSkillWithinRadius * preSkillWithinRadius;
            holdTargetTouchTime = 0f;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 toTouch = GetPlayerToTouch(GetTouchPosition());
            // A direction is passed on only in the Idle or Move state; in other states it stays
            // zero.
            playerToTouch = (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move")) ? toTouch : playerToTouch;
            // Hold time builds only while the press began on a valid target; otherwise it stays at
            // zero.
            holdTargetTouchTime = isTargetTouch ? (holdTargetTouchTime + Time.deltaTime) : 0f;
            // Movement needs a press outside the aim radius with no aim in progress. A press on a
            // target moves the player only after it has been held longer than 0.3 s, so a short
            // tap can become an attack instead.
            isMove = ((toTouch.sqrMagnitude >= preSkillWithinRadius * preSkillWithinRadius && !isPreSkill) && (holdTargetTouchTime == 0f || holdTargetTouchTime > 0.3f)) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
            // The aim guide appears once the drag reaches preSkillDragLength, the player is not
            // trembling and is in Idle.
            isPreSkilling = (!playerEffect.CheckTremble() && isPreSkill && toTouch.sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle");
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Vector3 curTouchPosition = GetTouchPosition();
            bool targetAttack = alchemistAttack.CheckTargetAttack();
            // On release without aiming, the attack direction points at the target under the
            // release point, and is zero if none is found.
            playerToTouch = (!isPreSkill && targetAttack) ? GetPlayerToTouchTarget(curTouchPosition) : playerToTouch;
            isAttack = (!isPreSkill && targetAttack) && (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"));
            // These are the same conditions as the guide check, evaluated at release. Meeting them
            // resets the timer to zero, which fires the skill. Releasing inside the drag length
            // cancels the aim without starting the cooldown.
            skillTimer = ((!playerEffect.CheckTremble() && isPreSkill && GetPlayerToTouch(curTouchPosition).sqrMagnitude >= preSkillDragLength * preSkillDragLength) && CheckCurrentAnimatorState("Idle")) ? 0f : skillTimer;
            isPreSkill = false;
            isTargetTouch = false;            
        }

        playerMotion.SetMotion(isMove, playerToTouch);
        alchemistAttack.SetAttack(isAttack);
        // Because the timer is zero only on the release frame, the throw target is sampled from
        // the pointer only then.
        if (skillIdx == Constants.SKILL_SLOT_ZERO) alchemistBomb.SetBomb(skillTimer);
        else if (skillIdx == Constants.SKILL_SLOT_ONE) alchemistMolotov.SetMolotov(skillTimer, skillTimer != 0f ? Vector3.zero : GetTouchPosition());
        else if (skillIdx == Constants.SKILL_SLOT_TWO) alchemistPotion.SetPotion(skillTimer, skillTimer != 0f ? Vector3.zero : GetTouchPosition());

        // Play is called only when the guide is stopped, so it is not restarted every frame; Clear
        // removes lingering particles when aiming ends.
        if (isPreSkilling && dirGuideParticleSystem.isStopped) dirGuideParticleSystem.Play();
        else if (!isPreSkilling && dirGuideParticleSystem.isPlaying)
        {
            dirGuideParticleSystem.Stop();
            dirGuideParticleSystem.Clear();
        }
    }

    bool CheckCurrentAnimatorState(string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    Vector3 GetTouchPosition()
    {
        // Returns the flattened ground hit point, or Vector3.zero when the ray misses the Ground
        // layer within rayLength.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        Vector3 hitPoint = Vector3.zero;

        if (Physics.Raycast(ray, out hit, rayLength, groundMask))
        {
            hitPoint = hit.point;
            hitPoint.y = 0f;
        }

        return hitPoint;
    }

    Vector3 GetPlayerToTouch(Vector3 hitPoint)
    {
        // Flattening y keeps the distance checks horizontal.
        Vector3 playerToTouch = hitPoint - transform.position;
        playerToTouch.y = 0f;
        return playerToTouch;
    }

    Vector3 GetPlayerToTouchTarget(Vector3 hitPoint)
    {
        // Returns the flat offset to the first Player or Monster, other than this player, found
        // near the hit point that is also inside the attack radius. It returns zero if there is
        // none, and callers test for that zero.
        Collider[] hitColliders = Physics.OverlapSphere(hitPoint, targetTouchRadius);
        Vector3 playerToTarget = Vector3.zero;

        foreach (Collider hitCollider in hitColliders)
        {
            if (hitCollider.gameObject != gameObject)
            {
                if (hitCollider.CompareTag("Player") || hitCollider.CompareTag("Monster"))
                {
                    Vector3 distance = hitCollider.transform.position - transform.position;
                    distance.y = 0f;
                    float attackRadius = alchemistAttack.GetAttackRadius();

                    if (distance.sqrMagnitude < attackRadius * attackRadius)
                    {
                        playerToTarget = distance;
                        // The first match in overlap order wins.
                        break;
                    }
                }
            }
        }

        return playerToTarget;
    }
}
