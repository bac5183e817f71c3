/*
 * Lists LAN games found by broadcast and joins one. Each received broadcast adds a join button
 * under the scene's Canvas, labelled with the sender's address and wired to the button's own
 * JoinClick. Join stops discovery and starts a client aimed at the given address.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetworkDiscoveryEx : NetworkDiscovery
{
  public GameObject joinButton;

  public Transform joinButtonTransform;

  public override void OnReceivedBroadcast(string fromAddress, string data)
  {
    GameObject joinButtonObject = (GameObject)Instantiate(joinButton, joinButtonTransform.position, Quaternion.identity);
    joinButtonObject.transform.SetParent(GameObject.Find("Canvas").transform);
    // Setting the parent keeps world placement and can change the button's scale, so the scale is
    // reset to one under the canvas.
    joinButtonObject.transform.localScale = Vector3.one;
    joinButtonObject.GetComponentInChildren<Text>().text = "Join the game at " + fromAddress;

    JoinButton button = joinButtonObject.GetComponent<JoinButton>();
    // Any listener from the prefab is dropped first, so a click reaches JoinClick just once.
    button.onClick.RemoveAllListeners();
    button.onClick.AddListener(button.JoinClick);
  }

  public void Join(string serverIP)
  {
    StopBroadcast();

    NetworkManager.singleton.networkAddress = serverIP;
    NetworkManager.singleton.StartClient();
  }
}
