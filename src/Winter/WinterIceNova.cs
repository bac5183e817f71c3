/*
 * Performs the Winter ice nova, an area effect around the caster. SetIceNova starts the animation
 * when the controller's shared skill timer is exactly 0. IceNova then clears the nova and attack
 * triggers and plays the particle effect and sound on every instance. On the owning client it also
 * asks the server to resolve the blast. The server handles every collider within iceNovaRadius
 * other than the caster's own: health targets are damaged and frozen, while projectiles, totems,
 * summons and other players' ice spikes are expired.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WinterIceNova : NetworkBehaviour
{
    public AudioClip winterIceNovaSound;
    public ParticleSystem iceNovaEffect;
    public float iceNovaRadius;
    public float frozenDuration;
    public float frozenBasicMoveRate;
    public int iceNovaDamage;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    public void SetIceNova(float iceNovaTm)
    {
        if (iceNovaTm == 0)
        {
            Animating();
        }
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsIceNovaing");
    }

    void IceNova()
    {
        networkAnimator.animator.ResetTrigger("IsIceNovaing");
        // Resetting IsAttacking as well drops a basic attack trigger set before the nova went off.
        networkAnimator.animator.ResetTrigger("IsAttacking");
        
        // Play is skipped while the effect is still running, so an overlapping cast does not
        // restart it.
        if (iceNovaEffect.isStopped)
        {
            iceNovaEffect.Play();    
        }
        audioSource.clip = winterIceNovaSound;
        audioSource.Play();

        // Only the owner issues the Command, so the blast is resolved once on the server.
        if (!isLocalPlayer)
        {
            return;
        }

        CmdIceNova();
    }

    [Command]
    void CmdIceNova()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, iceNovaRadius);
        // Each collider is matched against the branches below in order, and only the first that
        // applies runs.
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].gameObject != gameObject)
            {
                Collider hitCollider = hitColliders[i];
                GameObject targetGo = hitCollider.gameObject;
                if (targetGo == null)
                {
                    continue;
                }

                PlayerHealth targetHealth = targetGo.GetComponent<PlayerHealth>();
                AIHealth targetAIHealth = targetGo.GetComponent<AIHealth>();

                // Damage starts at iceNovaDamage and the evolve component may replace it. False is
                // passed here, where the basic attack passes true.
                int finalDamage = iceNovaDamage;
                GargoyleEvolve targetGargoyleEvolve = targetGo.GetComponent<GargoyleEvolve>();
                AIGargoyleEvolve targetAIGargoyleEvolve = targetGo.GetComponent<AIGargoyleEvolve>();
                if (targetGargoyleEvolve != null)
                {
                    finalDamage = targetGargoyleEvolve.CheckGetEvolveDamage(false, iceNovaDamage);
                }
                else if (targetAIGargoyleEvolve != null)
                {
                    finalDamage = targetAIGargoyleEvolve.CheckGetEvolveDamage(false, iceNovaDamage);
                }

                if (targetHealth != null)
                {
                    // A WarriorBlock that reports blocking against the caster's position cancels
                    // both damage and freeze.
                    WarriorBlock targetWarBlock = targetGo.GetComponent<WarriorBlock>();
                    if (targetWarBlock == null || !targetWarBlock.CheckBlocking(transform.position))
                    {
                        // A killing hit credits the caster. A target that survives is frozen for
                        // frozenDuration at frozenBasicMoveRate, so the freeze only lands on
                        // targets that live.
                        if (targetHealth.TakeDamage(finalDamage))
                        {
                            GetComponent<PlayerScore>().AddKill();
                        }
                        else
                        {
                            targetGo.GetComponent<PlayerEffect>().SetFrozen(frozenDuration, frozenBasicMoveRate);
                        }
                    }
                }
                else if (targetAIHealth != null)
                {
                    WarriorBlock targetWarBlock = targetGo.GetComponent<WarriorBlock>();
                    if (targetWarBlock == null || !targetWarBlock.CheckBlocking(transform.position))
                    {
                        if (targetAIHealth.TakeDamage(finalDamage))
                        {
                            GetComponent<PlayerScore>().AddKill();
                        }
                        else
                        {
                            // AI targets are frozen through AIEffect instead of PlayerEffect.
                            targetGo.GetComponent<AIEffect>().SetFrozen(frozenDuration, frozenBasicMoveRate);
                        }
                    }
                }
                else if (targetGo.GetComponent<Arrow>() != null)
                {
                    targetGo.GetComponent<Arrow>().SetExpired();
                }
                else if (targetGo.GetComponent<VenomousArrow>() != null)
                {
                    targetGo.GetComponent<VenomousArrow>().SetExpired();
                }
                else if (targetGo.GetComponent<Dart>() != null)
                {
                    targetGo.GetComponent<Dart>().SetExpired();
                }
                else if (targetGo.GetComponent<Sling>() != null)
                {
                    targetGo.GetComponent<Sling>().SetExpired();
                }
                else if (targetGo.GetComponent<QuakeTotem>() != null)
                {
                    targetGo.GetComponent<QuakeTotem>().SetExpired();
                }
                else if (targetGo.GetComponent<FireTotem>() != null)
                {
                    targetGo.GetComponent<FireTotem>().SetExpired();
                }
                else if (targetGo.GetComponent<ShockTotem>() != null)
                {
                    targetGo.GetComponent<ShockTotem>().SetExpired();
                }
                else if (targetGo.GetComponent<Bomb>() != null)
                {
                    targetGo.GetComponent<Bomb>().SetExpired();
                }
                else if (targetGo.GetComponent<JokerDuplication>() != null)
                {
                    targetGo.GetComponent<JokerDuplication>().SetExpired();
                }
                else if (targetGo.GetComponent<PlantGuard>() != null)
                {
                    targetGo.GetComponent<PlantGuard>().SetExpired((int)PlayerType.WINTER);
                }
                else if (targetGo.GetComponent<WolfGuard>() != null)
                {
                    targetGo.GetComponent<WolfGuard>().SetExpired((int)PlayerType.WINTER);
                }
                else if (targetGo.GetComponent<BearGuard>() != null)
                {
                    targetGo.GetComponent<BearGuard>().SetExpired((int)PlayerType.WINTER);
                }
                else if (targetGo.GetComponent<IceSpike>() != null &&
                    targetGo.GetComponent<IceSpike>().GetOwner() != transform.name)
                {
                    targetGo.GetComponent<IceSpike>().SetExpired();
                }
            }
        }
    }
}
