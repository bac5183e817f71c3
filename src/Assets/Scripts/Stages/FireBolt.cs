/*
 * Drives a networked single-target fire bolt. It uses the same particle-tracking collider,
 * server-side hit gate and counter reflection as the fireball, but has no area effect. On the
 * first accepted solid contact, the server either reflects the bolt through RpcCounter or damages,
 * pushes or expires only the object it touched. It then tells clients to play the hit sound and
 * clear the bolt. The owner name set through SetOwner decides both which collider is skipped and
 * who gets kill credit.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireBolt : NetworkBehaviour
{
    /// <summary>
    /// 伤害值
    /// </summary>
    public int hitDamage;

    /// <summary>
    /// 推力大小
    /// </summary>
    public float hitForce;

    /// <summary>
    /// 碰撞偏移位置
    /// </summary>
    public float collideOffset;

    /// <summary>
    /// 延迟销毁
    /// </summary>
    public float destroyDelay;

    private AudioSource audioSource;

    private ParticleSystem fireBoltEffect;

    private SphereCollider sphereCollider;

    private ParticleSystem.Particle[] fireBoltParticles;

    /// <summary>
    /// 发射火球对象的名称，用于计算击杀数
    /// </summary>
    private string owner;

    /// <summary>
    /// 是否失效，无法格挡
    /// </summary>
    private bool isExpired;

    /// <summary>
    /// 是否已被格挡，用于禁用对其他对象的碰撞判定
    /// </summary>
    private bool isCountered;

    // Use this for initialization
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        fireBoltEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();

        isExpired = false;
        isCountered = false;

        // The bolt is destroyed after the particle's start lifetime plus destroyDelay, whether or
        // not it hits.
        Destroy(gameObject, fireBoltEffect.startLifetime + destroyDelay);
    }

    void Start()
    {
        fireBoltParticles = new ParticleSystem.Particle[1];
    }

    // Update is called once per frame
    void Update()
    {
        // With no live particle, the collider keeps its previous centre.
        if (fireBoltEffect.GetParticles(fireBoltParticles) == 0)
            return;

        // This is a local-space centre; OnTriggerEnter turns the same position into world space
        // with TransformPoint.
        sphereCollider.center = fireBoltParticles[0].position;
    }

    void OnTriggerEnter(Collider other)
    {
        // Hit decisions are made on the server only.
        if (!isServer)
            return;

        if (other.isTrigger)
            return;

        if (fireBoltParticles.Length == 0)
            return;

        // Drops every contact after the first unless the last one was a counter, which lets
        // exactly one further contact through.
        if (isExpired && !isCountered)
            return;

        // 自身不做判定
        if (other.name == owner)
            return;

        // 其他投射物不做判定
        if (other.name == "Arrow(Clone)" || other.name == "VenomousArrow(Clone)" || other.name == "Dart(Clone)" || other.name == "Sling(Clone)" || other.name == "WoodArrow(Clone)" || other.name == "IceSpike(Clone)")
            return;

        isExpired = true;
        isCountered = false;

        // hitPos sits collideOffset behind the particle along the flight direction: with offset
        // 0.3 and forward (1, 0, 0), a particle at world (5, 0, 0) gives (4.7, 0, 0).
        Vector3 offset = transform.forward * collideOffset;
        Vector3 hitPoint = transform.TransformPoint(fireBoltParticles[0].position);
        Vector3 hitPos = hitPoint - offset;

        WarriorCounter warriorCounter = other.GetComponent<WarriorCounter>();
        AIWarriorCounter aiWarriorCounter = other.GetComponent<AIWarriorCounter>();

        if ((warriorCounter != null && warriorCounter.CheckCounter(hitPos)) || (aiWarriorCounter != null && aiWarriorCounter.CheckCounter(hitPos)))
        {
            isCountered = true;

            // The counterer becomes owner, so the reflected bolt ignores it and any kill counts
            // for it.
            owner = other.name;

            // 自身的碰撞体已经启用，会再次触发碰撞判定
            RpcCounter(hitPos, other.name);
        }
        else
        {
            // Unlike the fireball's blast, only the touched collider is considered.
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            AIHealth aiHealth = other.GetComponent<AIHealth>();

            WarriorBlock block = other.GetComponent<WarriorBlock>();

            int damage = hitDamage;

            // A gargoyle component can replace the base damage; the player version wins if both
            // exist.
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
                // The push is sent before the block check, so a successful block still moves the
                // target.
                RpcAddForce(other.name);

                if (block == null || !block.CheckBlocking(hitPos))
                {
                    // No owner check is needed: a contact with the owner has already returned
                    // above, so other is never the owner here.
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
                // Without health, a touched totem, copy or summon is expired; any other object is
                // left untouched but still ends the bolt.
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

            // Sent for each non-countered hit, even when the touched object had none of the
            // handled components.
            RpcTriggerEnter();
        }
    }

    [ClientRpc]
    void RpcCounter(Vector3 point, string name)
    {
        // 关闭后有特效以及需要重新设置偏移
        if (fireBoltEffect.isPlaying)
        {
            fireBoltEffect.Clear();
            gameObject.SetActive(false);
        }

        transform.position = point;
        // Turns the bolt 180 degrees so it heads back toward its origin.
        transform.rotation = Quaternion.LookRotation(-transform.forward);

        // 重置碰撞偏移
        sphereCollider.center = Vector3.zero;

        gameObject.SetActive(true);
    }

    [ClientRpc]
    void RpcAddForce(string name)
    {
        // Found by name on each client, and the first match is used.
        GameObject go = GameObject.Find(name);
        if (go == null)
            return;

        Rigidbody target = go.GetComponent<Rigidbody>();

        if (target != null)
        {
            // Pushes along the bolt's own forward direction as each client sees it, with hitForce
            // as the magnitude under the default ForceMode.Force.
            target.AddForce(hitForce * transform.forward);
        }
    }

    [ClientRpc]
    void RpcTriggerEnter()
    {
        // 播放音效
        audioSource.Play();

        // 关闭火焰效果
        fireBoltEffect.Clear(false);

        // No blast effect is shown; the object lingers destroyDelay seconds for the sound.
        Destroy(gameObject, destroyDelay);
    }

    public void SetOwner(string name)
    {
        // MageAttack calls this on the server before NetworkServer.Spawn.
        owner = name;
    }

    void CheckAddKill()
    {
        // Credits a PlayerScore before an AIScore; if no object has the owner's name, nothing is
        // counted.
        if (owner != string.Empty)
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
