/*
 * Sorts what enters the AI's sensing trigger on the server. Skill triggers, coins and crows are
 * reported to AIMotion once on entry, and monsters go to AIAssassinAttack as spots. Non-trigger
 * Player colliders are reported again on every physics step while they stay inside.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAssassinSpot : NetworkBehaviour
{    
    private AIMotion aiMotion;
    private AIAssassinAttack aiAssassinAttack;

    void Start()
    {                
        aiMotion = GetComponentInParent<AIMotion>();
        aiAssassinAttack = GetComponentInParent<AIAssassinAttack>();
    }
                       
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Checks run in this order and the first match wins, so an object that has several of
        // these components counts only as the earliest match.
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

        // Entry does not filter trigger colliders, so a monster's trigger volume also counts.
        if (other.CompareTag("Monster"))
        {
            aiAssassinAttack.SetSpot(other.gameObject);
            return;
        }
    }  

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Players inside are reported every physics step, so their position stays current; trigger
        // colliders are ignored.
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiAssassinAttack.SetSpot(other.gameObject);
        }
    }
}
