using UnityEngine;
using UnityEngine.Networking;

public class AIWizardSpot : NetworkBehaviour
{
    AIMotion aiMotion;
    AIWizardAttack aiWizardAttack;

    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiWizardAttack = GetComponentInParent<AIWizardAttack>();
    }

    // by AI's detector, for AI awaring the important priority object as its target, SkillTrigger, Coin, Crow
    // provide important info to AIWizardAttack.cs
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
            return;

        // There are tag plus component GetComponent comparison, due to the name of triggers are the same
        if (other.GetComponent<SkillTrigger>() != null)
            aiMotion.SetSkillSpot(other.gameObject);
        else if (other.GetComponent<Coin>() != null)
            aiMotion.SetGoldSpot(other.gameObject);
        else if (other.GetComponent<Crow>() != null)
            aiMotion.SetPetSpot(other.gameObject);

        // For AI's default goal: fight!
        // the only one enemy is taken, or multiple ones... currently is one at a time to prevent from atmosphere explode
        else if (other.CompareTag("Monster"))
            aiWizardAttack.SetSpot(other.gameObject);
    }

    // by AI's body's firm collision trigger
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        // Players are taken only through their solid body while it stays inside. Monsters are
        // taken through any collider that enters.
        if (!NetworkServer.active)
            return;
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiWizardAttack.SetSpot(other.gameObject);
    }
}
