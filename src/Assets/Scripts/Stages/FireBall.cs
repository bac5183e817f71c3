/*
 * Drives a networked fireball whose hit box follows its lead particle: each frame the first live
 * particle's position becomes the sphere collider's centre. On the server, the first solid contact
 * either gets reflected by a counter or bursts into an area blast. A reflected ball is moved,
 * turned around and given the counterer as its new owner, so its next contact is judged again and
 * kill credit goes to whoever reflected it. A burst damages health holders in range, expires
 * summons, totems and projectiles caught in it, and tells each client to push bodies and show the
 * blast. Damage, kill credit and counters run only on the server, and clients replay force, sound
 * and effects through ClientRpc calls.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireBall : NetworkBehaviour
{
    /// <summary>
    /// 火球效果
    /// </summary>
    public ParticleSystem blastEffect;

    /// <summary>
    /// 伤害值
    /// </summary>
    public int hitDamage;

    /// <summary>
    /// 碰撞偏移位置
    /// </summary>
    public float collideOffset;

    /// <summary>
    /// 推力大小
    /// </summary>
    public float explosionForce;

    /// <summary>
    /// 推力半径
    /// </summary>
    public float explosionRadius;

    /// <summary>
    /// 延迟销毁
    /// </summary>
    public float destroyDelay;

    private AudioSource audioSource;

    private ParticleSystem fireBallEffect;

    private SphereCollider sphereCollider;

    private ParticleSystem.Particle[] fireBallParticles;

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
        // Components are cached here so Update and the Rpc handlers can use them on each client.
        audioSource = GetComponent<AudioSource>();
        fireBallEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();

        isExpired = false;
        isCountered = false;

        // Hard lifetime: the object is destroyed once the particle's start lifetime plus
        // destroyDelay has passed, even if it never hits anything; for example, a 2 s lifetime
        // with destroyDelay 1 gives 3 s.
        Destroy(gameObject, fireBallEffect.startLifetime + destroyDelay);
    }

    void Start()
    {
        // One slot is enough because only the leading particle is ever read, in Update and in
        // OnTriggerEnter.
        fireBallParticles = new ParticleSystem.Particle[1];
    }

    // Update is called once per frame
    void Update()
    {
        // GetParticles returns how many particles it copied; on 0 there is no live particle (not
        // emitted yet, or cleared), and the collider keeps its last centre.
        if (fireBallEffect.GetParticles(fireBallParticles) == 0)
            return;

        // The collider centre is in local space, so the particle position is used as a local
        // offset here and is converted to world space by TransformPoint in OnTriggerEnter.
        sphereCollider.center = fireBallParticles[0].position;
    }

    void OnTriggerEnter(Collider other)
    {
        // Only the server decides hits; clients learn the result through the Rpc calls.
        if (!isServer)
            return;

        // Only solid colliders count; overlapping another trigger volume does nothing.
        if (other.isTrigger)
            return;

        if (fireBallParticles.Length == 0)
            return;

        // After the first accepted contact isExpired stays true, so later contacts are dropped; a
        // countered ball is the exception, since isCountered lets one more contact through before
        // it is cleared again below.
        if (isExpired && !isCountered)
            return;

        // 自身不做判定
        if (other.name == owner)
            return;

        // 其他投射物不做判定
        if (other.name == "Arrow(Clone)" || other.name == "VenomousArrow(Clone)" || other.name == "Dart(Clone)" || other.name == "Sling(Clone)" || other.name == "WoodArrow(Clone)" || other.name == "IceSpike(Clone)")
            return;

        // These two lines close the gate for further contacts; a counter below reopens it by
        // setting isCountered.
        isExpired = true;
        isCountered = false;

        // hitPos pulls the particle's world position back along the flight direction by
        // collideOffset: a particle at (2, 1, 10) with forward (0, 0, 1) and collideOffset 0.5
        // gives hitPos (2, 1, 9.5).
        Vector3 offset = transform.forward * collideOffset;
        Vector3 hitPoint = transform.TransformPoint(fireBallParticles[0].position);
        Vector3 hitPos = hitPoint - offset;

        // Either counter component may reflect the ball; && short-circuits, so CheckCounter is
        // only asked when that component exists.
        WarriorCounter warriorCounter = other.GetComponent<WarriorCounter>();
        AIWarriorCounter aiWarriorCounter = other.GetComponent<AIWarriorCounter>();

        if ((warriorCounter != null && warriorCounter.CheckCounter(hitPos)) || (aiWarriorCounter != null && aiWarriorCounter.CheckCounter(hitPos)))
        {
            isCountered = true;

            // With the counterer as owner, the reflected ball skips it on the next contact and
            // credits any kill to it instead of the caster.
            owner = other.name;

            // 自身的碰撞体已经启用，会再次触发碰撞判定
            RpcCounter(hitPos, other.name);
        }
        else
        {
            // Blast branch: each collider reaching within explosionRadius of hitPos is handled,
            // the struck object included, and also the caster if it is close, because owner only
            // excludes kill credit.
            Collider[] cols = Physics.OverlapSphere(hitPos, explosionRadius);
            for (int i = 0; i < cols.Length; i++)
            {
                PlayerHealth playerHealth = cols[i].GetComponent<PlayerHealth>();
                AIHealth aiHealth = cols[i].GetComponent<AIHealth>();

                WarriorBlock block = cols[i].GetComponent<WarriorBlock>();

                // Gargoyle components can replace the base damage; GargoyleEvolve is checked
                // first, so an object with both uses it.
                int damage = hitDamage;

                GargoyleEvolve gargoyleEvolve = cols[i].GetComponent<GargoyleEvolve>();
                AIGargoyleEvolve aiGargoyleEvolve = cols[i].GetComponent<AIGargoyleEvolve>();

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
                    // The push is sent before the block test, so a blocking target is still
                    // knocked back but takes no damage.
                    RpcAddExplosionForce(cols[i].name, hitPos);

                    if (block == null || !block.CheckBlocking(hitPos))
                    {
                        if (playerHealth.TakeDamage(damage))
                        {
                            // 没有死亡才能增加击杀数，排除自身
                            if (cols[i].name != owner)
                                CheckAddKill();
                        }
                    }
                }
                else if (aiHealth != null)
                {
                    // An object with both health types takes only the player branch because of the
                    // else-if.
                    RpcAddExplosionForce(cols[i].name, hitPos);

                    if (block == null || !block.CheckBlocking(hitPos))
                    {
                        if (aiHealth.TakeDamage(damage))
                        {
                            // 没有死亡才能增加击杀数，排除自身
                            if (cols[i].name != owner)
                                CheckAddKill();
                        }
                    }
                }
                else if (cols[i].GetComponent<Arrow>() != null)
                {
                    // Objects without health are not damaged; only the first matching projectile,
                    // totem or summon type in this chain is expired for each collider.
                    cols[i].GetComponent<Arrow>().SetExpired();
                }
                else if (cols[i].GetComponent<VenomousArrow>() != null)
                {
                    cols[i].GetComponent<VenomousArrow>().SetExpired();
                }
                else if (cols[i].GetComponent<Dart>() != null)
                {
                    cols[i].GetComponent<Dart>().SetExpired();
                }
                else if (cols[i].GetComponent<Sling>() != null)
                {
                    cols[i].GetComponent<Sling>().SetExpired();
                }
                else if (cols[i].GetComponent<QuakeTotem>() != null)
                {
                    cols[i].GetComponent<QuakeTotem>().SetExpired();
                }
                else if (cols[i].GetComponent<FireTotem>() != null)
                {
                    cols[i].GetComponent<FireTotem>().SetExpired();
                }
                else if (cols[i].GetComponent<ShockTotem>() != null)
                {
                    cols[i].GetComponent<ShockTotem>().SetExpired();
                }
                else if (cols[i].GetComponent<Bomb>() != null)
                {
                    cols[i].GetComponent<Bomb>().SetExpired();
                }
                else if (cols[i].GetComponent<JokerDuplication>() != null)
                {
                    cols[i].GetComponent<JokerDuplication>().SetExpired();
                }
                else if (cols[i].GetComponent<PlantGuard>() != null)
                {
                    // Summons are expired with the CHANGE value of EnumSet.SummonChange, passed as
                    // an int.
                    cols[i].GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
                else if (cols[i].GetComponent<WolfGuard>() != null)
                {
                    cols[i].GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
                else if (cols[i].GetComponent<BearGuard>() != null)
                {
                    cols[i].GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
                else if (cols[i].GetComponent<IceSpike>() != null)
                {
                    cols[i].GetComponent<IceSpike>().SetExpired();
                }
            }

            // Sent once after the whole sweep with the unshifted hitPoint, so the blast appears
            // where the particle was rather than at hitPos.
            RpcTriggerEnter(hitPoint);
        }
    }

    [ClientRpc]
    void RpcCounter(Vector3 point, string name)
    {
        // 关闭后有特效以及需要重新设置偏移
        if (fireBallEffect.isPlaying)
        {
            // Only a playing ball is cleared and hidden; otherwise it stays active and the
            // SetActive(true) below changes nothing.
            fireBallEffect.Clear();
            gameObject.SetActive(false);
        }

        // 重新设置方向，原本位置需要减去偏移
        transform.position = point;
        // Looking along the negated forward turns the ball 180 degrees, so it flies back the way
        // it came.
        transform.rotation = Quaternion.LookRotation(-transform.forward);

        // 重置碰撞偏移
        sphereCollider.center = Vector3.zero;

        // 启用对象
        gameObject.SetActive(true);
    }

    [ClientRpc]
    void RpcAddExplosionForce(string name, Vector3 point)
    {
        // Targets are found by name on each client, and GameObject.Find returns the first match,
        // so a shared name can push the wrong body.
        GameObject go = GameObject.Find(name);
        if (go == null)
            return;

        Rigidbody target = go.GetComponent<Rigidbody>();

        if (target != null)
        {
            // AI 的刚体推力减半
            target.AddExplosionForce(go.GetComponent<NavMeshAgent>() != null ? explosionForce / 2f : explosionForce, point, explosionRadius);
        }
    }

    [ClientRpc]
    void RpcTriggerEnter(Vector3 point)
    {
        // 播放碰撞音效
        audioSource.Play();

        // 清除火球效果
        fireBallEffect.Clear(false);

        // 开始播放碰撞特效
        blastEffect.transform.position = point;

        // The blast object may start inactive; enabling it is what makes it show.
        if (!blastEffect.gameObject.activeSelf)
            blastEffect.gameObject.SetActive(true);

        // Leaves destroyDelay seconds for the sound and blast; the timer started in PreStartClient
        // may still end the object first.
        Destroy(gameObject, destroyDelay);
    }

    public void SetOwner(string name)
    {
        // Must run on the server before any contact, since the self-skip and kill credit both
        // compare names against owner.
        owner = name;
    }

    void CheckAddKill()
    {
        // Credits the owner found by name, with PlayerScore taking precedence over AIScore; if no
        // object with that name exists, no kill is counted.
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
