/*
 * Routes objects that enter the spot trigger to the huntress AI. Skill triggers, coins and crows
 * go to AIMotion, monsters go to AIHuntressAttack.SetSpot, and players that stay inside reach
 * SetSpot on every physics step.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Hunter detect spot range
public class AIHuntressSpot : NetworkBehaviour
{
    private AIMotion aiMotion;
    private AIHuntressAttack aiHuntressAttack;

    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiHuntressAttack = GetComponentInParent<AIHuntressAttack>();
    }

    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The checks run in this order, so an object carrying a SkillTrigger, Coin or Crow is
        // never offered as a monster target. Unlike the stay handler, this one does not filter out
        // trigger colliders.
        if (other.GetComponent<SkillTrigger>() != null)
        {
            aiMotion.SetSkillSpot(other.gameObject);
        }
        else if (other.GetComponent<Coin>() != null)
        {
            aiMotion.SetGoldSpot(other.gameObject);
        }
        else if (other.GetComponent<Crow>() != null)
        {
            aiMotion.SetPetSpot(other.gameObject);
        }
        else if (other.CompareTag("Monster"))
        {
            aiHuntressAttack.SetSpot(other.gameObject);
        }
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiHuntressAttack.SetSpot(other.gameObject);
        }
    }
}
