using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-only sensor on a child object. It reports what enters or stays in its volume to the
/// parent's AIMotion and AICultistAttack.
/// </summary>
public class AICultistSpot : NetworkBehaviour
{
    private AIMotion aiMotion; //ai motion component
    private AICultistAttack aiCultistAttack; //ai cultist attack component

    void Start()
    {
        //get ai motion component
        aiMotion = GetComponentInParent<AIMotion>();

        //get ai cultist attack component
        aiCultistAttack = GetComponentInParent<AICultistAttack>();
    }

    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        //if server is not active
        if (!NetworkServer.active)
        {
            return; //do nothing
        }

        //if skill trigger
        if (other.GetComponent<SkillTrigger>() != null)
        {
            // The branches are exclusive, so a collider carrying several of these components is
            // reported only for the first match in this order.
            aiMotion.SetSkillSpot(other.gameObject); //set skill spot in ai motion
        }
        //if coin
        else if (other.GetComponent<Coin>() != null)
        {
            aiMotion.SetGoldSpot(other.gameObject); //set gold spot in ai motion
        }
        //if pet
        else if (other.GetComponent<Crow>() != null)
        {
            aiMotion.SetPetSpot(other.gameObject); //set pet spot in ai motion
        }
        //if monster
        else if (other.CompareTag("Monster"))
        {
            aiCultistAttack.SetSpot(other.gameObject); //set spot in ai cultist attack
        }
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        //if server is not active
        if (!NetworkServer.active)
        {
            return; //do nothing
        }

        //if other object is trigger
        if (other.isTrigger)
        {
            // Players are refreshed every frame they stay, not only on entry. Trigger colliders
            // are skipped so only a solid collider counts.
            return; //do not run this script
        }

        //if player
        if (other.CompareTag("Player"))
        {
            aiCultistAttack.SetSpot(other.gameObject); //set spot in ai cultist attack
        }
    }
}
