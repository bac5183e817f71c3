/*
 * Joins the server whose address is the child label's text after its first 17 characters.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinButton : Button
{
  public void JoinClick()
  {
    string serverIP = GetComponentInChildren<Text>().text.Substring(17);
    GameObject.Find("LobbyManager").GetComponent<NetworkDiscoveryEx>().Join(serverIP);
  }
}
