/*
 * Drives a thrown bomb ball across the network. Every instance gives the ball its launch velocity,
 * while the server decides when it explodes: either after the travel time set in SetOwner, or
 * earlier on hitting an unprotected player. The explosion damages players and bots in range,
 * credits kills to the owner found by name, and expires projectiles, totems and summons caught in
 * it. Knockback and the visible blast are sent to clients as RPCs, and the blast RPC also destroys
 * the ball.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BallBombing : NetworkBehaviour
{
    // 爆炸的粒子效果
    public ParticleSystem explosionEffect;
    // 轰炸球飞行的速度
    public float bombingForce;
    // 爆炸的推力
    public float explosionForce;
    // 爆炸的半径
    public float explosionRadius;
    // 爆炸后延迟销毁的时间
    public float destroyDelay;
    // 爆炸的伤害值
    public int explosionDamage;

    // 轰炸球的音效组件
    AudioSource audioSource;
    // 发射轰炸球的对象名称，用于计算击杀数
    string owner;
    // 轰炸球是否已爆炸
    bool isExpired;

    // 轰炸球预启动，朝目标方向飞行
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        isExpired = false;
        // Velocity is set on each instance, so every client simulates the same straight flight.
        GetComponent<Rigidbody>().velocity = bombingForce * transform.forward;
    }

    // 碰到玩家时提前爆炸，只在服务器端执行
    void OnCollisionEnter(Collision collision)
    {
        if (!isServer) return;
        // isExpired stops a second collision from exploding the ball again after OnBombed has run.
        if (isExpired) return;

        WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
        GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
        // A player that WarriorBlock reports as blocking from the ball's position, or whose
        // gargoyle cure component reports CheckCure, does not set the ball off early; it keeps
        // flying until its timer runs out.
        if (collision.collider.CompareTag("Player") && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position)) &&
            (gargoyleCure == null || !gargoyleCure.CheckCure()) && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
        {
            // The explosion scheduled by SetOwner is cancelled so it does not fire a second time.
            if (IsInvoking("OnBombed"))
                CancelInvoke("OnBombed");
            OnBombed();
        }
    }

    // 轰炸球爆炸，对范围内的对象造成伤害，只在服务器端执行
    void OnBombed()
    {
        if (!isServer) return;
        isExpired = true;
        Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius);
        foreach (Collider nearby in colliders)
        {
            PlayerHealth playerHealth = nearby.GetComponent<PlayerHealth>();
            AIHealth aiHealth = nearby.GetComponent<AIHealth>();
            WarriorBlock warriorBlock = nearby.GetComponent<WarriorBlock>();
            // The else-if chain treats each collider as one kind only, checking health components
            // before the projectile and summon types.
            if (playerHealth != null)
            {
                // Knockback is sent before the block check, so a blocking warrior is still pushed
                // even though it takes no damage.
                RpcAddExplosionForce(nearby.name, transform.position);
                if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                {
                    // The owner takes half damage by integer division, so 15 becomes 7, and never
                    // earns a kill for hitting itself; a kill is counted only when TakeDamage
                    // returns true.
                    if (playerHealth.TakeDamage(nearby.name != owner ? explosionDamage : explosionDamage / 2) && nearby.name != owner)
                        CheckAddKill();
                }
            }
            else if (aiHealth != null)
            {
                RpcAddExplosionForce(nearby.name, transform.position);
                if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                {
                    if (aiHealth.TakeDamage(nearby.name != owner ? explosionDamage : explosionDamage / 2) && nearby.name != owner)
                        CheckAddKill();
                }
            }
            else if (nearby.GetComponent<Arrow>() != null)
            {
                nearby.GetComponent<Arrow>().SetExpired();
            }
            else if (nearby.GetComponent<VenomousArrow>() != null)
            {
                nearby.GetComponent<VenomousArrow>().SetExpired();
            }
            else if (nearby.GetComponent<Dart>() != null)
            {
                nearby.GetComponent<Dart>().SetExpired();
            }
            else if (nearby.GetComponent<Sling>() != null)
            {
                nearby.GetComponent<Sling>().SetExpired();
            }
            else if (nearby.GetComponent<QuakeTotem>() != null)
            {
                nearby.GetComponent<QuakeTotem>().SetExpired();
            }
            else if (nearby.GetComponent<FireTotem>() != null)
            {
                nearby.GetComponent<FireTotem>().SetExpired();
            }
            else if (nearby.GetComponent<ShockTotem>() != null)
            {
                nearby.GetComponent<ShockTotem>().SetExpired();
            }
            else if (nearby.GetComponent<Bomb>() != null)
            {
                nearby.GetComponent<Bomb>().SetExpired();
            }
            else if (nearby.GetComponent<JokerDuplication>() != null)
            {
                nearby.GetComponent<JokerDuplication>().SetExpired();
            }
            else if (nearby.GetComponent<PlantGuard>() != null)
            {
                nearby.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (nearby.GetComponent<WolfGuard>() != null)
            {
                nearby.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            }
            else if (nearby.GetComponent<BearGuard>() != null)
            {
                nearby.GetComponent<BearGuard>().SetExpired(2);
            }
            else if (nearby.GetComponent<IceSpike>() != null)
            {
                nearby.GetComponent<IceSpike>().SetExpired();
            }
        }
        // The blast RPC is sent once, after every collider in range has been handled.
        RpcOnBombed(transform.position);
    }

    // 客户端给被炸到的对象施加爆炸推力
    [ClientRpc]
    void RpcAddExplosionForce(string name, Vector3 point)
    {
        // The object is looked up by name, so the first object in the scene with that name
        // receives the force.
        GameObject target = GameObject.Find(name);
        if (target == null)
            return;

        Rigidbody rigidbody = target.GetComponent<Rigidbody>();
        // Objects with a NavMeshAgent get half the explosion force.
        if (rigidbody != null)
            rigidbody.AddExplosionForce(target.GetComponent<NavMeshAgent>() == null ? explosionForce : explosionForce / 2f, point, explosionRadius);
    }

    // 客户端播放爆炸效果并销毁轰炸球
    [ClientRpc]
    void RpcOnBombed(Vector3 point)
    {
        audioSource.Play();
        // Hiding the mesh, disabling the collider and freezing the body leave the ball inert while
        // the sound and effect play, until destroyDelay has passed.
        GetComponent<MeshRenderer>().enabled = false;
        GetComponent<SphereCollider>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;
        explosionEffect.transform.position = new Vector3(point.x, 0.7f, point.z);
        if (!explosionEffect.gameObject.activeSelf)
            explosionEffect.gameObject.SetActive(true);
        Destroy(gameObject, destroyDelay);
    }

    // 设置轰炸球的发射者，飞完到目标的距离后爆炸，只在服务器端调用
    public void SetOwner(string name, Vector3 direction)
    {
        owner = name;
        // The delay is distance divided by speed, so a 10-unit throw at bombingForce 5 explodes
        // after 2 seconds, roughly where it was aimed.
        Invoke("OnBombed", direction.magnitude / bombingForce);
    }

    // 给发射者增加击杀数
    void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject != null)
            {
                // A PlayerScore is preferred, and an AIScore is used only when the owner has no
                // PlayerScore.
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
