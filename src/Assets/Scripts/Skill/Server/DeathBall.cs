/*
 * Runs a projectile whose body is a single particle. Each frame the sphere collider follows that
 * particle. On the server, a trigger hit damages players or AI unless a WarriorBlock stops it, or
 * expires totems, duplicates and guards. Kills are credited to the owner, looked up by name. The
 * server also regularly pushes the particle's position and velocity to clients so their particles
 * match. The object destroys itself after the particle lifetime plus destroyDelay.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DeathBall : NetworkBehaviour
{
    public int hitDamage;               // 桔狼傣康 单固瘤
    public float collideOffset;         // 面倒 刮 眉农 寇橇技
    public float destroyDelay;          // 家戈 硅凯 捞棋飘 皋矫
    public float syncInterval;          // 悼扁拳 局扁 矫埃

    ParticleSystem deathBallEffect;
    SphereCollider sphereCollider;
    ParticleSystem.Particle[] deathBallParticles;
    string owner;

    public override void PreStartClient()
    {
        deathBallEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();

        // 家戈 皋矫甫 扁粮 唱抛绰 技
        Destroy(gameObject, deathBallEffect.startLifetime + destroyDelay);
    }

    void Start()
    {
        // Room for one particle, so only the first particle is tracked, synced and used for
        // collision.
        deathBallParticles = new ParticleSystem.Particle[1];

        // The IsInvoking check keeps the sync from being scheduled twice.
        if (isServer && !IsInvoking("SyncDeathBall"))
        {
            InvokeRepeating("SyncDeathBall", syncInterval, syncInterval);
        }
    }

    void Update()
    {
        // GetParticles returns zero when no particle is alive, and the collider then keeps its
        // last centre.
        if (deathBallEffect.GetParticles(deathBallParticles) == 0)
            return;

        // 主瘤惑 总掺扁 困摹 悼扁拳
        sphereCollider.center = deathBallParticles[0].position;
    }

    // singleplayer, server
    void OnTriggerEnter(Collider other)
    {
        // Damage and expiry are decided on the server only.
        if (!isServer)
            return;

        // Other trigger volumes are ignored, so only solid colliders are hit.
        if (other.isTrigger)
            return;

        if (deathBallParticles.Length == 0)
            return;

        int killCount = 0;

        PlayerHealth playerHealth = other.gameObject.GetComponent<PlayerHealth>();
        AIHealth aiHealth = other.gameObject.GetComponent<AIHealth>();

        WarriorBlock warriorBlock = other.gameObject.GetComponent<WarriorBlock>();
        // The block test point sits collideOffset behind the particle along its flight, treated as
        // local to this object. Example: velocity (0,0,5) and offset 0.5 give a point 0.5 units
        // back along z.
        Vector3 blockVec = deathBallParticles[0].velocity.normalized * collideOffset;
        Vector3 blockPos = transform.TransformPoint(deathBallParticles[0].position - blockVec);

        if (playerHealth != null) // 叼饭捞绢老 版快
        {
            if (warriorBlock == null || warriorBlock.CheckBlocking(blockPos) == false)
            {
                // A kill is counted when TakeDamage returns true and the hit object's name differs
                // from the owner's.
                if (playerHealth.TakeDamage(hitDamage))
                {
                    if (other.name != owner)
                        killCount = 1;
                }
            }
        }
        else if (aiHealth != null) // NPC老 版快
        {
            if (warriorBlock == null || warriorBlock.CheckBlocking(blockPos) == false)
            {
                if (aiHealth.TakeDamage(hitDamage))
                {
                    if (other.name != owner)
                        killCount = 1;
                }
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

        if (killCount == 1)
        {
            CheckAddKill();
        }
    }

    public void SetDeathBallOwner(string name)
    {
        owner = name;
    }

    // singleplayer, server+client
    void CheckAddKill()
    {
        // The owner is found by object name, and a PlayerScore is credited before an AIScore.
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

    // server only
    void SyncDeathBall()
    {
        // Sends the server's first particle state to every client.
        if (deathBallParticles.Length > 0)
            RpcSyncDeathBall(deathBallParticles[0].position, deathBallParticles[0].velocity);
    }

    [ClientRpc]
    void RpcSyncDeathBall(Vector3 position, Vector3 velocity)
    {
        // 簿磊拳
        for (int i = 0; i < deathBallParticles.Length; i++)
        {
            deathBallParticles[i].position = position;
            deathBallParticles[i].velocity = velocity;
        }

        // Overwrites the client's live particle so its position and velocity match the server's.
        deathBallEffect.SetParticles(deathBallParticles, deathBallParticles.Length);
    }
}
