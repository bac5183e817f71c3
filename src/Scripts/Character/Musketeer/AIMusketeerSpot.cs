/*
 * Routes objects detected by this trigger to the AI components on its parent. On entry, skill
 * triggers, coins and crows become motion spots for AIMotion, and monsters become the attack spot.
 * While overlapping, any non-trigger collider tagged Player is set as the attack spot. Both
 * components are looked up once in Start.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMusketeerSpot : NetworkBehaviour
{
    private AIMotion aiMotion;
    private AIMusketeerAttack aiMusketeerAttack;

    private void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiMusketeerAttack = GetComponentInParent<AIMusketeerAttack>();
    }

    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The checks are exclusive and ordered, so an object carrying several of these components
        // is reported only for the first match.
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
            aiMusketeerAttack.SetSpot(other.gameObject);
        }
    }

    [ServerCallback]
    private void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Only solid colliders count here, so a trigger collider tagged Player is ignored. For a
        // solid one, the attack spot is set again on every physics step while it stays inside.
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiMusketeerAttack.SetSpot(other.gameObject);
        }
    }
}
