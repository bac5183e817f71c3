/*
 * Drives a fire totem's projectile whose sphere collider follows its single particle, with hits
 * judged only on the server in OnTriggerEnter. It ignores its owner, the owner's quake, fire and
 * shock totems, and a fixed set of other projectiles. On a hit it either passes to a countering
 * warrior, who becomes owner while RpcCounter turns the spell around, or it strikes the target.
 * Struck players and AI are pushed through RpcAddForce and damaged unless they block. Totems and
 * summons are expired, and RpcTriggerEnter ends the spell. isExpired and isCountered together
 * allow one more hit after a counter.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireTotemSpell : NetworkBehaviour
{
    // 伤害值
    public int hitDamage;
    // 推力大小
    public float hitForce;
    // 碰撞偏移位置
    public float collideOffset;
    // 延迟销毁的时间
    public float destroyDelay;

    // 法术的音效组件
    private AudioSource audioSource;
    // 法术的粒子效果
    private ParticleSystem fireTotemSpellEffect;
    // 跟随粒子的碰撞体
    private SphereCollider sphereCollider;
    // 法术的粒子
    private ParticleSystem.Particle[] fireTotemSpellParticles;
    // 图腾主人的名称，用于计算击杀数
    private string owner;
    // 是否已失效
    private bool isExpired;
    // 是否已被反击，反击后可以再次判定
    private bool isCountered;

    // 法术预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        fireTotemSpellEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();

        isExpired = false;
        isCountered = false;

        // Every instance removes itself destroyDelay seconds after the particle lifetime. No
        // separate expiry timer is set, so the spell can hit at any point until it hits something
        // or is destroyed.
        Destroy(gameObject, fireTotemSpellEffect.startLifetime + destroyDelay);
    }

    // 初始化粒子数组
    void Start()
    {
        // A single slot suffices because only the first particle is read, by Update and
        // OnTriggerEnter.
        fireTotemSpellParticles = new ParticleSystem.Particle[1];
    }

    // 碰撞体跟随粒子
    void Update()
    {
        if (fireTotemSpellEffect.GetParticles(fireTotemSpellParticles) == 0)
            return;

        // The particle position is used as a local offset here. OnTriggerEnter converts the same
        // position to world space with TransformPoint.
        sphereCollider.center = fireTotemSpellParticles[0].position;
    }

    // 击中判定
    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
            return;

        if (other.isTrigger)
            return;

        if (fireTotemSpellParticles.Length == 0)
            return;

        // After a counter isCountered is true, so the reversed spell may hit once more; otherwise
        // one hit ends it.
        if (isExpired && !isCountered)
            return;

        // 主人不做判定
        if (other.name == owner)
            return;

        // 主人的图腾不做判定
        if (CheckOwnerTotem(other))
            return;

        // 其他投射物不做判定
        if (other.name == "Arrow(Clone)" || other.name == "VenomousArrow(Clone)" || other.name == "Dart(Clone)" || other.name == "Sling(Clone)" || other.name == "WoodArrow(Clone)" || other.name == "IceSpike(Clone)")
            return;

        // Clearing isCountered makes this hit final, unless it turns out to be another counter.
        isExpired = true;
        isCountered = false;

        // hitPos backs the particle's world position off along forward by collideOffset. For
        // example, collideOffset 0.3 with the particle at world (2,1,5) and facing (1,0,0) gives
        // (1.7,1,5).
        Vector3 offset = transform.forward * collideOffset;
        Vector3 hitPoint = transform.TransformPoint(fireTotemSpellParticles[0].position);
        Vector3 hitPos = hitPoint - offset;

        WarriorCounter warriorCounter = other.GetComponent<WarriorCounter>();
        AIWarriorCounter aiWarriorCounter = other.GetComponent<AIWarriorCounter>();

        if ((warriorCounter != null && warriorCounter.CheckCounter(hitPos)) || (aiWarriorCounter != null && aiWarriorCounter.CheckCounter(hitPos)))
        {
            isCountered = true;

            // Once the counterer becomes owner, they are skipped by the owner check, their own
            // totems are skipped by CheckOwnerTotem, and kills made on the return flight credit
            // them.
            owner = other.name;

            RpcCounter(hitPos, other.name);
        }
        else
        {
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            AIHealth aiHealth = other.GetComponent<AIHealth>();

            WarriorBlock block = other.GetComponent<WarriorBlock>();

            int damage = hitDamage;

            GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();

            if (gargoyleEvolve != null)
            {
                damage = gargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
            }
            else if (aiGargoyleEvolve != null)
            {
                damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
            }

            if (playerHealth != null)
            {
                // The push is sent before the block check, so a blocking target is still knocked
                // back but takes no damage.
                RpcAddForce(other.name);

                // Only blocking prevents damage here; unlike DarkBall, no gargoyle cure check is
                // made.
                if (block == null || !block.CheckBlocking(hitPos))
                {
                    // A true result from TakeDamage counts as a kill for the current owner.
                    if (playerHealth.TakeDamage(damage))
                        CheckAddKill();
                }
            }
            else if (aiHealth != null)
            {
                RpcAddForce(other.name);

                if (block == null || !block.CheckBlocking(hitPos))
                {
                    if (aiHealth.TakeDamage(damage))
                        CheckAddKill();
                }
            }
            else if (other.GetComponent<QuakeTotem>() != null)
            {
                other.GetComponent<QuakeTotem>().SetExpired();
            }
            else if (other.GetComponent<FireTotem>() != null)
            {
                other.GetComponent<FireTotem>().SetExpired();
            }
            else if (other.GetComponent<ShockTotem>() != null)
            {
                other.GetComponent<ShockTotem>().SetExpired();
            }
            else if (other.GetComponent<JokerDuplication>() != null)
            {
                other.GetComponent<JokerDuplication>().SetExpired();
            }
            else if (other.GetComponent<PlantGuard>() != null)
            {
                other.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (other.GetComponent<WolfGuard>() != null)
            {
                other.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (other.GetComponent<BearGuard>() != null)
            {
                other.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }

            // Runs for every non-counter hit, including plain scenery.
            RpcTriggerEnter();
        }
    }

    // 被反击后反向飞行
    [ClientRpc]
    void RpcCounter(Vector3 point, string name)
    {
        if (fireTotemSpellEffect.isPlaying)
        {
            fireTotemSpellEffect.Clear();
            gameObject.SetActive(false);
        }

        transform.position = point;
        // Reversing forward sends the spell back from the counter point. RpcAddForce reads
        // transform.forward later, so pushes after a counter go the new way.
        transform.rotation = Quaternion.LookRotation(-transform.forward);

        // The collider sits at the object's origin until Update moves it to the particle again.
        sphereCollider.center = Vector3.zero;

        gameObject.SetActive(true);
    }

    // 击退被击中的目标
    [ClientRpc]
    void RpcAddForce(string name)
    {
        // Runs on each client and applies the force to that client's copy of the target's
        // Rigidbody, along the spell's forward at that moment.
        GameObject go = GameObject.Find(name);
        if (go == null)
            return;

        Rigidbody target = go.GetComponent<Rigidbody>();

        if (target != null)
        {
            target.AddForce(hitForce * transform.forward);
        }
    }

    // 击中后播放音效并销毁
    [ClientRpc]
    void RpcTriggerEnter()
    {
        audioSource.Play();

        fireTotemSpellEffect.Clear(false);

        Destroy(gameObject, destroyDelay);
    }

    // 设置图腾主人的名称
    public void SetOwner(string name)
    {
        owner = name;
    }

    // 检查是否为主人的图腾
    bool CheckOwnerTotem(Collider other)
    {
        QuakeTotem quakeTotem = other.GetComponent<QuakeTotem>();
        FireTotem fireTotem = other.GetComponent<FireTotem>();
        ShockTotem shockTotem = other.GetComponent<ShockTotem>();

        // Only these three totem types are compared. A totem whose owner equals the spell's
        // current owner is ignored.
        return (quakeTotem != null && quakeTotem.GetOwner() == owner)
            || (fireTotem != null && fireTotem.GetOwner() == owner)
            || (shockTotem != null && shockTotem.GetOwner() == owner);
    }

    // 给主人增加击杀数
    void CheckAddKill()
    {
        // Nothing is credited for a null or empty owner, or when no object carries that name.
        if (!string.IsNullOrEmpty(owner))
        {
            GameObject go = GameObject.Find(owner);
            if (go == null)
                return;

            PlayerScore playerScore = go.GetComponent<PlayerScore>();
            AIScore aiScore = go.GetComponent<AIScore>();

            if (playerScore != null)
            {
                playerScore.AddKill();
            }
            else if (aiScore != null)
            {
                aiScore.AddKill();
            }
        }
    }
}
