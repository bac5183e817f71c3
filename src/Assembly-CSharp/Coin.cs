/*
 * Server-side coin pickup: when a non-trigger collider tagged Player enters, its gold goes to that
 * object's PlayerScore, or else its AIScore, and the coin is destroyed; SetCoin sets the amount
 * and re-enables the collider.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Coin : NetworkBehaviour
{
  private SphereCollider sphereCollider;

  private int gold;

  public override void PreStartClient()
  {
    sphereCollider = GetComponent<SphereCollider>();
  }

  private void OnTriggerEnter(Collider other)
  {
    if (!isServer)
    {
      return;
    }

    if (other.isTrigger)
    {
      return;
    }

    if (!other.CompareTag("Player"))
    {
      return;
    }

    // Disabled first so further overlaps before the deferred Destroy cannot award the gold again.
    sphereCollider.enabled = false;

    PlayerScore playerScore = other.GetComponent<PlayerScore>();
    AIScore aiScore = other.GetComponent<AIScore>();
    if (playerScore != null)
    {
      playerScore.AddGold(gold);
    }
    else
    {
      aiScore.AddGold(gold);
    }

    Destroy(gameObject);
  }

  public void SetCoin(int amount)
  {
    gold = amount;
    GetComponent<SphereCollider>().enabled = true;
  }

  private void UNetVersion()
  {
  }

  public override bool OnSerialize(NetworkWriter writer, bool forceAll)
  {
    return false;
  }

  public override void OnDeserialize(NetworkReader reader, bool initialState)
  {
  }
}
