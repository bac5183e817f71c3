/*
 * Places a burning area that, on the server, damages players and AIs standing in it at a fixed
 * interval and expires any totem, duplicate or guard it touches. FixedUpdate sets isBurning for a
 * single physics step each time burnTimer reaches burnRate. OnTriggerStay runs after that step and
 * applies damage to each solid collider inside the area. CheckLoseFirePath lets the owner put the
 * path out early, which stops the particles and further burning before the delayed destroy.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FirePath : NetworkBehaviour
{
    // 火焰路径每次灼烧的伤害值
    public int burnDamage;
    // 火焰路径灼烧的间隔时间
    public float burnRate;
    // 火焰路径存在的时间
    public float lifeTime;
    // 火焰路径熄灭后延迟销毁的时间
    public float destroyDelay;

    // 火焰路径的粒子效果
    private ParticleSystem firePathEffect;
    // 放置火焰路径的对象名称，用于计算击杀数
    [SyncVar]
    private string owner;
    // 灼烧计时
    private float burnTimer;
    // 本物理帧是否灼烧
    private bool isBurning;
    // 火焰路径是否已熄灭
    private bool isExpired;

    // 火焰路径预启动
    public override void PreStartClient()
    {
        firePathEffect = GetComponent<ParticleSystem>();

        burnTimer = 0.0f;
        isBurning = false;
        isExpired = false;

        // The lifetime timer ends the path even if it is never put out.
        Destroy(gameObject, lifeTime);
    }

    // 每个物理帧计算是否到了灼烧的时间
    void FixedUpdate()
    {
        burnTimer += Time.fixedDeltaTime;
        // The timer resets to zero rather than subtracting burnRate, so any overshoot is dropped.
        // With burnRate 0.5 and a 0.02 fixed step, burning happens about every 25 steps.
        isBurning = burnTimer >= burnRate;

        if (isBurning)
            burnTimer = 0.0f;
    }

    // 灼烧站在火焰路径上的敌人，只在服务器端执行
    void OnTriggerStay(Collider other)
    {
        if (!isServer)
            return;

        if (!isBurning || isExpired)
            return;

        // Trigger colliders inside the area are skipped, so only solid bodies are burned.
        if (other.isTrigger)
            return;

        // 放置者不受影响
        if (other.name == owner)
            return;

        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        AIHealth aiHealth = other.GetComponent<AIHealth>();
        GargoyleCure gargoyleCure = other.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = other.GetComponent<AIGargoyleCure>();
        int damage = burnDamage;
        GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(false, burnDamage);
        else if (aiGargoyleEvolve != null)
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, burnDamage);

        if (playerHealth != null)
        {
            // The cure check is nested, so a cured player is spared without falling through to the
            // summon branches below.
            if (gargoyleCure == null || !gargoyleCure.CheckCure())
            {
                if (playerHealth.TakeDamage(damage))
                    CheckAddKill();
            }
        }
        else if (aiHealth != null)
        {
            if (aiGargoyleCure == null || !aiGargoyleCure.CheckCure())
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
    }

    // 设置火焰路径的放置者，只在服务器端调用
    public void SetOwner(string name)
    {
        // Because owner is a SyncVar, the name set on the server also reaches clients; it is
        // matched against collider names and against CheckLoseFirePath's argument.
        owner = name;
    }

    // 熄灭属于该对象的火焰路径，成功时返回true
    public bool CheckLoseFirePath(string name)
    {
        // Returns false for a path that is already out or that belongs to another name, so a call
        // affects only that owner's live paths.
        if (isExpired || owner != name)
            return false;

        isExpired = true;

        firePathEffect.Stop();

        // isExpired is already set, so OnTriggerStay stops burning during destroyDelay while the
        // particles die down.
        Destroy(gameObject, destroyDelay);

        return true;
    }

    // 给放置者增加击杀数
    void CheckAddKill()
    {
        // A PlayerScore is credited before an AIScore, and nothing happens if the owner object
        // can't be found.
        if (owner != string.Empty)
        {
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject != null)
            {
                PlayerScore playerScore = ownerObject.GetComponent<PlayerScore>();
                AIScore aiScore = ownerObject.GetComponent<AIScore>();
                if (playerScore != null)
                    playerScore.AddKill();
                else if (aiScore != null)
                    aiScore.AddKill();
            }
        }
    }
}
