/*
 * On the server, routes objects entering this child trigger to the parent AI's components: skill
 * triggers, coins and crows become spots on AIMotion, while monsters and, during overlap, players
 * become attack spots on AIDemonAttack.
 */
using UnityEngine;
using UnityEngine.Networking;
public class AIDemonSpot : NetworkBehaviour {

    private AIMotion aiMotion;
    private AIDemonAttack aiDemonAttack;

    void Start()
    {
        // GetComponentInParent checks this object first, then its ancestors.
        aiMotion = GetComponentInParent<AIMotion>();
        aiDemonAttack = GetComponentInParent<AIDemonAttack>();
    }
                              
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The first match wins, so an object with a SkillTrigger and the "Monster" tag is only
        // registered as a skill spot.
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
            aiDemonAttack.SetSpot(other.gameObject);
        }             

    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Skipping trigger colliders leaves only players' solid colliders, which are re-reported
        // on every physics step while they overlap.
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiDemonAttack.SetSpot(other.gameObject);
        }
    }

}
