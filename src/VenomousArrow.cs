/// <summary>
/// Runs an arrow projectile whose hits are decided on the server. On the first collision it checks
/// that the hit lies in a cone around the arrow's negative right axis. It then poisons a Player or
/// AI target that is neither blocking nor curing, expires a summon, or otherwise lets the arrow
/// fall by turning on gravity on clients. Each instance destroys itself after lifeTime, and the
/// owner name from SetOwner is passed on with the venom.
/// </summary>
public class VenomousArrow : UnityEngine.Networking.NetworkBehaviour {
    public float lifeTime;
    public float hitAngle;
    /// <summary>
    /// These three venom values are forwarded unchanged to SetVenomous.
    /// </summary>
    public float venomousDuration;
    public float venomousTriggerDistance;
    public int venomousDamage;
    
    private UnityEngine.Rigidbody rigbody;
    /// <summary>
    /// This is set only through SetOwner. If SetOwner is never called, SetVenomous receives null.
    /// </summary>
    private string owner;
    /// <summary>
    /// This makes OnCollisionEnter act once. SetExpired also sets it, which disarms the arrow.
    /// </summary>
    private bool isExpired;

    public override void PreStartClient() {
        rigbody = GetComponent<UnityEngine.Rigidbody>();
        isExpired = false;
        // The mesh renderer is switched on 0.03 seconds after start and is never switched off
        // here.
        Invoke("EnableRenderer", 0.03f);
        // Every instance, server or client, schedules its own destruction after lifeTime.
        UnityEngine.Object.Destroy(gameObject, lifeTime);
    }

    private void OnCollisionEnter(UnityEngine.Collision collision) {
        if (!isServer) {
            return;
        }
        // Only the first collision counts, so a bounce after a miss does nothing.
        if (isExpired) {
            return;
        }
        isExpired = true;
        UnityEngine.Vector3 hitDirection = collision.transform.position - transform.position;
        // The hit counts only if the struck object's position lies within half of hitAngle around
        // the negative right axis. With hitAngle 60, that means within 30 degrees.
        if (UnityEngine.Vector3.Angle(-transform.right, hitDirection) < hitAngle / 2f) {
            PlayerHealth playerHealth = collision.collider.GetComponent<PlayerHealth>();
            AIHealth aiHealth = collision.collider.GetComponent<AIHealth>();
            PlayerEffect playerEffect = collision.collider.GetComponent<PlayerEffect>();
            AIEffect aiEffect = collision.collider.GetComponent<AIEffect>();
            WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
            GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
            AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
            // A WarriorBlock check against the arrow's position prevents the poison in both the
            // player and AI branches.
            if (playerHealth != null
                && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                && (gargoyleCure == null || !gargoyleCure.CheckCure())) {
                playerEffect.SetVenomous(owner, venomousDuration, venomousTriggerDistance, venomousDamage);
                RpcCollisionEnter(collision.collider.name);
            } else if (aiHealth != null
                && (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
                && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure())) {
                aiEffect.SetVenomous(owner, venomousDuration, venomousTriggerDistance, venomousDamage);
                RpcCollisionEnter(collision.collider.name);
            } else if (collision.collider.GetComponent<QuakeTotem>() != null) {
                collision.collider.GetComponent<QuakeTotem>().SetExpired();
                RpcUseGravity();
            } else if (collision.collider.GetComponent<FireTotem>() != null) {
                collision.collider.GetComponent<FireTotem>().SetExpired();
                RpcUseGravity();
            } else if (collision.collider.GetComponent<ShockTotem>() != null) {
                collision.collider.GetComponent<ShockTotem>().SetExpired();
                RpcUseGravity();
            } else if (collision.collider.GetComponent<JokerDuplication>() != null) {
                collision.collider.GetComponent<JokerDuplication>().SetExpired();
                UnityEngine.Object.Destroy(gameObject);
            } else if (collision.collider.GetComponent<PlantGuard>() != null) {
                collision.collider.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                UnityEngine.Object.Destroy(gameObject);
            } else if (collision.collider.GetComponent<WolfGuard>() != null) {
                collision.collider.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                UnityEngine.Object.Destroy(gameObject);
            } else if (collision.collider.GetComponent<BearGuard>() != null) {
                collision.collider.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                UnityEngine.Object.Destroy(gameObject);
            } else {
                RpcUseGravity();
            }
        } else {
            RpcUseGravity();
        }
    }

    [UnityEngine.Networking.ClientRpcAttribute]
    private void RpcCollisionEnter(string name) {
        UnityEngine.GameObject target = UnityEngine.GameObject.Find(name);
        if (target == null) {
            return;
        }
        PlayerHealth playerHealth = target.GetComponent<PlayerHealth>();
        AIHealth aiHealth = target.GetComponent<AIHealth>();
        if (playerHealth != null) {
            playerHealth.PlayHitSound();
        } else if (aiHealth != null) {
            aiHealth.PlayHitSound();
        }
        UnityEngine.Object.Destroy(gameObject);
    }

    [UnityEngine.Networking.ClientRpcAttribute]
    private void RpcUseGravity() {
        rigbody.useGravity = true;
    }

    public void SetOwner(string name) {
        owner = name;
    }

    /// <summary>
    /// This lets other code disarm the arrow and drop it, and any later collision is then ignored.
    /// </summary>
    public void SetExpired() {
        isExpired = true;
        RpcUseGravity();
    }

    private void EnableRenderer() {
        GetComponent<UnityEngine.MeshRenderer>().enabled = true;
    }
}
