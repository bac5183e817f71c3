/*
 * Implements an area trap. On the server, CheckDarkTrapTargets runs every trapRate seconds and
 * hits each non-trigger collider inside trapRadius except the one named owner, while every
 * instance destroys itself after lifeTime. Players and AI take damage, possibly adjusted by
 * gargoyle evolve, and are cursed if the hit did not kill them. Totems and summons in range are
 * expired instead. Kills are credited to owner through CheckAddKill.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DarkTrap : NetworkBehaviour
{
    // 陷阱每次造成的伤害值
    public int trapDamage;
    // 陷阱造成伤害的间隔时间
    public float trapRate;
    // 陷阱的作用半径
    public float trapRadius;
    // 陷阱造成诅咒的持续时间
    public float curseDuration;
    // 陷阱存在的时间
    public float lifeTime;

    // 放置陷阱的对象名称，用于计算击杀数
    string owner;

    // 陷阱预启动
    public override void PreStartClient()
    {
        // The first tick comes one full trapRate after placement, not at once. For example,
        // trapRate 1 deals damage at 1, 2, 3 seconds and so on, until lifeTime destroys the trap.
        if (isServer)
            InvokeRepeating("CheckDarkTrapTargets", trapRate, trapRate);

        Destroy(gameObject, lifeTime);
    }

    // 设置陷阱的放置者，只在服务器端调用
    public void SetDarkTrapOwner(string name)
    {
        owner = name;
    }

    // 对陷阱范围内的敌人造成伤害和诅咒，只在服务器端执行
    void CheckDarkTrapTargets()
    {
        // OverlapSphere returns colliders, not characters, so an object is handled once for each
        // non-trigger collider it has inside the radius.
        Collider[] colliders = Physics.OverlapSphere(transform.position, trapRadius);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].isTrigger)
                continue;

            // 放置者不受影响
            if (colliders[i].name == owner)
                continue;

            PlayerHealth playerHealth = colliders[i].GetComponent<PlayerHealth>();
            AIHealth aiHealth = colliders[i].GetComponent<AIHealth>();
            GargoyleCure gargoyleCure = colliders[i].GetComponent<GargoyleCure>();
            AIGargoyleCure aiGargoyleCure = colliders[i].GetComponent<AIGargoyleCure>();
            // Gargoyle evolve may replace the base damage; false is passed, as in DarkBall.
            int damage = trapDamage;
            GargoyleEvolve gargoyleEvolve = colliders[i].GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = colliders[i].GetComponent<AIGargoyleEvolve>();

            if (gargoyleEvolve != null)
                damage = gargoyleEvolve.CheckGetEvolveDamage(false, trapDamage);
            else if (aiGargoyleEvolve != null)
                damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, trapDamage);

            if (playerHealth != null)
            {
                // Unlike DarkBall, blocking does not stop trap damage; only an active gargoyle
                // cure does.
                if (gargoyleCure == null || !gargoyleCure.CheckCure())
                {
                    // The curse is applied only when the hit did not kill. A kill credits owner
                    // instead.
                    if (playerHealth.TakeDamage(damage))
                        CheckAddKill();
                    else
                        colliders[i].GetComponent<PlayerEffect>().SetCurse(curseDuration);
                }
            }
            else if (aiHealth != null)
            {
                if (aiGargoyleCure == null || !aiGargoyleCure.CheckCure())
                {
                    if (aiHealth.TakeDamage(damage))
                        CheckAddKill();
                    else
                        colliders[i].GetComponent<AIEffect>().SetCurse(curseDuration);
                }
            }
            else if (colliders[i].GetComponent<QuakeTotem>() != null)
            {
                // Non-character colliders in range are expired on every tick in which they are
                // found. BearGuard receives the literal 2 rather than the enum value passed to the
                // other summons.
                colliders[i].GetComponent<QuakeTotem>().SetExpired();
            }
            else if (colliders[i].GetComponent<FireTotem>() != null)
            {
                colliders[i].GetComponent<FireTotem>().SetExpired();
            }
            else if (colliders[i].GetComponent<ShockTotem>() != null)
            {
                colliders[i].GetComponent<ShockTotem>().SetExpired();
            }
            else if (colliders[i].GetComponent<JokerDuplication>() != null)
            {
                colliders[i].GetComponent<JokerDuplication>().SetExpired();
            }
            else if (colliders[i].GetComponent<PlantGuard>() != null)
            {
                colliders[i].GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (colliders[i].GetComponent<WolfGuard>() != null)
            {
                colliders[i].GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (colliders[i].GetComponent<BearGuard>() != null)
            {
                colliders[i].GetComponent<BearGuard>().SetExpired(2);
            }
        }
    }

    // 给放置者增加击杀数
    void CheckAddKill()
    {
        // Nothing is credited when owner is empty or when no object with that name exists.
        if (owner != string.Empty)
        {
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject != null)
            {
                PlayerScore ownerPlayerScore = ownerObject.GetComponent<PlayerScore>();
                AIScore ownerAIScore = ownerObject.GetComponent<AIScore>();
                if (ownerPlayerScore != null)
                    ownerPlayerScore.AddKill();
                else if (ownerAIScore != null)
                    ownerAIScore.AddKill();
            }
        }
    }
}
