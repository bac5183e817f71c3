/*
 * Drives a bouncing projectile that flies along its forward axis, hops up when it falls near a
 * Ground-layer collider, and reflects horizontally off other solid colliders. Hits are resolved
 * only on the server. FixedUpdate records lastVelocity each physics step, and OnCollisionEnter
 * uses it to reflect. A player or AI hit deals damage, credits a kill to the owner looked up by
 * name, and sends RpcCollisionEnter so each client plays the hit sound and destroys the ball.
 * Totems, duplicates and guards are expired instead, and the server destroys the ball at once. The
 * name given to SetBounceBallOwner is used both to skip the thrower and to find who gets the kill.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BounceBall : NetworkBehaviour
{
    // 弹跳球的伤害值
    public int hitDamage;
    // 弹跳球射出的速度
    public float bounceForce;
    // 弹跳球落地后向上弹起的速度
    public float bounceSpeed;
    // 检测地面的距离，约为弹跳球的半径
    public float groundCheckDistance;
    // 弹跳球存在的时间
    public float lifeTime;

    // 弹跳球的刚体组件
    private Rigidbody rigbody;
    // 发射弹跳球的对象名称，用于计算击杀数
    private string owner;
    // 上一物理帧的速度，用于反弹
    private Vector3 lastVelocity;
    // 弹跳球是否失效
    private bool isExpired;

    // 弹跳球预启动
    public override void PreStartClient()
    {
        rigbody = GetComponent<Rigidbody>();
        // Seeding lastVelocity with the launch velocity means a wall hit before the first
        // FixedUpdate still reflects a real velocity.
        rigbody.velocity = bounceForce * transform.forward;
        lastVelocity = rigbody.velocity;
        isExpired = false;

        // The lifetime timer removes the ball even if it never hits anything, and it is also the
        // fallback when RpcCollisionEnter can't find its target.
        Destroy(gameObject, lifeTime);
    }

    // 弹跳球落到地面时向上弹起，并记录每个物理帧的速度，只在服务器端执行
    void FixedUpdate()
    {
        if (!isServer)
            return;

        Vector3 velocity = rigbody.velocity;
        RaycastHit hitInfo;

        // Only a falling or level ball is tested, so once velocity.y is set to bounceSpeed the
        // ball isn't pushed again while it is still rising within groundCheckDistance of the
        // ground.
        if (velocity.y <= 0.0f && Physics.Raycast(new Ray(transform.position, Vector3.down), out hitInfo, groundCheckDistance, LayerMask.GetMask("Ground")))
        {
            velocity.y = bounceSpeed;
            rigbody.velocity = velocity;
        }

        // This is stored after the bounce adjustment, so OnCollisionEnter reflects the velocity
        // the ball had before the contact changed it.
        lastVelocity = velocity;
    }

    // 弹跳球碰撞判定，只在服务器端执行
    void OnCollisionEnter(Collision collision)
    {
        if (!isServer)
            return;

        // Once a hit has been counted, later contacts are ignored until the clients destroy the
        // ball, so one ball can't damage twice.
        if (isExpired)
            return;

        // 自身不做判定
        if (collision.collider.name == owner)
            return;

        PlayerHealth playerHealth = collision.collider.GetComponent<PlayerHealth>();
        AIHealth aiHealth = collision.collider.GetComponent<AIHealth>();
        WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
        GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
        AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
        int damage = hitDamage;
        GargoyleEvolve gargoyleEvolve = collision.collider.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = collision.collider.GetComponent<AIGargoyleEvolve>();

        // An evolve component may replace the base damage with the value it returns; the player
        // version is checked before the AI version.
        if (gargoyleEvolve != null)
            damage = gargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
        else if (aiGargoyleEvolve != null)
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);

        // A blocking warrior or a successful cure check skips this branch, and the ones below
        // usually don't match either, so a collider off the Ground layer gets the wall reflection
        // instead.
        if (playerHealth != null
            && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
            && (gargoyleCure == null || !gargoyleCure.CheckCure()))
        {
            isExpired = true;

            // TakeDamage returning true is treated as a kill and credited to the owner.
            if (playerHealth.TakeDamage(damage))
                CheckAddKill();

            // The server doesn't destroy the ball on this path; each client destroys it in
            // RpcCollisionEnter after playing the hit sound.
            RpcCollisionEnter(collision.collider.name);
        }
        else if (aiHealth != null
            && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
            && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
        {
            isExpired = true;

            if (aiHealth.TakeDamage(damage))
                CheckAddKill();

            RpcCollisionEnter(collision.collider.name);
        }
        else if (collision.collider.GetComponent<QuakeTotem>() != null)
        {
            // Summons and totems are expired rather than damaged, and the ball is removed on the
            // server right away.
            isExpired = true;
            collision.collider.GetComponent<QuakeTotem>().SetExpired();
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<FireTotem>() != null)
        {
            isExpired = true;
            collision.collider.GetComponent<FireTotem>().SetExpired();
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<ShockTotem>() != null)
        {
            isExpired = true;
            collision.collider.GetComponent<ShockTotem>().SetExpired();
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<JokerDuplication>() != null)
        {
            isExpired = true;
            collision.collider.GetComponent<JokerDuplication>().SetExpired();
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<PlantGuard>() != null)
        {
            isExpired = true;
            collision.collider.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<WolfGuard>() != null)
        {
            isExpired = true;
            collision.collider.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
            Destroy(gameObject);
        }
        else if (collision.collider.GetComponent<BearGuard>() != null)
        {
            isExpired = true;
            collision.collider.GetComponent<BearGuard>().SetExpired((int)BearGuard.WeaponType.JOKER);
            Destroy(gameObject);
        }
        else if (((1 << collision.collider.gameObject.layer) & LayerMask.GetMask("Ground")) == 0)
        {
            // 撞到墙壁等障碍物时水平反弹，地面的反弹在FixedUpdate中处理
            Vector3 normal = collision.contacts[0].normal;
            normal.y = 0.0f;
            normal = normal.normalized;

            // Reflects lastVelocity across the horizontal normal. For example, lastVelocity
            // (4,0,0) and normal (-1,0,0) give a dot of -4 and a result of (-4,0,0). A normal
            // pointing straight up or down becomes zero once y is cleared, so the ball keeps
            // lastVelocity.
            rigbody.velocity = lastVelocity - 2.0f * Vector3.Dot(lastVelocity, normal) * normal;
        }
    }

    // 设置弹跳球的发射者，只在服务器端调用
    public void SetBounceBallOwner(string name)
    {
        // The name is kept only on the server copy and is compared with collider names and passed
        // to GameObject.Find, so it has to match the owner object's name.
        owner = name;
    }

    // 给发射者增加击杀数
    void CheckAddKill()
    {
        // A PlayerScore is credited in preference to an AIScore; if no object has the owner's
        // name, no kill is counted.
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

    // 客户端播放命中音效并销毁弹跳球
    [ClientRpc]
    void RpcCollisionEnter(string name)
    {
        // The target is found by name on each client; if it's missing, the method returns before
        // Destroy and the lifetime timer removes the ball.
        GameObject targetObject = GameObject.Find(name);
        if (targetObject == null)
            return;

        PlayerHealth playerHealth = targetObject.GetComponent<PlayerHealth>();
        AIHealth aiHealth = targetObject.GetComponent<AIHealth>();
        if (playerHealth != null)
            playerHealth.PlayHitSound();
        else if (aiHealth != null)
            aiHealth.PlayHitSound();

        Destroy(gameObject);
    }
}
