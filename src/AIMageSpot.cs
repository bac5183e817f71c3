/*
 * Server-side trigger sensor that sorts colliders entering it by type. Skill, gold and pet spots
 * go to AIMotion, and Monster-tagged objects become AIMageAttack's attack spot. Players that stay
 * inside are reported again as attack spots on every physics step.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

// AIMageSpot
public class AIMageSpot : NetworkBehaviour {
    // Child object
    private AIMotion aiMotion;
    private AIMageAttack aiMageAttack;

    // Use this for initialization
    void Start() {
        // Looked up on the parent, so this component must sit on a child of the AI.
        aiMotion = GetComponentInParent<AIMotion>();
        aiMageAttack = GetComponentInParent<AIMageAttack>();
    }
    // Collisioner
    [ServerCallback]
    void OnTriggerEnter(Collider other) {
        // Interact target
        if (other.GetComponent<SkillTrigger>() != null) {
            aiMotion.SetSkillSpot(other.gameObject);
        }
        else if (other.GetComponent<Coin>() != null) {
            aiMotion.SetGoldSpot(other.gameObject);
        }
        else if (other.GetComponent<Crow>() != null) {
            aiMotion.SetPetSpot(other.gameObject);
        }
        else if (other.CompareTag("Monster") == true) {
            aiMageAttack.SetSpot(other.gameObject);
        }
    }
    
    [ServerCallback]
    void OnTriggerStay(Collider other) {
        // Filter monster
        if (other.isTrigger) {
            // Trigger colliders are ignored, so only a player's solid collider counts.
            return;
        }
        else if (other.CompareTag("Player") == true) {
            aiMageAttack.SetSpot(other.gameObject);
        }
    }
}
