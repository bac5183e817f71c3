/*
 * Deals area damage for a meteor particle effect. On spawn it schedules its own destruction. On
 * the server, the first particle collision hits everything within damageRadius of
 * meteorHitTransform. Players and AI take damage, and kills are credited to the owner set through
 * SetOwner; projectiles and summons in range are expired. An RPC then plays the impact sound on
 * clients and schedules a second destruction. isExpired limits each meteor to one blast.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Meteor : NetworkBehaviour
{    
	/// <summary>
	/// Centre of the blast sphere, separate from the object's own position.
	/// </summary>
	public Transform meteorHitTransform;
    public int hitDamage;
    public float damageRadius;
    public float destroyDelay;

    private AudioSource audioSource;
    private ParticleSystem meteorEffect;

    /// <summary>
    /// Name of the caster; it must be set through SetOwner before impact for kill credit to reach
    /// anyone.
    /// </summary>
    private string owner;
    private bool isExpired;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        meteorEffect = GetComponent<ParticleSystem>();
        isExpired = false;
        // For example, with startDelay 1, startLifetime 2 and destroyDelay 0.5, the meteor is
        // removed after 3.5 seconds even if it never collides.
        Destroy(gameObject, meteorEffect.startDelay + meteorEffect.startLifetime + destroyDelay);
    }

    void OnParticleCollision(GameObject other)
    {
        if (!isServer) //server only
        {
            return;
        }

        // Particle collisions can report many times, so the flag keeps the blast to the first one.
        if (isExpired)
        {
            return;
        }

        isExpired = true;
        Collider[] colliders = Physics.OverlapSphere(meteorHitTransform.position, damageRadius);

        for (int i = 0; i < colliders.Length; i++)
        {
            // Each collider goes down exactly one branch, and health components are checked before
            // projectiles and summons.
            PlayerHealth playerHealth = colliders[i].GetComponent<PlayerHealth>();
            AIHealth aiHealth = colliders[i].GetComponent<AIHealth>();

            if (playerHealth != null) //player
            {
                if (playerHealth.TakeDamage(hitDamage))
                {
                    // A kill is credited only when the victim is not the owner, so killing oneself
                    // gives no credit.
                    if (colliders[i].name != owner)
                    {
                        CheckAddKill();
                    }
                }
            }
            else if (aiHealth != null) //ai (bot, monster)
            {
                if (aiHealth.TakeDamage(hitDamage))
                {
                    if (colliders[i].name != owner)
                    {
                        CheckAddKill();
                    }
                }
            }
            else if (colliders[i].GetComponent<Arrow>() != null)
            {
                colliders[i].GetComponent<Arrow>().SetExpired();
            }
            else if (colliders[i].GetComponent<VenomousArrow>() != null)
            {
                colliders[i].GetComponent<VenomousArrow>().SetExpired();
            }
            else if (colliders[i].GetComponent<Dart>() != null)
            {
                colliders[i].GetComponent<Dart>().SetExpired();
            }
            else if (colliders[i].GetComponent<Sling>() != null)
            {
                colliders[i].GetComponent<Sling>().SetExpired();
            }
            else if (colliders[i].GetComponent<QuakeTotem>() != null)
            {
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
            else if (colliders[i].GetComponent<Bomb>() != null)
            {
                colliders[i].GetComponent<Bomb>().SetExpired();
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
            else if (colliders[i].GetComponent<IceSpike>() != null)
            {
                colliders[i].GetComponent<IceSpike>().SetExpired();
            }
        }

        // Runs after all damage is applied, so clients play the sound only once the blast has
        // resolved.
        RpcParticleCollision();
    }

    [ClientRpc]
    void RpcParticleCollision()
    {
        audioSource.Play();
        // Whichever of this and the spawn-time Destroy comes due first removes the object.
        Destroy(gameObject, destroyDelay);
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    /// <summary>
    /// Finds the owner by object name and credits whichever score component it has. If the owner
    /// object no longer exists, no kill is credited.
    /// </summary>
    void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            GameObject player = GameObject.Find(owner);
            if (player != null)
            {
                PlayerScore playerScore = player.GetComponent<PlayerScore>();
                AIScore aiScore = player.GetComponent<AIScore>();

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
}
