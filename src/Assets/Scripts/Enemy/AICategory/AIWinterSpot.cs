/*
 * Acts as a server-only sensing volume on a winter AI and passes the objects it senses to
 * components on itself or its parents. On entry, objects are classified in priority order: skill
 * triggers, coins and crows go to AIMotion, and "Monster"-tagged objects become AIWinterAttack
 * spots. While a non-trigger "Player" collider stays inside, it is reported to AIWinterAttack
 * again on each physics step.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWinterSpot : NetworkBehaviour
{
    private AIMotion aiMotion;
    private AIWinterAttack aiWinterAttack;

    void Start()
    {
        // GetComponentInParent also checks this object before walking up the hierarchy.
        aiMotion = GetComponentInParent<AIMotion>();
        aiWinterAttack = GetComponentInParent<AIWinterAttack>();
    }

    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
            return;

        // Each branch returns, so an object matching several checks is reported only for the first
        // one.
        if (other.GetComponent<SkillTrigger>() != null)
        {
            aiMotion.SetSkillSpot(other.gameObject);
            return;
        }

        if (other.GetComponent<Coin>() != null)
        {
            aiMotion.SetGoldSpot(other.gameObject);
            return;
        }

        if (other.GetComponent<Crow>() != null)
        {
            aiMotion.SetPetSpot(other.gameObject);
            return;
        }

        if (other.CompareTag("Monster"))
        {
            aiWinterAttack.SetSpot(other.gameObject);
            return;
        }
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;

        // Trigger colliders are skipped, so only a player's solid collider counts as a spot.
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
        {
            aiWinterAttack.SetSpot(other.gameObject);
            return;
        }
    }
}
