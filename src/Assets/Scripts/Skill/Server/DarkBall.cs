/*
 * Drives a networked dark ball projectile whose hit box follows its single particle. Update moves
 * the sphere collider to that particle each frame, and only the server resolves trigger hits in
 * OnTriggerEnter. A hit is either countered, which hands owner to the counterer and has RpcCounter
 * turn the ball around at the hit point on every client, or it damages or expires the target,
 * after which RpcTriggerEnter plays the sound and schedules destruction. isExpired and owner are
 * SyncVars written on the server. isExpired blocks further hits unless the last hit was a counter,
 * and kills go to whoever owner names at that moment.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DarkBall : NetworkBehaviour
{
    // 暗黑球的伤害值
    public int hitDamage;
    // 碰撞偏移位置
    public float collideOffset;
    // 命中后延迟销毁的时间
    public float destroyDelay;

    // 暗黑球的音效组件
    private AudioSource audioSource;
    // 暗黑球的粒子效果
    private ParticleSystem darkBallEffect;
    // 跟随粒子的碰撞体
    private SphereCollider sphereCollider;
    // 暗黑球的粒子
    private ParticleSystem.Particle[] darkBallParticles;
    // 发射暗黑球的对象名称，用于计算击杀数和派遣
    [SyncVar]
    private string owner;
    // 暗黑球是否失效
    [SyncVar]
    private bool isExpired;
    // 暗黑球是否已被反击
    private bool isCountered;

    // 暗黑球预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        darkBallEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();

        isCountered = false;

        // Expiry is timed only on the server, where hits are judged. Every instance, client or
        // server, removes itself destroyDelay seconds after the particle lifetime so the hit sound
        // and fade can finish.
        if (isServer)
            Invoke("DarkBallLifeOut", darkBallEffect.startLifetime);

        Destroy(gameObject, darkBallEffect.startLifetime + destroyDelay);
    }

    // 初始化粒子数组
    void Start()
    {
        // One slot is enough because only the first particle's position is read, both in Update
        // and in OnTriggerEnter.
        darkBallParticles = new ParticleSystem.Particle[1];
    }

    // 让碰撞体跟随粒子的位置
    void Update()
    {
        // GetParticles fills the array and returns how many particles were copied. With no live
        // particle, the collider keeps its last center.
        if (darkBallEffect.GetParticles(darkBallParticles) == 0)
            return;

        sphereCollider.center = darkBallParticles[0].position;
    }

    // 暗黑球碰撞判定，只在服务器端执行
    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
            return;

        if (other.isTrigger)
            return;

        if (darkBallParticles.Length == 0)
            return;

        // isCountered stays true after a counter, so a reversed ball can still hit once more even
        // though the counter hit set isExpired.
        if (isExpired && !isCountered)
            return;

        // 自身不做判定
        if (other.name == owner)
            return;

        // 其他投射物不做判定
        if (other.name == "Arrow(Clone)" || other.name == "VenomousArrow(Clone)" || other.name == "Dart(Clone)" || other.name == "Sling(Clone)" || other.name == "WoodArrow(Clone)" || other.name == "IceSpike(Clone)")
            return;

        // Marking the ball expired and clearing isCountered first makes this collision its last,
        // unless the counter branch below sets isCountered again.
        isExpired = true;
        isCountered = false;

        // hitPos is the particle's world position pulled back along forward by collideOffset. For
        // example, with forward (0,0,1), collideOffset 0.5 and the particle at world (0,1,10),
        // hitPos is (0,1,9.5). The counter and block checks both use this point.
        Vector3 offset = transform.forward * collideOffset;
        Vector3 hitPoint = transform.TransformPoint(darkBallParticles[0].position);
        Vector3 hitPos = hitPoint - offset;

        WarriorCounter warriorCounter = other.GetComponent<WarriorCounter>();
        AIWarriorCounter aiWarriorCounter = other.GetComponent<AIWarriorCounter>();

        if ((warriorCounter != null && warriorCounter.CheckCounter(hitPos)) || (aiWarriorCounter != null && aiWarriorCounter.CheckCounter(hitPos)))
        {
            isCountered = true;

            // Taking over owner makes the counterer immune to the returned ball through the owner
            // check above, and sends any kill credit to them.
            owner = other.name;

            RpcCounter(hitPos, other.name);
        }
        else
        {
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            AIHealth aiHealth = other.GetComponent<AIHealth>();
            WarriorBlock block = other.GetComponent<WarriorBlock>();
            GargoyleCure gargoyleCure = other.GetComponent<GargoyleCure>();
            AIGargoyleCure aiGargoyleCure = other.GetComponent<AIGargoyleCure>();

            // Gargoyle evolve components may replace the base damage. False is passed here,
            // whereas Dart and Sling pass true.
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
                // Damage is skipped when the target blocks at hitPos or its gargoyle cure is
                // active. The ball is still consumed and RpcTriggerEnter still runs.
                if ((block == null || !block.CheckBlocking(hitPos)) && (gargoyleCure == null || !gargoyleCure.CheckCure()))
                {
                    // A true result from TakeDamage is treated as a kill and credited to the
                    // current owner.
                    if (playerHealth.TakeDamage(damage))
                        CheckAddKill();
                }
            }
            else if (aiHealth != null)
            {
                if ((block == null || !block.CheckBlocking(hitPos)) && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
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
                other.GetComponent<BearGuard>().SetExpired(2);
            }

            // Runs for every non-counter hit, including scenery, so hitting a wall also ends the
            // ball.
            RpcTriggerEnter();
        }
    }

    // 客户端把被反击的暗黑球从反击点反向射出
    [ClientRpc]
    void RpcCounter(Vector3 point, string name)
    {
        // 关闭后有特效以及需要重新设置偏移
        if (darkBallEffect.isPlaying)
        {
            darkBallEffect.Clear();
            gameObject.SetActive(false);
        }

        transform.position = point;
        // LookRotation of the negated forward turns the ball 180 degrees so it flies back the way
        // it came.
        transform.rotation = Quaternion.LookRotation(-transform.forward);

        // 重置碰撞偏移
        sphereCollider.center = Vector3.zero;

        gameObject.SetActive(true);
    }

    // 客户端播放命中音效并销毁暗黑球
    [ClientRpc]
    void RpcTriggerEnter()
    {
        audioSource.Play();

        // Clear(false) removes particles from this system only, not its children, and the delayed
        // Destroy leaves time for the hit sound.
        darkBallEffect.Clear(false);

        Destroy(gameObject, destroyDelay);
    }

    // 设置暗黑球的发射者，只在服务器端调用
    public void SetOwner(string name)
    {
        owner = name;
    }

    // 返回暗黑球的发射者名称
    public string GetOwner()
    {
        return owner;
    }

    // 检查暗黑球是否失效
    public bool CheckExpired()
    {
        return isExpired;
    }

    // 暗黑球存在时间结束后失效
    void DarkBallLifeOut()
    {
        isExpired = true;
    }

    // 给发射者增加击杀数
    void CheckAddKill()
    {
        // No credit is given when owner is empty or when no object with that name exists, because
        // the owner is found by object name.
        if (owner != string.Empty)
        {
            GameObject go = GameObject.Find(owner);
            if (go == null)
                return;

            PlayerScore playerScore = go.GetComponent<PlayerScore>();
            AIScore aiScore = go.GetComponent<AIScore>();

            // PlayerScore is checked before AIScore, so an object with both only gets a player
            // kill.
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
